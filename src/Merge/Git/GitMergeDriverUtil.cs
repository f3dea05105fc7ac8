/*
 * Turns the commit arguments handed to the Git merge driver into revisions that Git accepts. Base
 * and theirs labels of the form "parent of <sha> (message)" or "<sha> (message)" are cut down to
 * the bare SHA, with a trailing ^ for the parent form. The mine commit is passed through
 * untouched.
 */
using System.Text.RegularExpressions;

namespace Zenranix.MelroDex.Merge.Git
{
    public static partial class GitMergeDriverUtil
    {
        // Example:
        // parent of xyz1234 (message)
        private static readonly Regex commitParentOfRegex = ParentOfRegex();

        // Example:
        // xyz1234 (message)
        private const string COMMIT_WITH_MESSAGE_REGEX_STRING = @"\s*(?'sha'(\b[0-9a-f]{5,40}\b))\s\((?'message'(.*))\)";
        private static readonly Regex commitWithMessageRegex = CommitWithMessageRegex();

        /// <summary>
        /// Returns the tuple in base, mine, theirs order, and only base and theirs go through label
        /// parsing.
        /// </summary>
        public static (string commitBase, string commitMine, string commitTheirs) GetCommits(GitMergeOptions gitMergeOptions)
        {
            var commitMine = gitMergeOptions.CommitMine;
            var commitTheirs = ExtractShaFromConflictLabel(gitMergeOptions.CommitTheirs);

            return (
                ExtractShaFromConflictLabel(gitMergeOptions.CommitBase),
                commitMine,
                commitTheirs
            );
        }

        /// <summary>
        /// The parent-of pattern is tried first because the plain pattern would also match the
        /// "&lt;sha&gt; (message)" tail of a parent-of label and lose the parent marker. Examples:
        /// "parent of abc1234 (fix)" gives "abc1234^" and "abc1234 (fix)" gives "abc1234". A label
        /// matching neither pattern is returned as given, and a null or blank label gives an empty
        /// string.
        /// </summary>
        public static string ExtractShaFromConflictLabel(string conflictLabel)
        {
            if (string.IsNullOrWhiteSpace(conflictLabel)) return string.Empty;

            var commitParentOfMatch = commitParentOfRegex.Match(conflictLabel);
            if (commitParentOfMatch.Success)
				return GetParentRevisionTo(commitParentOfMatch.Groups["sha"].Value);

            var commitWithMessageMatch = commitWithMessageRegex.Match(conflictLabel);
			return commitWithMessageMatch.Success 
                        ? commitWithMessageMatch.Groups["sha"].Value
                        : conflictLabel;
		}

        /// <summary>
        /// Appends ^, Git's first-parent suffix, so "abc1234" becomes "abc1234^"; a blank revision
        /// yields an empty string rather than a lone ^.
        /// </summary>
        private static string GetParentRevisionTo(string revision)
        {
            if (!string.IsNullOrWhiteSpace(revision))
            {
                return revision + "^";
            }
            return string.Empty;
		}

        [GeneratedRegex(@"\s*parent of \s*(?'sha'(\b[0-9a-f]{5,40}\b))\s\((?'message'(.*))\)", RegexOptions.Compiled)]
        private static partial Regex ParentOfRegex();

		[GeneratedRegex(COMMIT_WITH_MESSAGE_REGEX_STRING, RegexOptions.Compiled)]
        private static partial Regex CommitWithMessageRegex();
	}
}
