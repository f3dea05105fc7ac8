/*
 * Defines the command-line options for the "check" verb, which the CommandLine library fills from
 * a required positional MPR path, an optional positional suppression-file path and several
 * switches. The switches decide which severities and best-practice categories CheckRunner reports,
 * and whether results are also written to a JSON file. Errors are reported whatever switches are
 * set. The help overrides print each return code and show how those codes combine with bitwise OR
 * when several kinds of issue are found.
 */
using System;
using CommandLine;
using Zenranix.Common;

namespace Zenranix.MelroDex.Check
{
    [Verb("check", HelpText = "Check the app for issues")]
    public class CheckOptions : MxOptions
    {
        /// <summary>
        /// Positional value 0 and Required, so parsing fails when no project path is given. Hidden
        /// keeps it out of the generated option list, and UsageArguments names it instead.
        /// </summary>
        [UsedImplicitly]
        [Value(0, MetaName = "INPUT", HelpText = "Input project (MPR file)", Hidden = true, Required = true)]
        public string FilePathToMpr
        {
            get;
            set;
        }

        /// <summary>
        /// Off by default. Without this switch, CheckRunner.Filter drops every warning before the
        /// suppression, output and exit-code steps run.
        /// </summary>
        [UsedImplicitly]
        [Option('w', "warnings", HelpText = "Include warnings in the output (errors are always included)")]
        public bool IncludeWarnings
        {
            get;
            set;
        }

        /// <summary>
        /// Off by default. Without it, deprecations are filtered out like warnings, so the
        /// DEPRECATIONS bit can never be set in the exit code.
        /// </summary>
        [UsedImplicitly]
        [Option('d', "deprecations", HelpText = "Include deprecations in the output (errors are always included)")]
        public bool IncludeDeprecations
        {
            get;
            set;
        }

        /// <summary>
        /// When left empty, no JSON file is written. When set, CheckRunner writes the file only
        /// after the best-practice step, so any best-practice result is included in it.
        /// </summary>
        [UsedImplicitly]
        [Option('j', "json", HelpText = "Save results to a JSON file at the given file path.")]
        public string JsonOutputFilePath
        {
            get;
            set;
        }
        
        /// <summary>
        /// Cannot be combined with IncludeAllBestPractices. CheckRunner throws an
        /// ApplicationException when both are set, and it does so after the problem details and
        /// summary have already been printed.
        /// </summary>
        [UsedImplicitly]
        [Option('p', "performance", HelpText = "Include performance checks in the output (errors are always included)")]
        public bool IncludePerformanceOnly
        {
            get;
            set;
        }
        
        [UsedImplicitly]
        [Option('b', "best-practice", HelpText = "Include all Best Practice checks in the output, including performance (errors are always included)")]
        public bool IncludeAllBestPractices
        {
            get;
            set;
        }

        /// <summary>
        /// Positional value 1 and optional. When set, CheckRunner imports suppression rules from
        /// this file instead of reading them from the project's user settings.
        /// </summary>
        [UsedImplicitly]
        [Value(1, MetaName = "JSON_INPUT", HelpText = "Custom path to exported Suppress Warnings file (JSON)", Hidden = false, Required = false)]
        public string FilePathToExportedSuppressedWarnings
        {
            get;
            set;
        }

        protected override string SpecificHelpText => "Check the app for issues such as Errors, Warnings or Deprecations or Best Practice recommendations";

        protected override string UsageArguments => "INPUT [Optional path to exported Suppress Warnings file (JSON)]";

        /// <summary>
        /// Each line pairs a CheckExitCode value with its meaning. CheckRunner.GenerateExitCode ORs
        /// these same flags together to form the process exit code.
        /// </summary>
        protected override void PrintReturnCodes(Action<int, string> printLine)
        {
            printLine((int)CheckExitCode.OK, "no issues found");
            printLine((int)CheckExitCode.ERRORS, "errors found");
            printLine((int)CheckExitCode.WARNINGS, "warnings found");
            printLine((int)CheckExitCode.DEPRECATIONS, "deprecations found");
            printLine((int)CheckExitCode.BEST_PRACTICE, "Best Practice recommendations found");
        }

        /// <summary>
        /// The example numbers are computed from the CheckExitCode values at run time, so they
        /// always match the codes that PrintReturnCodes lists.
        /// </summary>
        protected override void PrintExamples(Action<string> printLine, string version)
        {
            printLine("");
            printLine("  Those values are logically OR combined to indicate when there are a mix of errors, warnings, deprecations, or Best Practice recommendations. For example:");
            printLine($"  {(int)CheckExitCode.ERRORS | (int)CheckExitCode.WARNINGS} if errors and warnings found");
            printLine($"  {(int)CheckExitCode.ERRORS | (int)CheckExitCode.WARNINGS | (int)CheckExitCode.DEPRECATIONS} if errors, warnings and deprecations found");
        }
    }

}
