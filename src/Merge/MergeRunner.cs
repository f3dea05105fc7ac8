/*
 * Runs the merge command. Run hands the options to the base class's InternalRun, and InternalRun
 * later calls the ProcessSteps override here. That override stops any options object that is not a
 * MergeOptions before the injected steps run.
 */
using System.Collections.Generic;
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.MelroDex.Merge.Interfaces.Steps;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.MelroDex.Merge
{
    [Service]
    internal class MergeRunner : MergeRunnerBase, IMergeRunner
    {
        public MergeRunner(IEnumerable<IMergeRunnerStep> steps, ITerminal terminal)
            : base(terminal, steps)
        {
        }

        public int Run(MergeOptions options)
        {
            return InternalRun(options);
        }

        protected override MergeCode ProcessSteps(IMergeOptions options, IProgressInfo progressInfo)
        {
            // A wrong options type gets the same code, UnsupportedVersion, as a failed version
            // check, so callers see one result for both cases.
            if (options is not MergeOptions mergeOptions)
            {
                terminal.WriteLine($"Provided options is not supported. It must be of type {nameof(MergeOptions)}.");
                return MergeCode.UnsupportedVersion;
            }

            return base.ProcessSteps(mergeOptions, progressInfo);
        }
    }
}
