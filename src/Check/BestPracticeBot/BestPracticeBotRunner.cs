/*
 * Runs the best-practice analysis on a loaded project and turns the outcome into a result code.
 * Run prints a version banner, times Analyze, and prints the duration unless the analysis failed.
 * Analyze collects usages into a context, runs the controller's analysis, and filters the
 * recommendations by category into a BestPracticeCheckResult. It then hands that result to the
 * reporter and returns a code that says whether any recommendations remain.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.MxAssist.BestPracticeBot.Interfaces;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Versioning;
using Zenranix.MelroDex.Convert;

namespace Zenranix.MelroDex.Check.BestPracticeBot
{

    [Service]
    internal class BestPracticeBotRunner : IBestPracticeBotRunner
    {
        private readonly IModelerVersionProvider modelerVersionProvider;
        private readonly IBestPracticeBotController bestPracticeBotController;
        private readonly IAnalysisResultReporter reporter;
        private readonly IBestPracticeBotModuleProvider moduleProvider;
        private readonly IBestPracticeSuppressionController suppressionController;
        private readonly ICodeDescriptionsHolder codeDescriptionsHolder;
        private readonly ITerminal terminal;

        public BestPracticeBotRunner(
            IModelerVersionProvider modelerVersionProvider,
            IMpkConverter mpkConverter,
            IConversionSettingsFactory conversionSettingsFactory,
            IBestPracticeBotController bestPracticeBotController,
            IAnalysisResultReporter reporter,
            IBestPracticeBotModuleProvider moduleProvider,
            IBestPracticeSuppressionController suppressionController,
            ICodeDescriptionsHolder codeDescriptionsHolder,
            ITerminal terminal)
        {
            this.modelerVersionProvider = modelerVersionProvider;
            this.bestPracticeBotController = bestPracticeBotController;
            this.reporter = reporter;
            this.moduleProvider = moduleProvider;
            this.suppressionController = suppressionController;
            this.codeDescriptionsHolder = codeDescriptionsHolder;
            this.terminal = terminal;
        }

        /// <summary>
        /// The out result is assigned before any work starts, so callers get an object back even
        /// when ERROR_ANALYZING is returned.
        /// </summary>
        public AnalysisResultCodes Run(IProject project, Func<BestPracticeCategory, bool> categoryFilter, out BestPracticeCheckResult result)
        {
            terminal.WriteLine("This is Best Practice Recommender, version " + modelerVersionProvider.GetVersionWithBuildNumber() + "." + Environment.NewLine);
            // The timing covers the whole of Analyze, including the console report.
            var stopwatch = Stopwatch.StartNew();
            var analysisResult = Analyze(project, categoryFilter, out result);
            terminal.WriteEmptyLine();
            // On failure, the timing line is skipped; Analyze has already written the exception.
            if (analysisResult != AnalysisResultCodes.ERROR_ANALYZING)
                terminal.WriteLine($"Best Practice Recommender finished in {stopwatch.ElapsedMilliseconds}ms");
            return analysisResult;
        }

        private AnalysisResultCodes Analyze(IProject project, Func<BestPracticeCategory, bool> categoryFilter, out BestPracticeCheckResult result)
        {
            // This initial object is what callers receive if context creation or analysis throws
            // before the filtered result replaces it.
            result = new BestPracticeCheckResult();
            terminal.WriteLine("Analyzing project...");
            var progressInfo = new BestPracticeBotProgressInfo(new ConsoleProgressInfo(terminal));
            try
            {
                // Usages are collected for every kind of check, with module and suppression
                // information supplied by the injected providers.
                var context = BestPracticeBotContext.CreateAndCollectUsages(project, progressInfo, BestPracticeBotRunKind.All, moduleProvider, suppressionController);
                var analysisResult = bestPracticeBotController.PerformNewAnalysis(context);
                result = BestPracticeCheckResult.From(analysisResult, codeDescriptionsHolder.CodeDescriptions, categoryFilter);
                reporter.Report(result);
                // The check runs on the filtered list, so a category filter can turn a run that
                // had findings into NO_RECOMMENDATIONS.
                return result.Recommendations.Any() ? AnalysisResultCodes.RECOMMENDATIONS_FOUND : AnalysisResultCodes.NO_RECOMMENDATIONS;
            }
            catch (Exception e)
            {
                // Any exception from context creation, analysis, conversion or reporting ends up
                // here. If the conversion succeeded and only Report threw, the out result already
                // holds the filtered recommendations.
                terminal.WriteLine($"Analysis failed: {e}");
                return AnalysisResultCodes.ERROR_ANALYZING;
            }
        }
    }
}
