/*
 * Contract for collecting native dependencies from parsed options, returning an exit code.
 */
namespace Zenranix.MelroDex.NativeDepsCollector
{
    public interface INativeDepsCollector
    {
        int CollectNativeDependencies(CollectNativeDepsOptions options);
    }
}
