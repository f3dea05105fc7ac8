/*
 * Result codes: 3 flags an inconsistent model, 5 a dependency conflict.
 */
namespace Zenranix.MelroDex.NativeDepsCollector
{
    // ReSharper disable once InconsistentNaming
    public static class CollectNativeDepsResultCodes
    {
        public const int ERROR_INCONSISTENT_MODEL = 3;
        public const int ERROR_DEPENDENCY_CONFLICT = 5;
    }
}
