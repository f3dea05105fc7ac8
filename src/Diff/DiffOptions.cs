/*
 * Declares the command-line arguments of the 'diff' verb: two required positional MPR paths, an
 * optional positional JSON output path and a flag for loose version checking.
 */
using CommandLine;
using Zenranix.Common;

namespace Zenranix.MelroDex.Diff
{
    [Verb("diff", false, HelpText = "Diff mpr files")]
    public class DiffOptions : MxOptions
    {
        [UsedImplicitly, Value(index: 0, MetaName = "BASE", HelpText = "Base project (MPR file)", Hidden = false, Required = true)]
        public string FilePathBase { get; set; }

        [UsedImplicitly, Value(index: 1, MetaName = "MINE", HelpText = "'Mine' project (MPR file)", Hidden = false, Required = true)]
        public string FilePathMine { get; set; }

        /// <summary>
        /// Position 2 is optional, so only BASE and MINE must be given.
        /// </summary>
        [UsedImplicitly, Value(index: 2, HelpText = "Output file name (json file)", MetaName = "OUTPUT", Hidden = false, Required = false)]
        public string FilePathOutput { get; set; }
        
        /// <summary>
        /// Off unless -l or --loose-version-check is passed.
        /// </summary>
        [UsedImplicitly, Option('l', "loose-version-check", HelpText = "Loose version check. i.e. auto-convert if possible before diffing.")]
        public bool LooseVersionCheck { get; set; }

        protected override string? UsageArguments => "BASE MINE OUTPUT";
    }
}
