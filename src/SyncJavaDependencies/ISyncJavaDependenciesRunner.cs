/*
 * Contract for syncing Java dependencies from parsed options, returning an exit code.
 */
using Zenranix.CommandLine.Shared;

namespace Zenranix.MelroDex.SyncJavaDependencies
{
    interface ISyncJavaDependenciesRunner
    {
        int Run(SyncJavaDependenciesOptions options);
    }
}
