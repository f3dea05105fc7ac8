using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.JavaActions;

namespace Zenranix.MelroDex.SyncJavaDependencies
{
    interface ISyncJavaDependenciesRunner
    {
        int Run(SyncJavaDependenciesOptions options);
    }
}
