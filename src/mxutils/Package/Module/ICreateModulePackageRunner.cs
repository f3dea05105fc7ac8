using Zenranix.Modeler.Logging;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Projects;

namespace Zenranix.MelroDex.Package.Module
{
    public interface ICreateModulePackageRunner
    {
        int Run(CreateModulePackageOptions options);
    }
}
