/*
 * Git merge driver step that picks a strategy from the storage format of the three MPR files. When
 * all three are V1, the given files are converted and merged where they lie. When mine and theirs
 * are V2, the repository service writes the three project versions for the resolved commits into
 * separate directories, which are then converted and merged. The merged MPR is copied back, and on
 * success so are its changed mprcontents unit files, after which the extra worktrees are removed.
 * Any other mix returns UnsupportedVersion, and a V2 conflict also creates a merge marker beside
 * the mine file.
 */
using System.IO;
using System.Linq;
using Zenranix.Common;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Storage.Mpr;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.VersionControl;
using Zenranix.Modeler.VersionControl.Api;
using Zenranix.Modeler.VersionControl.Api.Operations.Errors;
using Zenranix.Modeler.VersionControl.Git;
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.MelroDex.Merge.Steps;

namespace Zenranix.MelroDex.Merge.Git
{
    [Service]
    public class GitMergeStep : IGitMergeRunnerStep
	{
		private IGitRepositoryService gitRepositoryService;
		private IDatabaseMetadataChecker databaseMetadataChecker;
		private IMprConverter mprConverter;
		private IMprsMerger mergeMprs;
        private IFileSystem fileSystem;
		private IMergeMarkerService mergeMarkerService;

		public GitMergeStep(IGitRepositoryService gitRepositoryService,
                           IDatabaseMetadataChecker databaseMetadataChecker,
                           IMprConverter mprConverter,
                           IMprsMerger mergeMprs,
                           IFileSystem fileSystem,
						   IMergeMarkerService mergeMarkerService)
        {
			this.gitRepositoryService = gitRepositoryService;
			this.databaseMetadataChecker = databaseMetadataChecker;
			this.mprConverter = mprConverter;
			this.mergeMprs = mergeMprs;
			this.fileSystem = fileSystem;
			this.mergeMarkerService = mergeMarkerService;
		}

		public int Order => 2;
		public string Name => "Merging MPRs.";

		/// <summary>
		/// Indented completion line reported after each phase.
		/// </summary>
		private const string TAB_COMPLETE = "\tComplete";

		public MergeCode Execute(IMergeOptions options, IProgressInfo progressInfo)
		{
            ReportMessage(progressInfo, "\tChecking mpr format version...");
            // The tuple comes back as mine, base, theirs, so the names here must follow that order
            // rather than the base-mine-theirs order used elsewhere.
            var (mineFormat, baseFormat, theirsFormat) = GetDatabaseFormats(options);

			bool allV1 = mineFormat == DatabaseFormat.V1 && theirsFormat == DatabaseFormat.V1 && baseFormat == DatabaseFormat.V1;
            ReportMessage(progressInfo, TAB_COMPLETE);
			
			if (allV1) return DoOnlyV1Merge(options, progressInfo);

			// Base format is not checked here, so V2 mine and theirs with a V1 base still take the
			// V2 path, while a V1 and V2 mix between mine and theirs falls through to
			// UnsupportedVersion.
			if (mineFormat == DatabaseFormat.V2 && theirsFormat == DatabaseFormat.V2)
			{
				var result = DoV2Merge(options, mineFormat, progressInfo);
				if (result == MergeCode.Conflict)
                {
					// The marker is created in the directory of the original mine file passed on
					// the command line.
					mergeMarkerService.Create(Path.GetDirectoryName(options.FilePathMine));
                }
				return result;
			}

			ReportMessage(progressInfo, "WARNING: hybrid merge is not supported. You have to proceed it with Studio Pro");
			return MergeCode.UnsupportedVersion;
		}

		private MergeCode DoOnlyV1Merge(IMergeOptions options, IProgressInfo progressInfo)
		{
			var mprFiles = new MergeSpecificFilePaths(options.FilePathBase, options.FilePathMine, options.FilePathTheirs);
			return ConvertMprsAndMerge(mprFiles, progressInfo, options.Verbose);
		}

