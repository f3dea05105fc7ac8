/*
 * Contract for showing the app version from parsed options, returning an exit code.
 */
namespace Zenranix.MelroDex.ShowAppVersion
{
    interface IShowAppVersionRunner
    {
        int Run(ShowAppVersionOptions options);
    }
}
