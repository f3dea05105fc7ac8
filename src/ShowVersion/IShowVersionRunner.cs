/*
 * Contract for showing the version from parsed options, returning an exit code.
 */
namespace Zenranix.MelroDex.ShowVersion
{
    interface IShowVersionRunner
    {
        int Run(ShowVersionOptions options);
    }
}
