using Zenranix.MelroDex.Merge.Interfaces.Steps;

namespace Zenranix.MelroDex.Merge.Git
{
    /// <summary>A step of `mx git-merge`, run in <see cref="IBaseMergeRunnerStep.Order"/>.</summary>
    public interface IGitMergeRunnerStep : IBaseMergeRunnerStep
    {
    }
}