		private MergeCode DoV2Merge(IMergeOptions options, DatabaseFormat mineFormat, IProgressInfo progressInfo)
		{
            if (options is not GitMergeOptions gitMergeOptions)
            {
                ReportMessage(progressInfo, "Not a git merge.");
                return MergeCode.Exception;
            }

            ReportMessage(progressInfo, "\tGetting mprs from commits...");
            var mineVersionWorkingDir = Path.GetDirectoryName(options.FilePathMine);
			// Takes the first MPR file found in the mine file's directory; if there is none, the
			// name passed on is null.
			string? mprFileName = Path.GetFileName(MprUtils.FindMprFiles(mineVersionWorkingDir, fileSystem).ElementAtOrDefault(0));
			var (commitBase, commitMine, commitTheirs) = GitMergeDriverUtil.GetCommits(gitMergeOptions);

			// On success, the paths point to the base, mine and theirs copies written for the
			// three commits; the mine copy is the one later copied back over the original.
			Result<MergeSpecificFilePaths, VersionControlError> mprFilePaths = gitRepositoryService.SaveMprsFor(mineVersionWorkingDir, mprFileName, commitBase, commitMine, commitTheirs);

			// This returns before the try block, so CleanUp is not run when saving the versions
			// fails.
			if (mprFilePaths.IsError)
			{
				ReportMessage(progressInfo, mprFilePaths.ErrorValue.ErrorMessage);
				ReportMessage(progressInfo, mprFilePaths.ErrorValue.ErrorDetails);
				return MergeCode.Exception;
			}

			ReportMessage(progressInfo, TAB_COMPLETE);

			// Starts as Success so that, if conversion or merging throws, the finally block still
			// removes all three worktrees.
			var mergeResult = MergeCode.Success;
			try
			{
				mergeResult = ConvertMprsAndMerge(mprFilePaths.OkValue, progressInfo, options.Verbose);
				MergeCode mergeApplyResult = ApplyMergeResult(progressInfo, mineVersionWorkingDir, mprFilePaths.OkValue.MineFilePath, gitMergeOptions, mergeResult);
				// A failed copy-back replaces the merge code. For example, Conflict followed by a
				// failed copy returns Exception, which also makes CleanUp remove all three
				// worktrees.
				mergeResult = mergeApplyResult != MergeCode.Success ? mergeApplyResult : mergeResult;
				return mergeResult;
			}
			finally
			{
				// After a Conflict only the mine worktree is removed, and the base and theirs ones
				// are left in place.
				CleanUp(progressInfo, mprFilePaths.OkValue, mineVersionWorkingDir, mergeResult == MergeCode.Conflict);
			}
		}

		private MergeCode ConvertMprsAndMerge(MergeSpecificFilePaths mprFilePaths, IProgressInfo progressInfo, bool verbose)
        {
			// Conversion runs in base, mine, theirs order and stops at the first file that fails,
			// so no merge is attempted.
			var convertingResult = ConvertThreeVersionOfMpr(mprFilePaths, progressInfo, verbose);
            if (convertingResult != MergeCode.Success) return convertingResult;

			ReportMessage(progressInfo, "\tMerging mprs...");

            // The merger receives the progress sink and the verbose flag together as one tuple.
            var result = mergeMprs.Execute(mprFilePaths, (progressInfo, verbose));

			ReportMessage(progressInfo, TAB_COMPLETE);
			return result;
        }

		private MergeCode ConvertThreeVersionOfMpr(MergeSpecificFilePaths mprFilePaths, IProgressInfo progressInfo, bool verbose)
        {
ReportMessage(progressInfo, "\tConverting mprs...");
                        
            ReportConvertingWhileVerbose(mprFilePaths.BaseFilePath, verbose, progressInfo);
            if (!mprConverter.Convert(mprFilePaths.BaseFilePath, progressInfo))
            {
                return MergeCode.Exception;
            }

            ReportConvertingWhileVerbose(mprFilePaths.MineFilePath, verbose, progressInfo);
            if (!mprConverter.Convert(mprFilePaths.MineFilePath, progressInfo))
            {
                return MergeCode.Exception;
            }

            ReportConvertingWhileVerbose(mprFilePaths.TheirsFilePath, verbose, progressInfo);
            if (!mprConverter.Convert(mprFilePaths.TheirsFilePath, progressInfo))
            {
                return MergeCode.Exception;
            }
			ReportMessage(progressInfo, TAB_COMPLETE);

			return MergeCode.Success;
        }

		private static void ReportConvertingWhileVerbose(string path, bool verbose, IProgressInfo progressInfo)
		{
			if (verbose) ReportMessage(progressInfo, "\tConverting " + path);
		}

		private MergeCode ApplyMergeResult(IProgressInfo progressInfo, string workingDir, string mineFilePath, GitMergeOptions gitMergeOptions, MergeCode mergeResult)
		{
			try
			{
				// The merged mine MPR is copied over the original even when the merge ended in
				// Conflict, but mprcontents files are copied only on Success.
				ApplyMprFileMergeResult(mineFilePath, gitMergeOptions);
				if (mergeResult == MergeCode.Success)
				{
					var mineVersionWorkingDir = Path.GetDirectoryName(mineFilePath);
					ApplyMprcontentsMergeResult(workingDir, mineVersionWorkingDir);
				}
				return MergeCode.Success;
			}
			catch (System.Exception e)
			{
				progressInfo.ReportMessage(e.Message);
				return MergeCode.Exception;
			}
		}

