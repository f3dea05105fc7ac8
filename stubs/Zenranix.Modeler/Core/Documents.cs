// Stand-in for Zenranix Studio Pro's modeler: a module's documents (Zenranix.Modeler.Core): the units stored under
// "Documents" in the module or its folders (pages, microflows, JavaScript actions, ...).
using Zenranix.Modeler.Storage;

namespace Zenranix.Modeler.Core
{
    public interface IDocument
    {
        StorageUnit Unit { get; }
        string Name { get; }
        IEnumerable<T> GetAllStorageObjects<T>();
    }

    public sealed record Document(StorageUnit Unit) : IDocument
    {
        public string Name => Unit.Get<string>("Name");

        public IEnumerable<T> GetAllStorageObjects<T>() => Unit.GetAllStorageObjects<T>();
    }

    public static class DocumentExtensions
    {
        /// <summary>The module's documents, with those in its folders when includeFolders, and those marked Excluded when includeExcluded.</summary>
        public static IEnumerable<IDocument> GetDocuments(this IModule module, bool includeFolders, bool includeExcluded) =>
            Documents((StorageUnit)module, includeFolders)
                .Where(d => includeExcluded || !d.Get<bool>("Excluded"))
                .Select(d => new Document(d));

        private static IEnumerable<StorageUnit> Documents(StorageUnit container, bool includeFolders) =>
            container.ContainedUnits.Where(u => u.ContainmentName == "Documents")
                .Concat(includeFolders
                    ? container.ContainedUnits.Where(u => u.ContainmentName == "Folders").SelectMany(f => Documents(f, true))
                    : Enumerable.Empty<StorageUnit>());

        /// <summary>The document the object is stored in.</summary>
        public static IDocument GetDocument(this StorageObject obj) => obj.Unit == null ? null : new Document(obj.Unit);
    }
}
