/*
 * Redeclares Run for module package creation; new hides the inherited Run of the same signature.
 */
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Projects;

namespace Zenranix.MelroDex.Package.Module
{
    public partial interface ICreateModulePackageRunner
    {
        new int Run(CreateModulePackageOptions options);
    }
}