		private void ApplyMprcontentsMergeResult(string workingDir, string mineVersionWorkingDir)
		{
			string oldMprcontentsFolderPath = Path.Combine(mineVersionWorkingDir, "mprcontents");
			string newMprcontentsFolderPath = Path.Combine(workingDir, "mprcontents");
			try
			{
				// Both mprcontents folders are added to the file system's allowed paths for the
				// copy and removed again in finally, even if a copy throws.
				fileSystem.AddAllowedPath(oldMprcontentsFolderPath);
				fileSystem.AddAllowedPath(newMprcontentsFolderPath);
				Result<System.Collections.Generic.IList<FileChange>, VersionControlError> changes = gitRepositoryService.GetChangesOnDisk(mineVersionWorkingDir);
				// If listing the changes fails, nothing is copied and the method still returns
				// normally.
				if (changes.IsOk)
				{
					// Only modified or deleted MPR unit files are mirrored, and added ones are
					// skipped. Example: <worktree>/mprcontents/a/b/unit gives relative path
					// a/b/unit, which maps to <workingDir>/mprcontents/a/b/unit. That target is
					// deleted for a deletion and overwritten otherwise.
					foreach (var change in changes.OkValue.Where(change => !change.IsAdded && MprUtils.IsMprUnitFile(change.FullPath)))
					{
						var relativePath = PathUtil.ToRelativePath(change.FullPath, oldMprcontentsFolderPath);
						var destinationPath = System.IO.Path.Combine(newMprcontentsFolderPath, relativePath);
						if (change.IsDeleted) fileSystem.DeleteFile(destinationPath);
						else fileSystem.CopyFile(change.FullPath, destinationPath);
					}
				}
			}
			finally
			{
				fileSystem.RemoveAllowedPath(oldMprcontentsFolderPath);
				fileSystem.RemoveAllowedPath(newMprcontentsFolderPath);
			}
		}

		private void ApplyMprFileMergeResult(string mineFilePath, GitMergeOptions gitMergeOptions)
		{
			// WithAllowedPath wraps the copy so the original mine directory is an allowed path
			// while it runs.
			fileSystem.WithAllowedPath(Path.GetDirectoryName(gitMergeOptions.FilePathMine), () =>
			{
				fileSystem.CopyFile(mineFilePath, gitMergeOptions.FilePathMine);
			});
		}

		/// <param name="onlyMineVersion">true if the merge failed and error checking isn't needed</param>
		private void CleanUp(IProgressInfo progressInfo, MergeSpecificFilePaths mprFiles, string workingDir, bool onlyMineVersion = false)
		{
			// Each WorktreeRemove gets the working directory and the directory of one saved
			// version. The mine one is always removed; base and theirs are removed only when
			// onlyMineVersion is false.
			ReportMessage(progressInfo, "\tCleaning up...");
            gitRepositoryService.WorktreeRemove(workingDir, Path.GetDirectoryName(mprFiles.MineFilePath));
			if (onlyMineVersion) return;
			gitRepositoryService.WorktreeRemove(workingDir, Path.GetDirectoryName(mprFiles.BaseFilePath));
			gitRepositoryService.WorktreeRemove(workingDir, Path.GetDirectoryName(mprFiles.TheirsFilePath));
		}

        private (DatabaseFormat mineFormat, DatabaseFormat baseFormat, DatabaseFormat theirsFormat) GetDatabaseFormats(IMergeOptions options)
        {
			DatabaseFormat mineFormat = databaseMetadataChecker.GetDatabaseFormat(options.FilePathMine);
			DatabaseFormat baseFormat = databaseMetadataChecker.GetDatabaseFormat(options.FilePathBase);
			DatabaseFormat theirsFormat = databaseMetadataChecker.GetDatabaseFormat(options.FilePathTheirs);
            return (mineFormat, baseFormat, theirsFormat);
		}

        /// <summary>
        /// Wraps the text as a non-localized string before passing it to the progress sink.
        /// </summary>
        private static void ReportMessage(IProgressInfo progressInfo, string message)
        {
			progressInfo.ReportMessage(Localizations.NotI18n(message));
        }
    }
}
