/*
 * Defines the "merge" verb for the CommandLine parser. It takes three required positional values,
 * bound in order to the base, mine and theirs project file paths, plus an optional -v/--verbose
 * switch.
 */
using CommandLine;
using Zenranix.Common;
using Zenranix.MelroDex.Merge.Interfaces;

namespace Zenranix.MelroDex.Merge
{
    [Verb("merge", HelpText = "Merge mpr files")]
    public class MergeOptions : MxOptions, IMergeOptions
    {
        [Value(0, MetaName = "BASE", HelpText = "Base project (MPR file)", Required = true)]
        [UsedImplicitly]
        public string FilePathBase { get; set; }

        [Value(1, MetaName = "MINE", HelpText = "'Mine' project (MPR file)", Required = true)]
        [UsedImplicitly]
        public string FilePathMine { get; set; }

        [Value(2, MetaName = "THEIRS", HelpText = "'Theirs' project (MPR file)", Required = true)]
        [UsedImplicitly]
        public string FilePathTheirs { get; set; }

        [Option('v', "verbose", HelpText = "Try to resolve possible conflicts and report them if auto-resolving is not possible")]
        [UsedImplicitly]
        public bool Verbose { get; set; }

        /// <summary>
        /// Usage text for the positional arguments, matching the order of indexes 0, 1 and 2 above.
        /// </summary>
        protected override string UsageArguments => "BASE MINE THEIRS";
    }
}
