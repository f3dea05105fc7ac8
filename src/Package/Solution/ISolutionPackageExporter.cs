/*
 * Contract for exporting a project as a solution package with a chosen data snapshot type. It
 * returns a Result. The isHeadless flag is optional and defaults to false.
 */
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.ProjectHandling;

namespace Zenranix.MelroDex.Package.Solution
{
    public interface ISolutionPackageExporter
    {
        Result Export(IProject project, string packageFilePath, DataSnapshotType dataSnapshotType, bool isHeadless = false);
    }
}
