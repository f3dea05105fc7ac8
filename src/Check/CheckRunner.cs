/*
 * Runs the "check" command. It reads the MPR version, loads the project, runs the project checks,
 * and keeps only the requested severities. It then removes suppressed problems, prints the details
 * and a summary, and may run best-practice analysis and write JSON. Finally it turns the result
 * into a bitwise exit code. Run is the entry point, and LastResult keeps the most recent
 * CheckResult for callers. CheckProject depends on its order of steps: the file system is synced
 * before checking, suppressions are counted over the filtered problems, and best-practice analysis
 * is skipped when errors exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Zenranix.CommandLine.Shared;
using Zenranix.Common.Util;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.MxAssist.BestPracticeBot.Interfaces;
using Zenranix.Modeler.ProjectUserSettings;
using Zenranix.Modeler.Projects.Checks;
using Zenranix.Modeler.Suppressions;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.MelroDex.Check.BestPracticeBot;
using Zenranix.MelroDex.Convert;

namespace Zenranix.MelroDex.Check
{
    [Service]
    internal class CheckRunner : ICheckRunner
    {
        private readonly IProjectChecker projectChecker;

        private readonly IFileSystemSynchronizer fileSystemSynchronizer;
        private readonly IMprHandler mprHandler;
        private readonly ISuppressionCheckerFactory suppressionCheckerFactory;
        private readonly IProjectUserSettingsManager projectUserSettingsManager;
        private readonly IBestPracticeBotRunner bestPracticeBotRunner;
        private readonly ISuppressionRulesExporter suppressionRulesExporter;
        private readonly IJsonCheckOutputter jsonOutputter;
        private readonly ITerminal terminal;
        private readonly IProjectManager projectManager;

        /// <summary>
        /// Constructs the checker
        /// </summary>
        public CheckRunner(IProjectChecker projectChecker,
            IFileSystemSynchronizer fileSystemSynchronizer, IMprHandler mprHandler,
            ISuppressionCheckerFactory suppressionCheckerFactory,
            IProjectUserSettingsManager projectUserSettingsManager,
            IBestPracticeBotRunner bestPracticeBotRunner,
            ISuppressionRulesExporter suppressionRulesExporter,
            IJsonCheckOutputter jsonOutputter,
            ITerminal terminal,
            IProjectManager projectManager)
        {
            this.projectChecker = projectChecker;
            this.fileSystemSynchronizer = fileSystemSynchronizer;
            this.mprHandler = mprHandler;
            this.suppressionCheckerFactory = suppressionCheckerFactory;
            this.projectUserSettingsManager = projectUserSettingsManager;
            this.bestPracticeBotRunner = bestPracticeBotRunner;
            this.suppressionRulesExporter = suppressionRulesExporter;
            this.jsonOutputter = jsonOutputter;
            this.terminal = terminal;
            this.projectManager = projectManager;
        }

        /// <summary>
        /// Assigned only when a run completes. If loading or checking throws, the previous value
        /// (or null) is kept.
        /// </summary>
        public CheckResult LastResult { get; private set; }

        public int Run(CheckOptions options)
        {
            terminal.WriteLine("Checking your app for issues...", StdStream.Out);
            terminal.WriteLine("Checking the version of the mpr file.", StdStream.Out);
            // Read before loading. LoadProject reads the version again because loading may update
            // the file.
            var currentProjVersion = mprHandler.CheckMprVersion(options.FilePathToMpr);
            terminal.WriteLine($"The mpr file version is '{currentProjVersion}'.", StdStream.Out);
            terminal.WriteLine("Loading the mpr file.", StdStream.Out);
            var project = LoadProject(options);
            LastResult = CheckProject(project, options);
            return GenerateExitCode(LastResult);
        }
        /// <summary>
        /// Starts from OK and ORs in one flag per non-empty category. For example, errors plus
        /// deprecations give ERRORS | DEPRECATIONS. Warnings and deprecations can only contribute
        /// when their switches were set, because Filter removed them otherwise.
        /// </summary>
        private static int GenerateExitCode(CheckResult result)
        {
            var code = CheckExitCode.OK;
            if (result.HasErrors)
                code |= CheckExitCode.ERRORS;
            if (result.HasWarnings)
                code |= CheckExitCode.WARNINGS;
            if (result.HasDeprecations)
                code |= CheckExitCode.DEPRECATIONS;
            if (result.HasBestPracticeRecommendations)
                code |= CheckExitCode.BEST_PRACTICE;
            return (int)code;
        }

        /// <summary>
        /// Returns a project loaded from the given filename
        /// </summary>
        private IProject LoadProject(CheckOptions options)
        {
            // The absolute path is used both for loading and for the second version read.
            var normalizedProjectPath = Path.GetFullPath(options.FilePathToMpr);
            // Has to be handler.LoadMpr to perform background service reload tasks.
            var project = mprHandler.LoadMpr(normalizedProjectPath);

            // Refresh current project model (finalizes project load hooks)
            project.RaiseStructureChanged(null);

            // CRDT expects that this is called
            projectManager.RaiseProjectOpened(false);

            // Since all project loads via load path fix MPR file, reflect this in the output.
            var currentProjVersion = mprHandler.CheckMprVersion(normalizedProjectPath);
            terminal.WriteLine($"The mpr file version is '{currentProjVersion}'.", StdStream.Out);
            return project;
        }

        private CheckResult CheckProject(IProject project, CheckOptions options)
        {
            OutputHeader(options);
            // Synchronized before checking so that the checks see the files currently on disk.
            fileSystemSynchronizer.SynchronizeFileSystem(project);
            var problemResult = projectChecker.Check(project, CancellationToken.None);
            // Filtering happens before suppression, so suppressedCount below counts only problems
            // of the requested severities.
            var problems = Filter(problemResult.GetAllProblems(), options);
            var suppressionChecker = suppressionCheckerFactory.Create(GetSuppressionRules(options, project));
            var unsuppressed = problems.Where(p => !suppressionChecker.IsSuppressed(p)).ToList();
            // Sorted by severity and then error code for display only. CheckResult receives the
            // unsorted list.
            OutputDetails(unsuppressed.OrderBy(p => p.Severity).ThenBy(p => p.ErrorCode).ToArray());
            var checkResult = new CheckResult(unsuppressed);
            // For example, 10 filtered problems with 7 left unsuppressed give 3 suppressed.
            int suppressedCount = problems.Count - unsuppressed.Count;
            OutputSummary(options, checkResult, suppressedCount);
            // This check runs after the details and summary are printed, so that output appears
            // even when the run then aborts.
            if (options.IncludePerformanceOnly && options.IncludeAllBestPractices)
            {
                throw new ApplicationException("The options --performance and --best-practice are mutually exclusive. Please use only one of them.");
            }
            if (options.IncludePerformanceOnly)
            {
                CheckPerformance(checkResult, project);
            }
            if (options.IncludeAllBestPractices)
            {
                CheckBestPractices(checkResult, project, _ => true);
            }
            if (!string.IsNullOrEmpty(options.JsonOutputFilePath))
            {
                jsonOutputter.OutputToFile(options.JsonOutputFilePath, checkResult);
                terminal.WriteLine("Output JSON summary to " + options.JsonOutputFilePath, StdStream.Out);
            }
            return checkResult;
        }

        /// <summary>
        /// An explicit suppression file takes precedence over the project's settings. A failed
        /// import aborts the run with an ApplicationException that carries the import's message and
        /// exception.
        /// </summary>
        private SuppressionRules GetSuppressionRules(CheckOptions options, IProject project)
        {
            if (!string.IsNullOrEmpty(options.FilePathToExportedSuppressedWarnings))
            {
                var importResult = suppressionRulesExporter.Import(options.FilePathToExportedSuppressedWarnings);
                if (importResult.Failed)
                {
                    throw new ApplicationException(importResult.ErrorMessage, importResult.Exception);
                }

                return importResult.Value;
            }
            return projectUserSettingsManager.GetPart<SuppressionRules>(project);
        }

        private void CheckPerformance(CheckResult result, IProject project)
        {
            // Restricts the best-practice run to the Performance category. IncludeAllBestPractices
            // instead passes a filter that accepts every category.
            CheckBestPractices(result, project, cat => cat == BestPracticeCategory.Performance);
        }

        /// <summary>
        /// Skipped when the result has errors. In that case HasBestPracticeRecommendations stays
        /// false, BestPracticeResult stays null and TotalProblems ignores it. The flag becomes true
        /// only when the bot returns RECOMMENDATIONS_FOUND.
        /// </summary>
        private void CheckBestPractices(CheckResult result, IProject project, Func<BestPracticeCategory, bool> categoryFilter)
        {
            if (!result.HasErrors)
            {
                result.HasBestPracticeRecommendations = bestPracticeBotRunner.Run(project, categoryFilter, out var bpResult) == AnalysisResultCodes.RECOMMENDATIONS_FOUND;
                result.BestPracticeResult = bpResult;
            }
        }

        /// <summary>
        /// The header names only the severities that were requested; best-practice checks are not
        /// mentioned.
        /// </summary>
        private void OutputHeader(CheckOptions options)
        {
            var header = new StringBuilder();
            header.Append("Checking app for errors");

            if (options.IncludeWarnings)
            {
                header.Append(", warnings");
            }
            if (options.IncludeDeprecations)
            {
                header.Append(", deprecations");
            }

            header.Append("...");
            terminal.WriteLine($"{header}", StdStream.Out);
        }

        /// <summary>
        /// Warning and deprecation counts appear only for the severities that were requested. For
        /// example, with only warnings enabled: "The app contains: 0 errors, 2 warnings."
        /// </summary>
        private void OutputSummary(CheckOptions options, CheckResult result, int suppressedCount)
        {
            var summary = new StringBuilder();
            summary.Append($"The app contains: {result.Errors.Count} errors");
            if (options.IncludeWarnings)
            {
                summary.Append($", {result.Warnings.Count} warnings");
            }
            if (options.IncludeDeprecations)
            {
                summary.Append($", {result.Deprecations.Count} deprecations");
            }
            summary.Append(".");
            // Shown only when warnings are included. The count covers every filtered problem that
            // was suppressed.
            if (suppressedCount > 0 && options.IncludeWarnings)
            {
                summary.Append($" {suppressedCount} warnings were suppressed.");
            }
            terminal.WriteLine($"{summary}", StdStream.Out);
        }

        /// <summary>
        /// Errors are always kept. Any other severity value throws, which aborts the whole run.
        /// ToArray evaluates the filter once, so the suppression and counting steps do not
        /// re-enumerate the check result.
        /// </summary>
        private static IReadOnlyList<IProblemInfo> Filter(IEnumerable<IProblemInfo> problems, CheckOptions options)
        {
            return problems.Where(p =>
            {
                switch (p.Severity)
                {
                    case ProblemSeverity.Error:
                        return true;
                    case ProblemSeverity.Warning:
                        return options.IncludeWarnings;
                    case ProblemSeverity.Deprecation:
                        return options.IncludeDeprecations;
                    default:
                        throw new ApplicationException("Unhandled ProblemSeverity");
                }
            }).ToArray();
        }

        private void OutputDetails(IReadOnlyList<IProblemInfo> problems)
        {
            foreach (var problem in problems)
            {
                // Each line has the form "[severity] [code] "message" at locations".
                terminal.WriteLine($"{GetSeverityDescription(problem.Severity)} [{problem.ErrorCode}] \"{problem.Message}\" at {GetLocationSummary(problem)}", StdStream.Out);
            }
        }

        /// <summary>
        /// Locations are joined with ", ". A problem with no locations leaves nothing after "at".
        /// </summary>
        private static string GetLocationSummary(IProblemInfo problem)
        {
            return String.Join(", ", problem.Locations.Select(l => l.ToString()));
        }

        /// <summary>
        /// Covers the same three severities that Filter accepts, so filtered problems never reach
        /// the default branch.
        /// </summary>
        private static string GetSeverityDescription(ProblemSeverity severity)
        {
            switch (severity)
            {
                case ProblemSeverity.Error:
                    return "[error]";
                case ProblemSeverity.Warning:
                    return "[warning]";
                case ProblemSeverity.Deprecation:
                    return "[deprecation]";
                default:
                    throw new InvalidOperationException("Unhandled severity");
            }
        }
    }
}
