/*
 * Defines the analyze-mpr command-line verb. It takes one required MPR file path, plus two byte
 * thresholds, each defaulting to 1000, that decide when a String or BLOB value counts as big.
 */
using CommandLine;
using Zenranix.Common;
using Zenranix.MelroDex.Logging;

namespace Zenranix.MelroDex.AnalyzeMpr
{
    [Verb("analyze-mpr", HelpText = "Analyze the storage used by an MPR file")]
    public class AnalyzeMprOptions : MxOptions
    {
        [UsedImplicitly]
        [Value(0, MetaName = "TARGET-FILE", HelpText = "Project (MPR file) to analyze", Required = true)]
        public string FilePathToMpr { get; set; }

        [UsedImplicitly]
        [Option("big-string-threshold", Default = 1000, HelpText = "The number of bytes from which to consider a String value 'big'")]
        public int BigStringThreshold { get; set; }

        [UsedImplicitly]
        [Option("big-blob-threshold", Default = 1000, HelpText = "The number of bytes from which to consider a BLOB value 'big'")]
        public int BigBlobThreshold { get; set; }

        protected override string UsageArguments => "TARGET-FILE [OPTIONS]";
    }
}
