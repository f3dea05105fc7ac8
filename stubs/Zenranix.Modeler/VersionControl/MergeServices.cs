// Stand-in for Zenranix Studio Pro's modeler: the version-control services a merge uses (Zenranix.Modeler.VersionControl,
// Zenranix.Modeler.VersionControl.Api): the three MPR paths of a merge, the marker of an unfinished (conflicted) merge,
// and the silent conversion of an older MPR to the current version.
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Projects.Conversions;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.VersionControl.Api
{
    public record MergeSpecificFilePaths(string BaseFilePath, string MineFilePath, string TheirsFilePath);
}

namespace Zenranix.Modeler.VersionControl
{
    public interface IMergeMarkerService
    {
        /// <summary>Marks the app folder as holding a merge with conflicts to resolve.</summary>
        void Create(string folderPath);
    }

    [Service]
    public class MergeMarkerService : IMergeMarkerService
    {
        private const string FileName = ".mergemarker";

        private readonly IFileSystem fileSystem;

        public MergeMarkerService(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public void Create(string folderPath) =>
            fileSystem.WriteAllText(Path.Combine(folderPath, FileName), $"Merge with conflicts at {DateTime.UtcNow:O}; resolve them in Studio Pro.");
    }

    public interface IRevConverter
    {
        void SilentlyConvertIfNeeded(IProgressInfo progressInfo, string mprFilePath);
    }

    [Service]
    public class RevConverter : IRevConverter
    {
        private readonly IDatabaseManager databaseManager;
        private readonly FileSystem fileSystem;

        public RevConverter(IDatabaseManager databaseManager, FileSystem fileSystem)
        {
            this.databaseManager = databaseManager;
            this.fileSystem = fileSystem;
        }

        public void SilentlyConvertIfNeeded(IProgressInfo progressInfo, string mprFilePath)
        {
            var project = databaseManager.Do(mprFilePath, db => db.Load<Project>(progressInfo));
            if (!project.ConversionNeeded())
            {
                return;
            }
            if (!project.ConvertProject(mprFilePath, ConversionMode.ToLatest))
            {
                throw new InvalidOperationException($"'{mprFilePath}' (version {project.ProductVersion}) cannot be converted.");
            }
            MprFile.SetProductVersion(fileSystem.Allowed(mprFilePath), project.ProductVersion);
        }
    }
}
