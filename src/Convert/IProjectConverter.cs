/*
 * Contract for running a conversion from parsed options and returning an exit code.
 */
namespace Zenranix.MelroDex.Convert
{
    public interface IProjectConverter
    {
        int Convert(ConvertOptions convertOptions);
    }
}
