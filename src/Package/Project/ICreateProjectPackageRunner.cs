/*
 * Contract for creating a project package from parsed options, returning an exit code.
 */
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.ProjectHandling;

namespace Zenranix.MelroDex.Package.Project
{
    public interface ICreateProjectPackageRunner
    {
        int Run(CreateProjectPackageOptions options);
    }
}
