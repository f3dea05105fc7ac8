// Stand-in for Zenranix Studio Pro's modeler: collection helpers of Zenranix.Modeler.Utility.
namespace Zenranix.Modeler.Utility
{
    public static class SetExtensions
    {
        public static ISet<T> ToSet<T>(this IEnumerable<T> items) => new HashSet<T>(items);
    }
}
