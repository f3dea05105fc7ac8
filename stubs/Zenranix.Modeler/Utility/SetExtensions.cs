// Stand-in for Zenranix Studio Pro's modeler: collection helpers of Zenranix.Modeler.Utility.
namespace Zenranix.Modeler.Utility
{
    public static class SetExtensions
    {
        public static ISet<T> ToSet<T>(this IEnumerable<T> items) => new HashSet<T>(items);
    }

    public static class EnumerableExtensions
    {
        /// <summary>The only item, or default when there is none or more than one.</summary>
        public static T SingleOrDefaultSafe<T>(this IEnumerable<T> source)
        {
            var items = source.Take(2).ToList();
            return items.Count == 1 ? items[0] : default;
        }
    }
}
