// Stand-in for Zenranix Studio Pro's modeler: turning raw MPR objects into model units (Zenranix.Modeler.Storage.Mpr).
using Zenranix.Modeler.Projects;

namespace Zenranix.Modeler.Storage.Mpr
{
    public static class MprObjectConverter
    {
        /// <summary>The model unit for a unit's contents, placed in the given container unit (null for the project root).</summary>
        public static IStorageUnit ToStorageUnit(MprObject contents, IStorageUnit container)
        {
            var unit = StorageUnit.FromRecord(new UnitRecord { UnitID = contents.ID, ContainerID = container?.ID ?? contents.ID, Contents = contents.ToJson() });
            var project = container == null ? unit as Project : ((StorageUnit)container).Project;
            project?.AddUnit(unit);
            return unit;
        }
    }

    public static class MprUtils
    {
        public static IEnumerable<string> FindMprFiles(string directory, Utility.IFileSystem fileSystem) =>
            fileSystem.GetFilesInDirectory(directory, "*.mpr", SearchOption.TopDirectoryOnly).OrderBy(f => f);

        public static bool IsMprUnitFile(string path) =>
            string.Equals(Path.GetExtension(path), ".mxunit", StringComparison.OrdinalIgnoreCase);
    }
}
