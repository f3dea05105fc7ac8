using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Projects;

namespace Zenranix.MelroDex.Package.Module
{
    public partial interface ICreateModulePackageRunner
    {
        int Run(CreateModulePackageOptions options);
    }
}
