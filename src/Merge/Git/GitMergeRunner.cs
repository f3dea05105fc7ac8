/*
 * Git merge runner whose Run hands the options to the base InternalRun. The ProcessSteps override
 * checks that the options really are GitMergeOptions before handing them to the base class, which
 * was given the injected IGitMergeRunnerStep services through the constructor.
 */
using System.Collections.Generic;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.MelroDex.Merge.Interfaces;

namespace Zenranix.MelroDex.Merge.Git
{
    [Service]
    internal class GitMergeRunner : MergeRunnerBase, IGitMergeRunner
    {
        public GitMergeRunner(
            IEnumerable<IGitMergeRunnerStep> steps, 
            ITerminal terminal) : base(terminal, steps) { }

        public int Run(GitMergeOptions options)
        {
            return InternalRun(options);
        }

        protected override MergeCode ProcessSteps(IMergeOptions options, IProgressInfo progressInfo)
        {
            // Options of any other IMergeOptions type are rejected with a message on standard
            // error and MergeCode.Exception, and no step runs.
            if (options is not GitMergeOptions gitMergeOptions)
            {
                terminal.WriteLine("Provided options is not supported. It must be of type GitMergeOptions.", StdStream.StdErr);
                return MergeCode.Exception;
            }

            // Reports every path and commit through GitMergeOptions.ToString before the steps run.
            if (options.Verbose)
            {
                progressInfo.ReportMessage($"Options: {gitMergeOptions}");
            }

            return base.ProcessSteps(gitMergeOptions, progressInfo);
        }
    }
}
