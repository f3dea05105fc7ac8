/*
 * Output sink with separate info, error and warning message channels.
 */
namespace Zenranix.MelroDex.Translation
{
    public interface IOutput
    {
        void Info(string message);

        void Error(string message);

        void Warning(string message);
    }
}
