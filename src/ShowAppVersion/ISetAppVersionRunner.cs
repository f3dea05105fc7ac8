/*
 * Contract for setting the app version from parsed options, returning an exit code.
 */
namespace Zenranix.MelroDex.ShowAppVersion
{
    interface ISetAppVersionRunner
    {
        int Run(SetAppVersionOptions options);
    }
}
