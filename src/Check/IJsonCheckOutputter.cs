/*
 * Contract for writing a check result to a file at the given path.
 */
namespace Zenranix.MelroDex.Check
{
    public interface IJsonCheckOutputter
    {
        void OutputToFile(string filePath, CheckResult result);
    }
}
