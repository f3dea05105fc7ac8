using Zenranix.CommandLine.Shared;

namespace Zenranix.MelroDex.Module.Version
{
    public interface ISetModuleVersionRunner : IRunner<SetModuleVersionOptions>
    {
        
    }
}
