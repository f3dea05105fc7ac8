// Stand-in for Zenranix Studio Pro's modeler: the raw view of an MPR's units (Zenranix.Modeler.Storage.Mpr),
// without typed model classes.
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.Storage.Mpr
{
    public class MprProperty
    {
        public string Name { get; set; }

        /// <summary>A primitive value, an <see cref="MprObject"/>, or a list of those.</summary>
        public object Value { get; set; }
    }

    public class MprObject
    {
        /// <summary>Whether loaders map objects to the modeler's typed classes; raw tools turn it off.</summary>
        public static bool UseTypeCache { get; set; } = true;

        public Guid ID { get; set; }
        public string Type { get; set; }
        public List<MprProperty> Properties { get; set; } = new List<MprProperty>();

        public static MprObject FromJson(JObject json) => new MprObject
        {
            ID = Guid.TryParse((string)json["$ID"], out var id) ? id : Guid.Empty,
            Type = (string)json["$Type"],
            Properties = json.Properties()
                .Where(p => p.Name != "$ID" && p.Name != "$Type")
                .Select(p => new MprProperty { Name = p.Name, Value = FromToken(p.Value) })
                .ToList()
        };

        public JObject ToJson()
        {
            var json = new JObject { ["$ID"] = ID.ToString(), ["$Type"] = Type };
            foreach (var property in Properties)
            {
                json[property.Name] = ToToken(property.Value);
            }
            return json;
        }

        private static object FromToken(JToken token) => token switch
        {
            JObject obj => FromJson(obj),
            JArray array => array.Select(FromToken).ToList(),
            JValue value => value.Value,
            _ => null
        };

        private static JToken ToToken(object value) => value switch
        {
            MprObject obj => obj.ToJson(),
            IEnumerable<object> list => new JArray(list.Select(ToToken)),
            _ => new JValue(value)
        };
    }

    public class MprUnit
    {
        public Guid UnitID { get; set; }
        public Guid ContainerID { get; set; }
        public string ContainmentName { get; set; }
        public List<string> ContentsConflicts { get; set; } = new List<string>();
        public MprObject Contents { get; set; }

        public static MprUnit FromRecord(UnitRecord record) => new MprUnit
        {
            UnitID = record.UnitID,
            ContainerID = record.ContainerID,
            ContainmentName = record.ContainmentName,
            ContentsConflicts = record.ContentsConflicts,
            Contents = record.Contents == null ? null : MprObject.FromJson(record.Contents)
        };

        public UnitRecord ToRecord() => new UnitRecord
        {
            UnitID = UnitID,
            ContainerID = ContainerID,
            ContainmentName = ContainmentName,
            ContentsConflicts = ContentsConflicts,
            Contents = Contents.ToJson()
        };
    }

    public class MprInfo
    {
        public MprInfo(Metadata metadata, Dictionary<Guid, MprUnit> units)
        {
            Metadata = metadata;
            Units = units;
        }

        public Metadata Metadata { get; }
        public Dictionary<Guid, MprUnit> Units { get; }
    }

    public interface IMprRepository
    {
        MprInfo LoadMpr(string mprFilePath, IProgressInfo progress, bool loadContents);
        void CreateMpr(string mprFilePath, Metadata metadata, IEnumerable<MprUnit> units);
    }

    [Service]
    public class MprRepository : IMprRepository
    {
        private readonly FileSystem fileSystem;

        public MprRepository(FileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public MprInfo LoadMpr(string mprFilePath, IProgressInfo progress, bool loadContents)
        {
            var units = MprFile.ReadUnits(mprFilePath, loadContents).Select(MprUnit.FromRecord).ToDictionary(u => u.UnitID);
            return new MprInfo(MprFile.ReadMetadata(mprFilePath), units);
        }

        public void CreateMpr(string mprFilePath, Metadata metadata, IEnumerable<MprUnit> units)
        {
            var records = units.Select(u => u.ToRecord()).ToList();
            MprFile.Create(fileSystem.Allowed(mprFilePath), metadata, records);
        }
    }
}
