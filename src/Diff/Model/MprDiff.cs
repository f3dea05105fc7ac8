/*
 * Defines the JSON shape of a diff between a base and a mine project: a root object holding the
 * two paths and a list of per-unit differences. There is one class for each kind of difference,
 * added, changed, deleted and moved. Each carries the unit's type name, ID, container and
 * containment name, and a read-only "change" value taken from the name of a DocumentStatusKind
 * member. Changed units also hold a list of change rows, each with its own list of property-level
 * base and mine values.
 */
using System.Collections.Generic;
using Zenranix.Modeler.VersionControl.Status;
using Newtonsoft.Json;

namespace Zenranix.MelroDex.Diff.Model
{
    /// <summary>
    /// Root object of the serialized diff; UnitDifferences starts empty and is filled by the caller
    /// after construction.
    /// </summary>
    public class MprDiff
    {
        public MprDiff(string? basePath, string? minePath)
        {
            this.BasePath = basePath;
            this.MinePath = minePath;
        }

        [JsonProperty("base")]
        public string BasePath { get; }

        [JsonProperty("mine")]
        public string MinePath { get; }

        /// <summary>
        /// The list is typed by the interface, but Newtonsoft writes each entry using its concrete
        /// class. Readers tell the kinds apart by the "change" value, because no type marker is
        /// written.
        /// </summary>
        [JsonProperty("unitDifferences")]
        public List<IUnitDiff> UnitDifferences { get; } = new ();
    }

    /// <summary>
    /// One property-level difference inside a change row; the property name is fixed at
    /// construction and the values are set afterwards.
    /// </summary>
    public class ObjectChangeDetails
    {
        public ObjectChangeDetails(string? propertyName)
        {
            this.PropertyName = propertyName;
        }

        [JsonProperty("property")]
        public string PropertyName { get; }

        [JsonProperty("onlyVisualChanges")]
        public bool Visual { get; set; }

        [JsonProperty("baseValue")]
        public string? BaseValue { get; set; }

        [JsonProperty("mineValue")]
        public string? MineValue { get; set; }
    }

    public class UnitAddedDiff : IUnitDiff
    {
        public UnitAddedDiff(string typeName, System.Guid id)
        {
            this.TypeName = typeName;
            this.ID = id;
        }

        [JsonProperty("type")]
        public string TypeName { get; }

        [JsonProperty("id")]
        public System.Guid ID { get; }

        /// <summary>
        /// Computed on each read from the enum member's name, so it cannot be set and needs no
        /// storage.
        /// </summary>
        [JsonProperty("change")]
        public string ChangeType => DocumentStatusKind.Added.ToString();

        [JsonProperty("containerId")]
        public System.Guid ContainerId { get; set; }

        [JsonProperty("containmentName")]
        public string? ContainmentName { get; set; }
    }

    public class UnitChangedDiff : IUnitDiff
    {
        public UnitChangedDiff(string typeName, System.Guid id)
        {
            this.TypeName = typeName;
            this.ID = id;
        }

        [JsonProperty("type")]
        public string TypeName { get; }

        [JsonProperty("id")]
        public System.Guid ID { get; }

        /// <summary>
        /// Diff items of type Changed are written with the Modified status name.
        /// </summary>
        [JsonProperty("change")]
        public string ChangeType => DocumentStatusKind.Modified.ToString();

        [JsonProperty("containerId")]
        public System.Guid ContainerId { get; set; }

        [JsonProperty("containmentName")]
        public string? ContainmentName { get; set; }

        [JsonProperty("changeDetails")]
        public List<UnitChangeDetails> ChangeDetails { get; } = new ();
    }

    /// <summary>
    /// One row of a changed unit; ChangeType here is the row's own status text, separate from the
    /// unit-level "change" of UnitChangedDiff.
    /// </summary>
    public class UnitChangeDetails
    {
        [JsonProperty("onlyVisualChanges")]
        public bool Visual { get; set; }

        [JsonProperty("change")]
        public string? ChangeType { get; set; }

        [JsonProperty("changeDescription")]
        public string? Description { get; set; }

        /// <summary>
        /// Serialized under the same "changeDetails" name as the list in UnitChangedDiff, but it
        /// holds property-level entries rather than rows.
        /// </summary>
        [JsonProperty("changeDetails")]
        public List<ObjectChangeDetails>? changeDetails { get; set; }
    }

    public class UnitDeletedDiff : IUnitDiff
    {
        public UnitDeletedDiff(string typeName, System.Guid id)
        {
            this.TypeName = typeName;
            this.ID = id;
        }

        [JsonProperty("type")]
        public string TypeName { get; }

        [JsonProperty("id")]
        public System.Guid ID { get; }

        [JsonProperty("change")]
        public string ChangeType => DocumentStatusKind.Deleted.ToString();

        [JsonProperty("containerId")]
        public System.Guid ContainerId { get; set; }

        [JsonProperty("containmentName")]
        public string? ContainmentName { get; set; }
    }

    public class UnitMovedDiff : IUnitDiff
    {
        public UnitMovedDiff(string typeName, System.Guid id)
        {
            this.TypeName = typeName;
            this.ID = id;
        }

        [JsonProperty("type")]
        public string TypeName { get; }

        [JsonProperty("id")]
        public System.Guid ID { get; }

        [JsonProperty("change")]
        public string ChangeType => DocumentStatusKind.Moved.ToString();

        [JsonProperty("containerId")]
        public System.Guid ContainerId { get; set; }

        [JsonProperty("containmentName")]
        public string? ContainmentName { get; set; }

        /// <summary>
        /// These two base fields record where the unit was before the move, while ContainerId and
        /// ContainmentName give its place in mine.
        /// </summary>
        [JsonProperty("baseContainerId")]
        public System.Guid FromContainer { get; set; }

        [JsonProperty("baseContainmentName")]
        public string? FromContainmentName { get; set; }
    }
}
