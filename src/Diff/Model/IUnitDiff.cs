/*
 * Describes one changed unit: type name, ID and change type are read-only, while container ID and
 * containment name can be set after construction.
 */
using System;

namespace Zenranix.MelroDex.Diff.Model
{
    public interface IUnitDiff
    {
        string TypeName { get; }
        Guid ID { get; }
        string ChangeType { get; }
        Guid ContainerId { get; set; }
        string ContainmentName { get; set; }
    }
}
