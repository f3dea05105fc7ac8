using Zenranix.CommandLine.Shared;

namespace Zenranix.MelroDex.Package.Module
{
    public partial interface ICreateModulePackageRunner : IRunner<CreateModulePackageOptions>
    {        
    }
}
