// Stand-in for Zenranix Studio Pro's modeler: the per-object, per-property differences of one unit
// (Zenranix.Modeler.DiffLib, Zenranix.Modeler.DiffLib.Status, Zenranix.Modeler.VersionControl.Status).
using System.Globalization;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.DiffLib.Status;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Storage.Mpr;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.VersionControl.Status;

namespace Zenranix.Modeler.VersionControl.Status
{
    public enum DocumentStatusKind
    {
        Added,
        Modified,
        Deleted,
        Moved
    }
}

namespace Zenranix.Modeler.DiffLib.Status
{
    /// <summary>One changed property of an object.</summary>
    public record ObjectStatusItem(string PropertyName, string BaseValue, string NewValue, bool IsPurelyVisual);
}

namespace Zenranix.Modeler.DiffLib
{
    /// <summary>One added, deleted or modified object of a unit with its changed properties.</summary>
    public record ModificationRow(LocalizableString ElementText, DocumentStatusKind NewStatus, List<ObjectStatusItem> ObjectStatusItems)
    {
        public bool IsPurelyVisual => ObjectStatusItems.Count > 0 && ObjectStatusItems.All(i => i.IsPurelyVisual);
    }

    /// <summary>How objects and values are shown in a list of differences.</summary>
    public interface IDifferencesRendererPipeline
    {
        LocalizableString RenderElement(MprObject element, string qualifiedName);
        string RenderValue(object value);
        bool IsVisual(string propertyName);
    }

    [Service]
    public class DifferencesRendererPipeline : IDifferencesRendererPipeline
    {
        private static readonly HashSet<string> VisualProperties = new HashSet<string> { "Location", "Size" };

        public LocalizableString RenderElement(MprObject element, string qualifiedName)
        {
            var typeName = element.Type.Substring(element.Type.IndexOf('$') + 1);
            return Localizations.NotI18n(string.IsNullOrEmpty(qualifiedName) ? typeName : $"{typeName} '{qualifiedName}'");
        }

        public string RenderValue(object value) => value switch
        {
            null => null,
            MprObject obj => Name(obj) ?? obj.Type,
            IEnumerable<object> list => string.Join(", ", list.Select(RenderValue)),
            _ => System.Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        public bool IsVisual(string propertyName) => VisualProperties.Contains(propertyName);

        internal static string Name(MprObject obj) => obj.Properties.Find(p => p.Name == "Name")?.Value as string;
    }

    /// <summary>Compares the base and mine version of a unit object by object ($ID) and property.</summary>
    public class DifferencesRenderer
    {
        private readonly IDifferencesRendererPipeline pipeline;
        private readonly MprUnit baseUnit;
        private readonly MprUnit mineUnit;
        private readonly IStorageUnit comparisonUnit;

        /// <param name="comparisonUnit">The model unit the compared unit is contained in; names its module.</param>
        public DifferencesRenderer(IDifferencesRendererPipeline pipeline, MprUnit baseUnit, MprUnit mineUnit, IStorageUnit comparisonUnit)
        {
            this.pipeline = pipeline;
            this.baseUnit = baseUnit;
            this.mineUnit = mineUnit;
            this.comparisonUnit = comparisonUnit;
        }

        public List<ModificationRow> GetModificationRows()
        {
            var modulePath = comparisonUnit?.GetModule() is IModule module ? new List<string> { module.Name } : new List<string>();
            var baseObjects = Collect(baseUnit.Contents, modulePath);
            var mineObjects = Collect(mineUnit.Contents, modulePath);
            var rows = new List<ModificationRow>();
            foreach (var (id, mine) in mineObjects)
            {
                var status = baseObjects.TryGetValue(id, out var old) ? DocumentStatusKind.Modified : DocumentStatusKind.Added;
                var items = Compare(old.Object, mine.Object);
                if (status == DocumentStatusKind.Added || items.Count > 0)
                {
                    rows.Add(new ModificationRow(pipeline.RenderElement(mine.Object, mine.Name), status, items));
                }
            }
            rows.AddRange(baseObjects.Where(b => !mineObjects.ContainsKey(b.Key))
                .Select(b => new ModificationRow(pipeline.RenderElement(b.Value.Object, b.Value.Name), DocumentStatusKind.Deleted, Compare(b.Value.Object, null))));
            return rows;
        }

        /// <summary>The primitive properties (not nested objects) whose shown values differ.</summary>
        private List<ObjectStatusItem> Compare(MprObject baseObject, MprObject mineObject)
        {
            var names = (baseObject?.Properties ?? new List<MprProperty>()).Concat(mineObject?.Properties ?? new List<MprProperty>())
                .Where(p => !IsNested(p.Value)).Select(p => p.Name).Distinct();
            return names
                .Select(name => new ObjectStatusItem(name,
                    pipeline.RenderValue(baseObject?.Properties.Find(p => p.Name == name)?.Value),
                    pipeline.RenderValue(mineObject?.Properties.Find(p => p.Name == name)?.Value),
                    pipeline.IsVisual(name)))
                .Where(i => i.BaseValue != i.NewValue)
                .ToList();
        }

        private static bool IsNested(object value) => value is MprObject || (value is IEnumerable<object> list && list.Any(v => v is MprObject));

        /// <summary>Every object of the unit by ID, with its name qualified by the names of the objects around it.</summary>
        private static Dictionary<Guid, (MprObject Object, string Name)> Collect(MprObject root, List<string> path)
        {
            var objects = new Dictionary<Guid, (MprObject, string)>();
            void Visit(MprObject obj, List<string> outer)
            {
                var name = DifferencesRendererPipeline.Name(obj);
                var names = name == null ? outer : outer.Append(name).ToList();
                objects[obj.ID] = (obj, name == null ? null : string.Join(".", names));
                foreach (var child in obj.Properties.SelectMany(p => p.Value is IEnumerable<object> list ? list : new[] { p.Value }).OfType<MprObject>())
                {
                    Visit(child, names);
                }
            }
            Visit(root, path);
            return objects;
        }
    }
}
