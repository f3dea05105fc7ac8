// Stand-in for Zenranix Studio Pro's modeler: sequence helpers of Zenranix.Common.Util.
namespace Zenranix.Common.Util
{
    public static class EnumerableUtil
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>The items joined by the separator.</summary>
        public static string Separated<T>(IEnumerable<T> source, string separator) => string.Join(separator, source);

        /// <summary>The items whose key another item has too.</summary>
        public static IEnumerable<T> Duplicates<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector) =>
            source.GroupBy(keySelector).Where(g => g.Count() > 1).SelectMany(g => g);

        /// <summary>The items without the last one.</summary>
        public static IEnumerable<T> SkipLast<T>(IEnumerable<T> source) => Enumerable.SkipLast(source, 1);
    }
}
