// Stand-in for Zenranix Studio Pro's modeler: exporting a module package (Zenranix.Modeler.Packages.Export).
// A module package (.mpk, or .mxmodule for add-on modules) holds package.xml (<modelerModule name version projectFile>),
// an MPR with the project root and the module's units only, and the files given.
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.Packages.Export
{
    /// <summary>A file a package carries: its path in the package and where it is read from.</summary>
    public abstract class PackageFileBase
    {
        protected PackageFileBase(string packagePath)
        {
            PackagePath = PathUtil.ToUnixStyle(packagePath);
        }

        public string PackagePath { get; }

        /// <summary>The file to read: absolute, or relative to the app folder.</summary>
        public abstract string SourcePath { get; }
    }

    /// <summary>A file on disk; by default the file at the same path in the app folder.</summary>
    public class PackageFileFromDisk(string packagePath, string sourcePath = null) : PackageFileBase(packagePath)
    {
        public override string SourcePath { get; } = sourcePath ?? packagePath;
    }

    /// <summary>A hook the packager may run while it writes an app or solution package.</summary>
    [RegisterAll]
    public interface IExportPackageHook
    {
    }

    public interface IModulePackageExporter
    {
        void Export(IModule module, IList<PackageFileBase> files, string packageFilePath, IProgressInfo progressInfo = null);
    }

    [Service]
    public class ModulePackageExporter(IPackager packager) : IModulePackageExporter
    {
        public void Export(IModule module, IList<PackageFileBase> files, string packageFilePath, IProgressInfo progressInfo = null)
        {
            var project = (Project)module.GetProject();
            var manifest = PackageManifest.ForModule(module.Name, module.ModuleSettings?.Version);
            foreach (var file in files)
            {
                manifest.AddFile(file.PackagePath, file.SourcePath);
            }
            var units = new StorageUnit[] { project }.Concat(((StorageUnit)module).GetAllStorageObjects<StorageUnit>())
                .Distinct().Select(u => u.ToRecord()).ToList();
            packager.WritePackage(packageFilePath, manifest, project.ProjectDir, project.Metadata, units, progressInfo);
        }
    }
}
