
/*
 * Three outcomes for a merge conflict: auto-resolved, needing manual resolution, or no conflict.
 */
namespace Zenranix.MelroDex.Merge.Steps
{
    public enum ConflictResolutionDetails
    {
        AutoResolved,
        ManualResolutionRequired,
        NoConflict
    }
}
