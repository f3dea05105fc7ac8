// Stand-in for Zenranix Studio Pro's modeler: storage statistics of an MPR (Zenranix.Modeler.Storage.Mpr).
// Computed from the units: bytes and occurrences per unit type, units whose contents (the BLOB of a unit) reach
// the big-blob threshold, and string values that reach the big-string threshold, per object type and property.
using System.Text;
using Newtonsoft.Json;
using Zenranix.Modeler.DiffLib;

namespace Zenranix.Modeler.Storage.Mpr
{
    public record StatsOptions(int BigStringThreshold, int BigBlobThreshold);

    public record StatsDetail(string Name, long TotalBytes, long Occurrences = -1);

    public record StatsCategory(string Name, IReadOnlyList<StatsDetail> Details);

    public class MprStats
    {
        public IReadOnlyList<StatsCategory> Categories { get; private set; } = new List<StatsCategory>();

        public MprStats CalculateStats(MprInfo mpr, StatsOptions options)
        {
            var units = mpr.Units.Values
                .Select(u => (Unit: u, Bytes: (long)Encoding.UTF8.GetByteCount(u.Contents.ToJson().ToString(Formatting.None))))
                .ToList();
            var strings = new List<(string Name, long Bytes)>();
            foreach (var (unit, _) in units)
            {
                CollectStrings(unit.Contents, options.BigStringThreshold, strings);
            }

            Categories = new List<StatsCategory>
            {
                new StatsCategory("Units by type", units.GroupBy(u => u.Unit.Contents.Type)
                    .Select(g => new StatsDetail(g.Key, g.Sum(u => u.Bytes), g.Count()))
                    .OrderByDescending(d => d.TotalBytes).ToList()),
                new StatsCategory($"Units of {options.BigBlobThreshold:N0} bytes or more", units.Where(u => u.Bytes >= options.BigBlobThreshold)
                    .Select(u => new StatsDetail($"{u.Unit.Contents.Type} {DifferencesRendererPipeline.Name(u.Unit.Contents) ?? u.Unit.UnitID.ToString()}", u.Bytes))
                    .OrderByDescending(d => d.TotalBytes).ToList()),
                new StatsCategory($"String values of {options.BigStringThreshold:N0} bytes or more", strings.GroupBy(s => s.Name)
                    .Select(g => new StatsDetail(g.Key, g.Sum(s => s.Bytes), g.Count()))
                    .OrderByDescending(d => d.TotalBytes).ToList())
            };
            return this;
        }

        private static void CollectStrings(object value, int threshold, List<(string Name, long Bytes)> found, string owner = null, string property = null)
        {
            switch (value)
            {
                case MprObject obj:
                    foreach (var p in obj.Properties)
                    {
                        CollectStrings(p.Value, threshold, found, obj.Type, p.Name);
                    }
                    break;
                case string text when Encoding.UTF8.GetByteCount(text) is var bytes && bytes >= threshold:
                    found.Add(($"{owner}.{property}", bytes));
                    break;
                case IEnumerable<object> list:
                    foreach (var item in list)
                    {
                        CollectStrings(item, threshold, found, owner, property);
                    }
                    break;
            }
        }
    }
}
