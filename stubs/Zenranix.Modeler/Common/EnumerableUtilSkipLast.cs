// Stand-in for Zenranix Studio Pro's modeler: sequence helpers of Zenranix.Common.Util (all but the last item).
namespace Zenranix.Common.Util
{
    public static partial class EnumerableUtil
    {
        /// <summary>The items without the last one.</summary>
        public static IEnumerable<T> SkipLast<T>(IEnumerable<T> source) => Enumerable.SkipLast(source, 1);
    }
}
