// Stand-in for Zenranix Studio Pro's modeler: the unit-level comparison of two MPRs (Zenranix.Modeler.MergeLib.UnitsAlgorithm).
// A unit is added, deleted, moved (container or containment changed) and/or changed (contents differ).
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Storage.Mpr;

namespace Zenranix.Modeler.MergeLib.UnitsAlgorithm
{
    public enum DiffItemType
    {
        Added,
        Deleted,
        Moved,
        Changed
    }

    public record DiffItem(Guid UnitID, DiffItemType Type);

    public class Differ
    {
        private readonly MprInfo baseMpr;
        private readonly MprInfo mineMpr;

        public Differ(MprInfo baseMpr, MprInfo mineMpr)
        {
            this.baseMpr = baseMpr;
            this.mineMpr = mineMpr;
        }

        public List<DiffItem> Diff()
        {
            var items = new List<DiffItem>();
            foreach (var baseUnit in baseMpr.Units.Values)
            {
                if (!mineMpr.Units.TryGetValue(baseUnit.UnitID, out var mineUnit))
                {
                    items.Add(new DiffItem(baseUnit.UnitID, DiffItemType.Deleted));
                    continue;
                }
                if (baseUnit.ContainerID != mineUnit.ContainerID || baseUnit.ContainmentName != mineUnit.ContainmentName)
                {
                    items.Add(new DiffItem(baseUnit.UnitID, DiffItemType.Moved));
                }
                if (!JToken.DeepEquals(baseUnit.Contents.ToJson(), mineUnit.Contents.ToJson()))
                {
                    items.Add(new DiffItem(baseUnit.UnitID, DiffItemType.Changed));
                }
            }
            items.AddRange(mineMpr.Units.Keys.Where(id => !baseMpr.Units.ContainsKey(id)).Select(id => new DiffItem(id, DiffItemType.Added)));
            return items;
        }
    }
}
