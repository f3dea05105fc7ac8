// Stand-in for Zenranix Studio Pro's modeler: the model's storage objects (Zenranix.Modeler.Storage).
// One generic object over a unit's JSON: "$Type", "$ID" and a property bag. Typed classes (marked with
// [StorageType("Module$Type")]) read and write the same bag, so unknown types and properties round-trip unchanged.
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;

namespace Zenranix.Modeler.Storage
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StorageTypeAttribute : Attribute
    {
        public StorageTypeAttribute(string qualifiedName)
        {
            QualifiedName = qualifiedName;
        }

        public string QualifiedName { get; }
    }

    public interface IStorageUnit
    {
        Guid ID { get; }
        JObject Data { get; }
        Guid ContainerID { get; }
        string ContainmentName { get; }
        IModule GetModule();
        IEnumerable<T> GetAllStorageObjects<T>();
    }

    public class StorageObject
    {
        private static readonly ConditionalWeakTable<JObject, StorageObject> Wrappers = new ConditionalWeakTable<JObject, StorageObject>();
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });

        public JObject Data { get; private set; }

        public Guid ID
        {
            get => Guid.Parse((string)Data["$ID"]);
            set => Data["$ID"] = value.ToString();
        }

        public string TypeName => (string)Data["$Type"];

        /// <summary>The object or unit this object is nested in.</summary>
        public virtual StorageObject Container
        {
            get
            {
                for (var token = Data.Parent; token != null; token = token.Parent)
                {
                    if (token is JObject parent)
                    {
                        return For(parent);
                    }
                }
                return null;
            }
        }

        /// <summary>The unit this object is stored in.</summary>
        public StorageUnit Unit
        {
            get
            {
                var current = this;
                while (current != null && current is not StorageUnit)
                {
                    current = current.Container;
                }
                return (StorageUnit)current;
            }
        }

        /// <summary>The wrapper of a JSON object: the same one for the same object, of the class registered for its $Type.</summary>
        public static StorageObject For(JObject data) =>
            Wrappers.GetValue(data, d => Wrap(Database.TypeCache.GetClass((string)d["$Type"], typeof(StorageObject)), d));

        public static T Create<T>(string typeName = null) where T : StorageObject
        {
            typeName ??= Database.TypeCache.GetQualifiedName(typeof(T));
            return Wrap<T>(Database.TypeCache.GetClass(typeName, typeof(T)), new JObject { ["$ID"] = Guid.NewGuid().ToString(), ["$Type"] = typeName });
        }

        internal static T Wrap<T>(Type type, JObject data) where T : StorageObject
        {
            var obj = (T)Activator.CreateInstance(type);
            obj.Data = data;
            Wrappers.AddOrUpdate(data, obj);
            return obj;
        }

        private static StorageObject Wrap(Type type, JObject data) => Wrap<StorageObject>(type, data);

        public T Get<T>(string name)
        {
            var token = Data[name];
            return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>(Serializer);
        }

        public void Set<T>(string name, T value) =>
            Data[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);

        public IEnumerable<T> GetList<T>(string name) where T : StorageObject =>
            (Data[name] as JArray)?.OfType<JObject>().Select(For).OfType<T>().ToList() ?? new List<T>();

        public void AddToList(string name, StorageObject value)
        {
            if (Data[name] is not JArray list)
            {
                Data[name] = list = new JArray();
            }
            list.Add(value.Data);
        }

        public void RemoveFromList(string name, StorageObject value) => (Data[name] as JArray)?.Remove(value.Data);

        /// <summary>The objects nested directly in this one.</summary>
        public IEnumerable<StorageObject> GetChildObjects() =>
            Data.Properties()
                .SelectMany<JProperty, JToken>(p => p.Value is JArray array ? array.Children() : new[] { p.Value })
                .OfType<JObject>()
                .Where(o => o["$Type"] != null)
                .Select(For);

        /// <summary>This object and every object nested in it (and, for units, in the units it contains) of type T.</summary>
        public virtual IEnumerable<T> GetAllStorageObjects<T>() =>
            new[] { this }.Concat(GetChildObjects().SelectMany(c => c.GetAllStorageObjects<StorageObject>())).OfType<T>();

        public override string ToString() => Get<string>("Name") ?? TypeName;
    }

    public class StorageUnit : StorageObject, IStorageUnit
    {
        public Guid ContainerID { get; set; }
        public string ContainmentName { get; set; }
        public List<string> ContentsConflicts { get; set; } = new List<string>();

        /// <summary>The project whose unit this is.</summary>
        public Project Project { get; internal set; }

        public override StorageObject Container =>
            ContainerID == ID || Project == null ? null : Project.GetUnit(ContainerID);

        public IEnumerable<StorageUnit> ContainedUnits => Project?.GetContainedUnits(ID) ?? Enumerable.Empty<StorageUnit>();

        public override IEnumerable<T> GetAllStorageObjects<T>() =>
            base.GetAllStorageObjects<T>().Concat(ContainedUnits.SelectMany(u => u.GetAllStorageObjects<T>()));

        public IModule GetModule()
        {
            StorageObject current = this;
            while (current != null && current is not IModule)
            {
                current = current.Container;
            }
            return current as IModule;
        }

        internal static StorageUnit FromRecord(UnitRecord record)
        {
            var unit = Wrap<StorageUnit>(Database.TypeCache.GetClass((string)record.Contents["$Type"], typeof(StorageUnit)), record.Contents);
            unit.ContainerID = record.ContainerID;
            unit.ContainmentName = record.ContainmentName;
            unit.ContentsConflicts = record.ContentsConflicts;
            return unit;
        }

        internal UnitRecord ToRecord() => new UnitRecord
        {
            UnitID = ID,
            ContainerID = ContainerID,
            ContainmentName = ContainmentName,
            ContentsConflicts = ContentsConflicts,
            Contents = Data
        };
    }

    /// <summary>The typed classes registered for model types.</summary>
    public class TypeCache
    {
        private readonly Dictionary<string, Type> classes = typeof(TypeCache).Assembly.GetTypes()
            .Select(t => (Type: t, Attribute: t.GetCustomAttributes(typeof(StorageTypeAttribute), false).Cast<StorageTypeAttribute>().FirstOrDefault()))
            .Where(t => t.Attribute != null)
            .ToDictionary(t => t.Attribute.QualifiedName, t => t.Type);

        public IEnumerable<(Type Type, string QualifiedName)> GetAllTypes() => classes.Select(c => (c.Value, c.Key));

        /// <summary>The class for a $Type: the registered one, else the generic one given.</summary>
        public Type GetClass(string qualifiedName, Type generic) =>
            qualifiedName != null && classes.TryGetValue(qualifiedName, out var type) ? type : generic;

        public string GetQualifiedName(Type type) => classes.First(c => c.Value == type).Key;
    }
}
