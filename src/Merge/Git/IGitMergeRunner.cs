/*
 * Contract for running a Git merge from parsed options, returning an exit code.
 */
namespace Zenranix.MelroDex.Merge.Git
{
    public interface IGitMergeRunner
    {
        int Run(GitMergeOptions options);
    }
}
