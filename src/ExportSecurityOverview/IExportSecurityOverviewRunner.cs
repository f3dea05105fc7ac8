/*
 * Contract for running a security overview export from options, returning an exit code.
 */
namespace Zenranix.MelroDex.ExportSecurityOverview
{
    public interface IExportSecurityOverviewRunner
    {
        int Run(ExportSecurityOverviewOptions options);
    }
}
