// Stand-in for Zenranix Studio Pro's modeler: the three-way merge of MPR files (Zenranix.Modeler.MergeLib.UnitsAlgorithm).
// Per unit and per property: a side that alone changed wins; both changed differently is a conflict, in which
// mine's value is kept and the property ("<object $ID>.<property>") is listed in the unit's ContentsConflicts.
// Objects in lists are matched by $ID. The result is written into MINE.
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.MergeLib.UnitsAlgorithm
{
    /// <summary>A unit that the merge brought changes into (or found in conflict).</summary>
    public record MergeItem(Guid UnitID);

    public interface IUnitsAlgorithm
    {
        (bool ConflictsResolved, List<MergeItem> MergeItems, List<string> Conflicts) MergeMprs(string baseFilePath, string theirsFilePath, string mineFilePath);
    }

    [Service]
    public class UnitsAlgorithm : IUnitsAlgorithm
    {
        private readonly FileSystem fileSystem;

        public UnitsAlgorithm(FileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public (bool ConflictsResolved, List<MergeItem> MergeItems, List<string> Conflicts) MergeMprs(string baseFilePath, string theirsFilePath, string mineFilePath)
        {
            var baseUnits = MprFile.ReadUnits(baseFilePath).ToDictionary(u => u.UnitID);
            var mineUnits = MprFile.ReadUnits(mineFilePath).ToDictionary(u => u.UnitID);
            var theirsUnits = MprFile.ReadUnits(theirsFilePath).ToDictionary(u => u.UnitID);
            var save = new List<UnitRecord>();
            var delete = new List<Guid>();
            var items = new List<MergeItem>();
            var allConflicts = new List<string>();

            foreach (var id in baseUnits.Keys.Union(mineUnits.Keys).Union(theirsUnits.Keys))
            {
                baseUnits.TryGetValue(id, out var baseUnit);
                mineUnits.TryGetValue(id, out var mine);
                theirsUnits.TryGetValue(id, out var theirs);
                if (Same(baseUnit, theirs) || Same(mine, theirs))
                {
                    continue; // theirs brings nothing new
                }
                items.Add(new MergeItem(id));
                var conflicts = new List<string>();
                if (mine == null && baseUnit == null)
                {
                    save.Add(theirs); // added by theirs
                }
                else if (mine == null)
                {
                    conflicts.Add($"{id}: deleted in mine, changed in theirs"); // mine kept: the unit stays deleted
                }
                else if (theirs == null)
                {
                    if (Same(baseUnit, mine))
                    {
                        delete.Add(id);
                    }
                    else
                    {
                        conflicts.Add($"{id}.$Deleted");
                    }
                }
                else
                {
                    var merged = MergeUnit(baseUnit, mine, theirs, conflicts);
                    if (!Same(merged, mine))
                    {
                        save.Add(merged);
                    }
                }
                if (conflicts.Count > 0 && mine != null)
                {
                    var unit = save.Find(u => u.UnitID == id) ?? mine;
                    unit.ContentsConflicts = unit.ContentsConflicts.Union(conflicts).ToList();
                    if (!save.Contains(unit))
                    {
                        save.Add(unit);
                    }
                }
                allConflicts.AddRange(conflicts);
            }

            var target = fileSystem.Allowed(mineFilePath);
            MprFile.SaveUnits(target, save);
            MprFile.DeleteUnits(target, delete);
            return (allConflicts.Count == 0, items, allConflicts);
        }

        private static bool Same(UnitRecord a, UnitRecord b) =>
            a == null || b == null
                ? a == b
                : a.ContainerID == b.ContainerID && a.ContainmentName == b.ContainmentName && JToken.DeepEquals(a.Contents, b.Contents);

        private static UnitRecord MergeUnit(UnitRecord baseUnit, UnitRecord mine, UnitRecord theirs, List<string> conflicts)
        {
            var merged = new UnitRecord
            {
                UnitID = mine.UnitID,
                ContainerID = mine.ContainerID,
                ContainmentName = mine.ContainmentName,
                ContentsConflicts = mine.ContentsConflicts,
                Contents = MergeObject(baseUnit?.Contents, mine.Contents, theirs.Contents, conflicts)
            };
            var (baseContainer, mineContainer, theirsContainer) = (Container(baseUnit), Container(mine), Container(theirs));
            if (mineContainer == baseContainer)
            {
                (merged.ContainerID, merged.ContainmentName) = (theirs.ContainerID, theirs.ContainmentName);
            }
            else if (theirsContainer != baseContainer && theirsContainer != mineContainer)
            {
                conflicts.Add($"{mine.UnitID}.$Container");
            }
            return merged;
        }

        private static (Guid, string)? Container(UnitRecord unit) => unit == null ? null : (unit.ContainerID, unit.ContainmentName);

        private static JObject MergeObject(JObject baseObject, JObject mine, JObject theirs, List<string> conflicts)
        {
            var result = (JObject)mine.DeepClone();
            var names = (baseObject?.Properties() ?? Enumerable.Empty<JProperty>()).Concat(mine.Properties()).Concat(theirs.Properties())
                .Select(p => p.Name).Distinct().ToList();
            foreach (var name in names)
            {
                var value = MergeValue(baseObject?[name], mine[name], theirs[name], $"{mine["$ID"]}.{name}", conflicts);
                if (value == null)
                {
                    result.Remove(name);
                }
                else
                {
                    result[name] = value.DeepClone();
                }
            }
            return result;
        }

        private static JToken MergeValue(JToken baseValue, JToken mine, JToken theirs, string property, List<string> conflicts)
        {
            if (JToken.DeepEquals(mine, theirs) || JToken.DeepEquals(theirs, baseValue))
            {
                return mine;
            }
            if (JToken.DeepEquals(mine, baseValue))
            {
                return theirs;
            }
            if (mine is JObject mineObject && theirs is JObject theirsObject && (string)mineObject["$ID"] == (string)theirsObject["$ID"])
            {
                return MergeObject(baseValue as JObject, mineObject, theirsObject, conflicts);
            }
            if (IsObjectList(mine) && IsObjectList(theirs) && (baseValue == null || IsObjectList(baseValue)))
            {
                return MergeList((JArray)baseValue ?? new JArray(), (JArray)mine, (JArray)theirs, property, conflicts);
            }
            conflicts.Add(property);
            return mine;
        }

        private static bool IsObjectList(JToken token) => token is JArray array && array.All(e => e is JObject o && o["$ID"] != null);

        /// <summary>Merges lists of objects by $ID, in mine's order, with theirs' additions at the end.</summary>
        private static JArray MergeList(JArray baseList, JArray mine, JArray theirs, string property, List<string> conflicts)
        {
            Dictionary<string, JToken> ById(JArray list) => list.ToDictionary(e => (string)e["$ID"]);
            var (baseById, mineById, theirsById) = (ById(baseList), ById(mine), ById(theirs));
            var result = new JArray();
            foreach (var (id, mineItem) in mineById)
            {
                var inBase = baseById.TryGetValue(id, out var baseItem);
                var inTheirs = theirsById.TryGetValue(id, out var theirsItem);
                if (inTheirs)
                {
                    result.Add(MergeValue(baseItem, mineItem, theirsItem, property, conflicts).DeepClone());
                }
                else if (!inBase || !JToken.DeepEquals(mineItem, baseItem))
                {
                    if (inBase)
                    {
                        conflicts.Add(property); // theirs deleted what mine changed: mine kept
                    }
                    result.Add(mineItem.DeepClone());
                }
            }
            foreach (var (id, theirsItem) in theirsById.Where(t => !mineById.ContainsKey(t.Key)))
            {
                if (!baseById.TryGetValue(id, out var baseItem))
                {
                    result.Add(theirsItem.DeepClone());
                }
                else if (!JToken.DeepEquals(theirsItem, baseItem))
                {
                    conflicts.Add(property); // mine deleted what theirs changed: mine kept
                }
            }
            return result;
        }
    }
}
