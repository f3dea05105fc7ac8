/*
 * Contract for running a JSON export from parsed options, returning an exit code.
 */
namespace Zenranix.MelroDex.ExportJson
{
    public interface IExportJsonRunner
    {
        int Run(ExportJsonOptions options);
    }
}
