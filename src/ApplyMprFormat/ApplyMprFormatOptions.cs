/*
 * Defines two hidden command-line verbs. Each rewrites an MPR file in one storage format version,
 * 1 or 2. Each takes a single required input path and shares the usage text and base options of
 * MxOptions.
 */
using CommandLine;
using Zenranix.Common;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Storage;
using Zenranix.MelroDex.Logging;

namespace Zenranix.MelroDex.ApplyMprFormat
{
    [Verb("apply-mpr-format-v1", HelpText = "Rewrite an MPR file using MPR storage format version 1", Hidden = true)]
    public class ApplyMprFormatV1Options : MxOptions
    {
        /// <summary>
        /// Positional argument 0, required; hidden, like the verb itself.
        /// </summary>
        [UsedImplicitly]
        [Value(0, MetaName = "INPUT", HelpText = "Input project (MPR file)", Required = true, Hidden = true)]
        public string FilePathToMpr { get; set; }

        protected override string UsageArguments => "MPR_FILE";
    }

    [Verb("apply-mpr-format-v2", HelpText = "Rewrite an MPR file using MPR storage format version 2", Hidden = true)]
    public class ApplyMprFormatV2Options : MxOptions
    {
        [UsedImplicitly]
        [Value(0, MetaName = "INPUT", HelpText = "Input project (MPR file)", Required = true, Hidden = true)]
        public string FilePathToMpr { get; set; }

        protected override string UsageArguments => "MPR_FILE";
    }
}
