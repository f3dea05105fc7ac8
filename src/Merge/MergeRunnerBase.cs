/*
 * Drives a merge. InternalRun first makes the three input paths absolute and registers each
 * project's folder as an allowed path. It then runs the steps sorted by Order and stops at the
 * first one that does not return Success. That step's MergeCode, or Success, is returned as an int
 * exit code. Any exception is written to the terminal and mapped to MergeCode.Exception.
 * Subclasses can override ProcessSteps to check the options before calling this version.
 */
using System.Collections.Generic;
using System.Linq;
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.MelroDex.Merge.Interfaces.Steps;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.MelroDex.Merge
{
    internal abstract class MergeRunnerBase
    {
        protected readonly ITerminal terminal;
        private readonly IList<IBaseMergeRunnerStep> steps;

        protected MergeRunnerBase(
            ITerminal terminal,
            IEnumerable<IBaseMergeRunnerStep> steps)
        {
            this.terminal = terminal;
            // The steps are sorted once here, so ProcessSteps walks them by ascending Order. For
            // example, CheckVersionStep (Order 1) runs before ConvertStep (Order 2).
            this.steps = steps.OrderBy(s => s.Order).ToList();
        }

        protected int InternalRun(IMergeOptions options)
        {
            try
            {
                var progressInfo = new ConsoleProgressInfo(this.terminal);
                // The conversion must come first, because AddAllowedPaths and every step read the
                // rewritten absolute paths.
                FileHelper.ConvertPathsToFullPaths(options);
                AddAllowedPaths(options);

                var mergeCode = ProcessSteps(options, progressInfo);
                if (mergeCode == MergeCode.Success)
                {
                    progressInfo.ReportMessage("Merge successful.");
                }

                return (int)mergeCode;
            }
            catch (Exception e)
            {
                this.terminal.WriteLine("Exception during merging:");
                this.terminal.WriteLine(e.Message);
                return (int)MergeCode.Exception;
            }
        }

        protected virtual MergeCode ProcessSteps(IMergeOptions options, IProgressInfo progressInfo)
        {
            foreach (var step in steps)
            {
                progressInfo.ReportMessage(step.Name);

                var result = step.Execute(options, progressInfo);

                // "Complete." is reported after every step, including one that failed, before its
                // result is checked.
                progressInfo.ReportMessage("Complete.");

                if (result != MergeCode.Success)
                {
                    return result;
                }
            }

            return MergeCode.Success;
        }

        private static void AddAllowedPaths(IMergeOptions options)
        {
            ProjectUtils.AddProjectDirAsAllowedPath(options.FilePathBase);
            ProjectUtils.AddProjectDirAsAllowedPath(options.FilePathMine);
            ProjectUtils.AddProjectDirAsAllowedPath(options.FilePathTheirs);
        }
    }
}
