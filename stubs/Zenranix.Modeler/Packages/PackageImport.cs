// Stand-in for Zenranix Studio Pro's modeler: reading packages (Zenranix.Modeler.Packages): opening the zip,
// reading its package.xml, extracting its files and its project file, and loading the project it holds.
using Ionic.Zip;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Packages.Metadata;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.Packages
{
    public interface IPackageImporter
    {
        ZipFile ReadZipFile(string filePath);
        ZipFile ReadZipFile(Stream stream);
    }

    public interface IModelerPackageImporter
    {
        /// <summary>The package.xml of the package; it must be of the type asked for.</summary>
        ModelerPackage ReadPackageXml(ZipFile zipFile, PackageType packageType);

        /// <summary>Loads the project the package holds (read from a temporary copy).</summary>
        IProject LoadProject(ZipFile zipFile, string projectFilePath);
    }

    public interface IPackageExtractor
    {
        /// <summary>Extracts the listed files to where targetPathFor says (default: the same path under targetDir).</summary>
        Result Extract(ZipFile zipFile, IEnumerable<string> filePaths, string targetDir, Func<string, string> targetPathFor = null, IProgressInfo progressInfo = null);

        /// <summary>Extracts the project file (and its mprcontents/ folder) to the target path.</summary>
        Result ExtractProjectFile(ZipFile zipFile, string projectFilePath, string targetPath);
    }

    [Service]
    public class PackageImporter : IPackageImporter, IModelerPackageImporter
    {
        private readonly IPackageExtractor extractor;
        private readonly IDatabaseManager databaseManager;
        private readonly IFileSystem fileSystem;

        public PackageImporter(IPackageExtractor extractor, IDatabaseManager databaseManager, IFileSystem fileSystem)
        {
            this.extractor = extractor;
            this.databaseManager = databaseManager;
            this.fileSystem = fileSystem;
        }

        public ZipFile ReadZipFile(string filePath) => ZipFile.Read(filePath);

        public ZipFile ReadZipFile(Stream stream) => ZipFile.Read(stream);

        public ModelerPackage ReadPackageXml(ZipFile zipFile, PackageType packageType)
        {
            var entry = zipFile[PackageXml.FileName] ?? throw new InvalidDataException("The package holds no package.xml.");
            using var stream = entry.OpenReader();
            var package = ModelerPackage.Parse(stream);
            if (!package.IsOfType(packageType))
            {
                throw new InvalidDataException($"The package '{package.Name}' is not {(packageType == PackageType.App ? "an app" : "a module")} package.");
            }
            return package;
        }

        public IProject LoadProject(ZipFile zipFile, string projectFilePath)
        {
            var tempDir = Path.Combine(Path.GetTempPath(), "mx-package-" + Path.GetRandomFileName());
            var mprPath = Path.Combine(tempDir, Path.GetFileName(projectFilePath));
            try
            {
                var extracted = fileSystem.WithAllowedPath(tempDir, () => extractor.ExtractProjectFile(zipFile, projectFilePath, mprPath));
                if (extracted.Failed)
                {
                    throw new InvalidDataException(extracted.ErrorMessage, extracted.Exception);
                }
                return databaseManager.Do(mprPath, db => db.Load<Project>());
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

    [Service]
    public class PackageExtractor : IPackageExtractor
    {
        private readonly IFileSystem fileSystem;

        public PackageExtractor(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public Result Extract(ZipFile zipFile, IEnumerable<string> filePaths, string targetDir, Func<string, string> targetPathFor = null, IProgressInfo progressInfo = null)
        {
            try
            {
                foreach (var path in filePaths)
                {
                    var entry = zipFile[PathUtil.ToUnixStyle(path)];
                    if (entry == null)
                    {
                        return Result.Failure($"The package has no file '{path}'.");
                    }
                    var target = targetPathFor?.Invoke(path) ?? Path.Combine(targetDir, PathUtil.ToUnixStyle(path));
                    if (!PathUtil.IsInRootPath(target, targetDir))
                    {
                        return Result.Failure($"The package file '{path}' lies outside '{targetDir}'.");
                    }
                    progressInfo?.ReportMessage($"Extracting '{path}'...");
                    WriteEntry(entry, target);
                }
                return Result.Success();
            }
            catch (Exception e)
            {
                return Result.Failure(e);
            }
        }

        public Result ExtractProjectFile(ZipFile zipFile, string projectFilePath, string targetPath)
        {
            try
            {
                var entry = zipFile[PathUtil.ToUnixStyle(projectFilePath)];
                if (entry == null)
                {
                    return Result.Failure($"The package has no project file '{projectFilePath}'.");
                }
                WriteEntry(entry, targetPath);
                var contentsDir = PathUtil.ToUnixStyle(Path.GetDirectoryName(projectFilePath));
                var prefix = (contentsDir == "" ? "" : contentsDir + "/") + "mprcontents/";
                foreach (var unitEntry in zipFile.Where(e => !e.IsDirectory && e.FileName.StartsWith(prefix)))
                {
                    WriteEntry(unitEntry, Path.Combine(Path.GetDirectoryName(targetPath), unitEntry.FileName.Substring(prefix.Length - "mprcontents/".Length)));
                }
                return Result.Success();
            }
            catch (Exception e)
            {
                return Result.Failure(e);
            }
        }

        private void WriteEntry(ZipEntry entry, string target)
        {
            fileSystem.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
            using var output = fileSystem.OpenNewFileForWriting(target);
            entry.Extract(output);
        }
    }
}
