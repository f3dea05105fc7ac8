// Stand-in for Zenranix Studio Pro's modeler: writing packages (Zenranix.Modeler.Packages).
// A package is a zip with package.xml at the root, the project file (an MPR of the units given, plus
// mprcontents/ when it is in format V2) and the files the manifest lists.
using Ionic.Zip;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.Packages
{
    public enum DataSnapshotType
    {
        NoSnapshot,
        ProjectSnapshot,
        NewSnapshot
    }

    public interface IPackager
    {
        /// <summary>Packages the project (without the units of the given modules) and the manifest's files under baseDir.</summary>
        void Export(string baseDir, IProject project, string packageFilePath, PackageManifest manifest,
            IEnumerable<Guid> encryptedModuleIds = null, IEnumerable<Export.IExportPackageHook> packageHooks = null, IProgressInfo progressInfo = null);

        /// <summary>Writes a package whose project file holds exactly the given units.</summary>
        void WritePackage(string packageFilePath, PackageManifest manifest, string baseDir, Storage.Metadata metadata,
            IEnumerable<UnitRecord> units, IProgressInfo progressInfo = null);
    }

    /// <summary>Writes the package file it is asked for (callers such as convert do not allow its folder first).</summary>
    [Service]
    public class Packager : IPackager
    {
        public void Export(string baseDir, IProject project, string packageFilePath, PackageManifest manifest,
            IEnumerable<Guid> encryptedModuleIds = null, IEnumerable<Export.IExportPackageHook> packageHooks = null, IProgressInfo progressInfo = null)
        {
            var p = (Project)project;
            var left = new HashSet<Guid>();
            foreach (var moduleId in encryptedModuleIds ?? Enumerable.Empty<Guid>())
            {
                left.UnionWith(p.GetUnit(moduleId)?.GetAllStorageObjects<StorageUnit>().Select(u => u.ID) ?? Enumerable.Empty<Guid>());
            }
            var units = p.Units.Where(u => !left.Contains(u.ID)).Select(u => u.ToRecord()).ToList();
            WritePackage(packageFilePath, manifest, baseDir, p.Metadata, units, progressInfo);
        }

        public void WritePackage(string packageFilePath, PackageManifest manifest, string baseDir, Storage.Metadata metadata,
            IEnumerable<UnitRecord> units, IProgressInfo progressInfo = null)
        {
            var tempDir = Path.Combine(Path.GetTempPath(), "mx-package-" + Path.GetRandomFileName());
            var projectFile = manifest.Name + ".mpr";
            try
            {
                progressInfo?.ReportMessage($"Writing the package '{packageFilePath}'...");
                Directory.CreateDirectory(tempDir);
                MprFile.Create(Path.Combine(tempDir, projectFile), metadata, units);
                using var zip = new ZipFile { UseZip64WhenSaving = Zip64Option.AsNecessary };
                zip.AddEntry(PackageXml.FileName, manifest.ToXml(metadata.ProductVersion, projectFile).ToString());
                foreach (var file in Directory.GetFiles(tempDir, "*", SearchOption.AllDirectories))
                {
                    zip.AddEntry(PathUtil.ToUnixStyle(Path.GetRelativePath(tempDir, file)), File.ReadAllBytes(file));
                }
                foreach (var (packagePath, sourcePath) in manifest.Files)
                {
                    var source = Path.Combine(baseDir, sourcePath);
                    if (!File.Exists(source))
                    {
                        throw new FileNotFoundException($"The file '{source}' to package does not exist.", source);
                    }
                    zip.AddEntry(packagePath, File.ReadAllBytes(source));
                }
                using var output = File.Create(packageFilePath);
                zip.Save(output);
            }
            finally
            {
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
        }
    }
}
