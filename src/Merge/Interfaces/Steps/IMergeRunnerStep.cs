namespace Zenranix.MelroDex.Merge.Interfaces.Steps
{
    /// <summary>A step of `mx merge`, run in <see cref="IBaseMergeRunnerStep.Order"/>.</summary>
    public interface IMergeRunnerStep : IBaseMergeRunnerStep
    {
    }
}
