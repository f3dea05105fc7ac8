using System.IO;
using Zenranix.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.VersionControl;

namespace Zenranix.MelroDex.Package;

[Service]
internal class ProjectPackageExporter(
    IFileSystem fileSystem,
    IRevSnapshotter snapshotter,
    IPackager packager,
    IFileSystemPluginRegistry fileSystemPluginRegistry
) : IProjectPackageExporter
{
    /// <summary>
    /// Returns a failure only when synchronization fails. Errors from snapshotting or packaging
    /// propagate as exceptions after the finally block has cleaned up.
    /// </summary>
    public Result Export(
        IProject project,
        string packageFilePath,
        DataSnapshotType dataSnapshotType,
        IProgressInfo? info = null
    )
    {
        // Declared outside the try so the finally block can delete whatever temporary snapshot was
        // created.
        Option<string> tempSnapshotFile = Option.None;
        // This throws if the package path has no directory part. Because it runs before the try,
        // nothing has been allowed yet, and there is nothing to undo.
        var outputFolder = ObjectUtil.ThrowIfNull(Path.GetDirectoryName(packageFilePath));

        try
        {
            fileSystem.AddAllowedPath(outputFolder);

            // Without progress info the sync uses ImportOverwrite, and with progress info it uses
            // the Modal mode.
            var syncMode = info == null ? SynchronizeMode.ImportOverwrite : SynchronizeMode.Modal;
            if (!fileSystemPluginRegistry.Synchronize(project, syncMode))
            {
                // Returning here still runs the finally block, which removes the output-folder
                // allowance.
                return Result.Failure("Synchronizing with the file system failed.");
            }

            // Ensure the folder exists even if nothing exports to it
            fileSystem.CreateDirectory(outputFolder);

            var packageManifest = PackageManifest.ForProject(project.Name);
            foreach (var fileSystemPlugin in fileSystemPluginRegistry.Plugins)
            {
                // Every plugin contributes its project files, so the manifest is the union of all
                // plugin file lists.
                packageManifest.AddFiles(fileSystemPlugin.GetProjectFiles(project));
            }

            // Assigned before packaging, so if packager.Export throws, the temporary snapshot is
            // still deleted in finally.
            tempSnapshotFile = IncludeDataSnapshot(packageManifest, dataSnapshotType, project);

            packager.Export(
                project.ProjectDir,
                project,
                packageFilePath,
                packageManifest,
                progressInfo: info
            );
            return Result.Success();
        }
        finally
        {
            fileSystem.RemoveAllowedPath(outputFolder);

            if (tempSnapshotFile.HasValue)
            {
                fileSystem.DeleteFile(tempSnapshotFile.Value);
            }
        }
    }

    /// <summary>
    /// Adds a data-snapshot.zip entry according to the requested type and returns the path of any
    /// temporary file the caller must delete. An existing project snapshot is referenced in place,
    /// so that case returns None.
    /// </summary>
    private Option<string> IncludeDataSnapshot(
        PackageManifest packageManifest,
        DataSnapshotType dataSnapshotType,
        IProject project
    )
    {
        switch (dataSnapshotType)
        {
            case DataSnapshotType.NewSnapshot:
                var tempSnapshotFile = PathUtil.GetTempFileName();
                try
                {
                    snapshotter.CreateSnapshot(project, tempSnapshotFile);
                }
                catch
                {
                    // When snapshot creation throws, the caller never receives the path, so the
                    // temporary file has to be removed here before rethrowing.
                    fileSystem.DeleteFile(tempSnapshotFile);
                    throw;
                }
                packageManifest.AddFile("data-snapshot.zip", tempSnapshotFile);
                return tempSnapshotFile;
            case DataSnapshotType.ProjectSnapshot:
                // If no project snapshot exists, the package gets no snapshot entry and no error
                // is raised.
                if (snapshotter.SnapshotExists(project))
                {
                    packageManifest.AddFile(
                        "data-snapshot.zip",
                        RevSnapshotter.GetSnapshotFilePath(project)
                    );
                }

                return Option.None;
            case DataSnapshotType.NoSnapshot:
                return Option.None;
            default:
                throw new ArgumentOutOfRangeException(
                    nameof(dataSnapshotType),
                    dataSnapshotType,
                    null
                );
        }
    }
}
