/*
 * Moves projects into and out of mpk packages, which are read here as zip archives. Unpacking
 * extracts the archive entries into a target directory and skips any entry whose combined path
 * falls outside it. Packing gathers the project file list from every registered file system
 * plugin, adds the revision snapshot file when one exists, and gives the resulting manifest to the
 * packager.
 */
namespace Zenranix.MelroDex.Convert;

using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.VersionControl;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;

[Service]
internal class MpkHandler : IMpkHandler
{
    private readonly IRevSnapshotter revSnapshotter;
    private readonly IPackager packager;
    private readonly IFileSystemPluginRegistry fileSystemPluginRegistry;

    public MpkHandler(IRevSnapshotter revSnapshotter, IPackager packager, IFileSystemPluginRegistry fileSystemPluginRegistry)
    {
        this.revSnapshotter = revSnapshotter;
        this.packager = packager;
        this.fileSystemPluginRegistry = fileSystemPluginRegistry;
    }

    public void UnpackMpk(string mpkFilePath, string targetDirectory)
    {
        using var zipFile = new ZipFile(mpkFilePath);
        foreach (var zipEntry in zipFile)
        {
            // An entry name such as '../x' would resolve outside the target directory, so that
            // entry is left unextracted.
            if (!PathUtil.IsInRootPath(Path.Combine(targetDirectory, zipEntry.FileName), targetDirectory))
            {
                continue;
            }

            zipEntry.Extract(targetDirectory);
        }
    }

    public void CreateMpk(IProject project, string mpkFilePath)
    {
        var manifest = PackageManifest.ForProject(project.Name);
        var files = new List<string>();

        foreach (var fileSystemPlugin in this.fileSystemPluginRegistry.Plugins)
        {
            files.AddRange(fileSystemPlugin.GetProjectFiles(project));
        }

        if (this.revSnapshotter.SnapshotExists(project))
        {
            // The manifest receives the snapshot path relative to the project directory.
            files.Add(PathUtil.ToRelativePath(RevSnapshotter.GetSnapshotFilePath(project), project.ProjectDir));
        }

        manifest.AddFiles(files);
        this.packager.Export(project.ProjectDir, project, mpkFilePath, manifest);
    }
}
