// Stand-in for Zenranix Studio Pro's modeler: opening an MPR as a model (Zenranix.Modeler.Storage).
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.Storage
{
    public interface IDatabase
    {
        T Load<T>(IProgressInfo progress = null, bool loadUnits = true) where T : Project;
        void Save(IStorageUnit unit);
    }

    public interface IDatabaseManager
    {
        T Do<T>(string filePath, Func<IDatabase, T> action);
        void Do(string filePath, Action<IDatabase> action);
        Metadata RetrieveMetadata(string filePath);
    }

    public interface IMetadataRetriever
    {
        Result<Metadata> RetrieveMetadata(string filePath);
    }

    public class Database : IDatabase
    {
        public static readonly TypeCache TypeCache = new TypeCache();

        private readonly string filePath;
        private readonly FileSystem fileSystem;

        public Database(string filePath, FileSystem fileSystem)
        {
            this.filePath = Path.GetFullPath(filePath);
            this.fileSystem = fileSystem;
        }

        public T Load<T>(IProgressInfo progress = null, bool loadUnits = true) where T : Project =>
            (T)Project.FromUnits(filePath, MprFile.ReadMetadata(filePath), MprFile.ReadUnits(filePath).Select(StorageUnit.FromRecord));

        public void Save(IStorageUnit unit) =>
            MprFile.SaveUnits(fileSystem.Allowed(filePath), new[] { ((StorageUnit)unit).ToRecord() });
    }

    [Service]
    public class DatabaseManager : IDatabaseManager, IMetadataRetriever
    {
        private readonly FileSystem fileSystem;

        public DatabaseManager(FileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public T Do<T>(string filePath, Func<IDatabase, T> action) => action(new Database(filePath, fileSystem));

        public void Do(string filePath, Action<IDatabase> action) => action(new Database(filePath, fileSystem));

        /// <summary>The file's metadata; of format Unknown (and no version) when it cannot be read.</summary>
        public Metadata RetrieveMetadata(string filePath)
        {
            var retrieved = ((IMetadataRetriever)this).RetrieveMetadata(filePath);
            return retrieved.Failed ? new Metadata { FormatVersion = DatabaseFormat.Unknown } : retrieved.Value;
        }

        Result<Metadata> IMetadataRetriever.RetrieveMetadata(string filePath)
        {
            try
            {
                return MprFile.ReadMetadata(filePath);
            }
            catch (Exception e)
            {
                return Result.Failure<Metadata>($"Could not read the metadata of '{filePath}': {e.Message}");
            }
        }
    }
}
