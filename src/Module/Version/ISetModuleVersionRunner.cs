using Zenranix.CommandLine.Shared;

namespace Zenranix.MelroDex.Module.Version
{
    public partial interface ISetModuleVersionRunner : IRunner<SetModuleVersionOptions>
    {
        
    }
}
