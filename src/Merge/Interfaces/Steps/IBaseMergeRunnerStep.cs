/*
 * Contract for one step of a merge run: it exposes an Order value and a Name, and executes against
 * merge options with progress reporting, returning a MergeCode.
 */
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.MelroDex.Merge.Interfaces.Steps
{
    [RegisterAll]
    public interface IBaseMergeRunnerStep
    {
        int Order { get; }
        string Name { get; }

        MergeCode Execute(IMergeOptions options, IProgressInfo progressInfo);
    }
}
