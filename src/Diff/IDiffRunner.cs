/*
 * Contract for running a diff from parsed options and returning an exit code.
 */
namespace Zenranix.MelroDex.Diff
{
    public interface IDiffRunner
    {
        int Run(DiffOptions options);
    }
}
