// Stand-in for Zenranix Studio Pro's modeler: the app's data snapshot (Zenranix.Modeler.VersionControl),
// kept at deployment/data/snapshot.zip in the app folder.
using Ionic.Zip;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.VersionControl
{
    public interface IRevSnapshotter
    {
        bool SnapshotExists(IProject project);

        /// <summary>Writes a new snapshot of the app's local data (the files under deployment/data) to the file.</summary>
        void CreateSnapshot(IProject project, string snapshotFilePath);
    }

    [Service]
    public class RevSnapshotter : IRevSnapshotter
    {
        private readonly IFileSystem fileSystem;

        public RevSnapshotter(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public static string GetSnapshotFilePath(IProject project) => Path.Combine(DataDirectory(project), "snapshot.zip");

        public bool SnapshotExists(IProject project) => fileSystem.FileExists(GetSnapshotFilePath(project));

        public void CreateSnapshot(IProject project, string snapshotFilePath)
        {
            using var zip = new ZipFile();
            var dataDir = DataDirectory(project);
            if (Directory.Exists(dataDir))
            {
                foreach (var file in Directory.GetFiles(dataDir, "*", SearchOption.AllDirectories).Where(f => f != GetSnapshotFilePath(project)))
                {
                    zip.AddEntry(PathUtil.ToUnixStyle(Path.GetRelativePath(dataDir, file)), File.ReadAllBytes(file));
                }
            }
            using var output = fileSystem.OpenNewFileForWriting(snapshotFilePath);
            zip.Save(output);
        }

        private static string DataDirectory(IProject project) => Path.Combine(project.ProjectDir, "deployment", "data");
    }
}
