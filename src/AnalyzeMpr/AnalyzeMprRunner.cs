/*
 * Runs the analyze-mpr verb. It copies the file path and both big-value thresholds from the parsed
 * options into a StatsOptions and hands them to the injected analyzer.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.MelroDex.Logging;
using Zenranix.Modeler.Storage.Mpr;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.MelroDex.AnalyzeMpr
{
    [Service]
    internal class AnalyzeMprRunner : IAnalyzeMprRunner
    {
        private readonly IMprFileAnalyzer mprFileAnalyzer;

        public AnalyzeMprRunner(IMprFileAnalyzer mprFileAnalyzer)
        {
            this.mprFileAnalyzer = mprFileAnalyzer;
        }

        public int Run(AnalyzeMprOptions analyzeMprOptions)
        {
            mprFileAnalyzer.AnalyzeMprFile(analyzeMprOptions.FilePathToMpr, new StatsOptions(analyzeMprOptions.BigStringThreshold, analyzeMprOptions.BigBlobThreshold));
            // Returns 0 whenever AnalyzeMprFile returns; an exception from the analyzer propagates
            // rather than becoming an exit code.
            return 0;
        }
    }
}
