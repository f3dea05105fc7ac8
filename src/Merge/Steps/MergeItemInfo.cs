/*
 * Describes one merged unit for JSON output. The unit id is taken from the MergeItem, and the
 * caller supplies the name, the containment, the module and the conflict detail. The name may be
 * null.
 */
using Zenranix.Modeler.MergeLib.UnitsAlgorithm;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zenranix.MelroDex.Merge.Steps
{
    /// <summary>How one merged unit came out, as `mx merge -v` reports it.</summary>
    public class MergeItemInfo
    {
        public MergeItemInfo(MergeItem item, string? name, string containmentName, ConflictResolutionDetails conflictDetails, string moduleName)
        {
            UnitID = item.UnitID;
            Name = name;
            ContainmentName = containmentName;
            ConflictDetails = conflictDetails;
            ModuleName = moduleName;
        }

        [JsonProperty("unitId")]
        public Guid UnitID { get; }

        [JsonProperty("name")]
        public string? Name { get; }

        [JsonProperty("containment")]
        public string ContainmentName { get; }

        [JsonProperty("module")]
        public string ModuleName { get; }

        /// <summary>
        /// StringEnumConverter writes the name of the enum member rather than its number.
        /// </summary>
        [JsonProperty("conflict"), JsonConverter(typeof(StringEnumConverter))]
        public ConflictResolutionDetails ConflictDetails { get; }
    }
}
