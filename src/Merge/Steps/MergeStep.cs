/*
 * Merge step for the non-Git runner, with Order 3, that passes the base, mine and theirs paths
 * from the options straight to the MPR merger with the progress sink and verbose flag. Unlike
 * GitMergeStep, it does no format check, conversion or worktree handling.
 */
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.MelroDex.Merge.Interfaces.Steps;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.VersionControl.Api;

namespace Zenranix.MelroDex.Merge.Steps
{
    [Service]
    public class MergeStep : IMergeRunnerStep
	{
		private IMprsMerger mergeMprs;

		public MergeStep(IMprsMerger mergeMprs)
        {
			this.mergeMprs = mergeMprs;
		}

		public int Order => 3;
		public string Name => "Merging MPRs.";

		public MergeCode Execute(IMergeOptions options, IProgressInfo progressInfo)
        {
			var mprFiles = new MergeSpecificFilePaths(options.FilePathBase, options.FilePathMine, options.FilePathTheirs);

            return mergeMprs.Execute(mprFiles, (progressInfo, options.Verbose));
		}
	}
}
