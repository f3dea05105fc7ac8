using Zenranix.Modeler.Logging;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.ProjectHandling;
using Zenranix.Modeler.VersionControl.Api.Models;

namespace Zenranix.MelroDex.Package.Project
{
    public interface ICreateProjectPackageRunner
    {
        int Run(CreateProjectPackageOptions options);
    }
}
