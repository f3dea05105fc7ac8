// Stand-in for Zenranix Studio Pro's modeler: the writer of units as Model SDK JSON (Zenranix.Modeler.WebEditors).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.WebEditors.Model;

namespace Zenranix.Modeler.WebEditors.Model
{
    /// <summary>A unit to be written with all its contents.</summary>
    public class ModelDependency
    {
        private ModelDependency(IStorageUnit unit)
        {
            Unit = unit;
        }

        public IStorageUnit Unit { get; }

        public static ModelDependency Full(IStorageUnit unit) => new ModelDependency(unit);
    }
}

namespace Zenranix.Modeler.WebEditors.SdkEditors
{
    public class SdkWriterOptions
    {
        /// <summary>Write "$Type" as the qualified name (`Module$Type`) rather than the bare type name.</summary>
        public bool IncludeQualifiedName { get; set; }

        /// <summary>Name the container info "$ContainerID"/"$ContainmentName" rather than "containerId"/"containmentName".</summary>
        public bool UseSpecialPropertyNamesForContainerInfo { get; set; }

        /// <summary>Put the unit's properties in the unit object itself rather than under "contents".</summary>
        public bool FlattenUnitContentsIntoUnitObject { get; set; }
    }

    public class SdkWriter
    {
        private readonly SdkWriterOptions options;

        /// <summary>The type cache is Studio Pro's source of type names; here every unit carries its own "$Type".</summary>
        public SdkWriter(TypeCache typeCache, SdkWriterOptions options)
        {
            this.options = options;
        }

        /// <summary>The unit as one line of JSON.</summary>
        public string Write(ModelDependency dependency)
        {
            var unit = dependency.Unit;
            var contents = (JObject)unit.Data.DeepClone();
            if (!options.IncludeQualifiedName)
            {
                foreach (var obj in contents.DescendantsAndSelf().OfType<JObject>().Where(o => o["$Type"] != null))
                {
                    obj["$Type"] = ((string)obj["$Type"]).Split('$').Last();
                }
            }
            var special = options.UseSpecialPropertyNamesForContainerInfo;
            var result = new JObject
            {
                ["$ID"] = contents["$ID"],
                ["$Type"] = contents["$Type"],
                [special ? "$ContainerID" : "containerId"] = unit.ContainerID.ToString(),
                [special ? "$ContainmentName" : "containmentName"] = unit.ContainmentName
            };
            contents.Remove("$ID");
            contents.Remove("$Type");
            if (options.FlattenUnitContentsIntoUnitObject)
            {
                result.Merge(contents);
            }
            else
            {
                result["contents"] = contents;
            }
            return result.ToString(Formatting.None);
        }
    }
}
