using Zenranix.CommandLine.Shared;

namespace Zenranix.MelroDex.Package.Module
{
    public interface ICreateModulePackageRunner : IRunner<CreateModulePackageOptions>
    {        
    }
}
