/*
 * Contract for creating a solution package from parsed options and returning an exit code for the
 * command line.
 */
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.ProjectHandling;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.VersionControl.Api;

namespace Zenranix.MelroDex.Package.Solution
{
    public interface ICreateSolutionPackageRunner
    {
        int Run(CreateSolutionPackageOptions options);
    }
}
