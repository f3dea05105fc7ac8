/*
 * Contract for exporting a project into a package file with a chosen data snapshot type. Progress
 * reporting is optional and defaults to null; the outcome comes back as a Result instead of an
 * exception.
 */
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.ProjectHandling;

namespace Zenranix.MelroDex.Package
{
    public interface IProjectPackageExporter
    {
        Result Export(IProject project, string packageFilePath, DataSnapshotType dataSnapshotType, IProgressInfo info = null);
    }
}
