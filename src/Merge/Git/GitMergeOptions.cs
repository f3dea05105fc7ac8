/*
 * Command-line options for the git-merge verb, which takes six required positional values in a
 * fixed order. These are the base, mine and theirs MPR paths, then the base, mine and theirs
 * commits, plus an optional -v flag. The same object serves as the IMergeOptions from which merge
 * steps read the file paths and Verbose. GitMergeRunner prints its ToString when Verbose is set.
 */
using System.Text;
using CommandLine;
using Zenranix.Common;
using Zenranix.MelroDex.Merge.Interfaces;

namespace Zenranix.MelroDex.Merge.Git
{
    [Verb("git-merge", HelpText = "Merge conflicting mpr file")]
    public class GitMergeOptions : MxOptions, IMergeOptions
    {
		[UsedImplicitly]
        [Value(0, HelpText = "Base project (MPR file)", MetaName = "BASE", Required = true)]
        public string FilePathBase { get; set; }

		[UsedImplicitly]
        [Value(1, HelpText = "'Mine' project (MPR file)", MetaName = "MINE", Required = true)]
        public string FilePathMine { get; set; }

		[UsedImplicitly]
        [Value(2, HelpText = "'Theirs' project (MPR file)", MetaName = "THEIRS", Required = true)]
        public string FilePathTheirs { get; set; }

		/// <summary>
		/// May arrive as a conflict label such as "parent of &lt;sha&gt; (message)" rather than a
		/// bare SHA; GitMergeDriverUtil reduces it to a revision before use.
		/// </summary>
		[UsedImplicitly]
        [Value(3, HelpText = "Base(common) ancestor sha", MetaName = "BASE_COMMIT", Required = true)]
        public string CommitBase { get; set; }

		[UsedImplicitly]
		[Value(4, HelpText = "'Mine'(local) head", MetaName = "MINE_COMMIT", Required = true)]
        public string CommitMine { get; set; }

		/// <summary>
		/// Like BASE_COMMIT, this is parsed as a conflict label by GitMergeDriverUtil, whereas
		/// MINE_COMMIT is used exactly as given.
		/// </summary>
		[UsedImplicitly]
		[Value(5, HelpText = "'Theirs'(other) commit", MetaName = "THEIRS_COMMIT", Required = true)]
        public string CommitTheirs { get; set; }
        
        [UsedImplicitly]
        [Option('v', "verbose", HelpText = "Try to resolve possible conflicts and report them if auto-resolving is not possible")]
        public bool Verbose { get; set; }

        /// <summary>
        /// The order here must match the Value indexes 0 to 5 above, since the positional values
        /// are bound by position.
        /// </summary>
        protected override string UsageArguments => "BASE MINE THEIRS BASE_COMMIT MINE_COMMIT THEIRS_COMMIT";

        /// <summary>
        /// Builds one labelled line per path and commit, in the same order as the positional
        /// arguments, for the verbose options report.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder()
            .Append("base file path: ")
            .AppendLine(FilePathBase)
            .Append("mine file path: ")
            .AppendLine(FilePathMine)
            .Append("theirs file path: ")
            .AppendLine(FilePathTheirs)
            .Append("common ancestor: ")
            .AppendLine(CommitBase)
            .Append("local head: ")
            .AppendLine(CommitMine)
            .Append("theirs head: ")
            .AppendLine(CommitTheirs).ToString();
        }
    }
}
