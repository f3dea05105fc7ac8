/*
 * Routes the command line to one tool. ProcessArguments has the CommandLine parser match the
 * arguments against 29 verb option types. A chain of WithParsed calls then hands the parsed
 * options to the runner injected for that type and keeps its int result as the exit code. All
 * runners and the help provider arrive through the constructor and sit in readonly fields, and the
 * class holds no other state between calls. When parsing fails or help is asked for,
 * ProcessGenericError prints help or usage text through the auto-help provider, and the exit code
 * stays at its default of 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using Zenranix.MelroDex.Check;
using Zenranix.MelroDex.Convert;
using Zenranix.MelroDex.Create;
using Zenranix.MelroDex.UpdateWidgets;
using Zenranix.MelroDex.NativeDepsCollector;
using Zenranix.MelroDex.Package.Module;
using Zenranix.MelroDex.ShowVersion;
using Zenranix.MelroDex.Module.Version;
using Zenranix.MelroDex.Package.Project;
using Zenranix.Modeler.Utility;
using Zenranix.MelroDex.Diff;
using Zenranix.MelroDex.ModuleImport;
using Zenranix.MelroDex.Package.Solution;
using Zenranix.MelroDex.ShowAppVersion;
using Zenranix.MelroDex.Merge;
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.MelroDex.ExportJson;
using Zenranix.MelroDex.AnalyzeMpr;
using Zenranix.MelroDex.ApplyMprFormat;
using Zenranix.MelroDex.DumpStackTrace;
using Zenranix.MelroDex.JavaVersion;
using Zenranix.MelroDex.Merge.Git;
using Zenranix.MelroDex.SyncJavaDependencies;
using Zenranix.MelroDex.Translation;
using Zenranix.MelroDex.ExportSecurityOverview;
using Zenranix.MelroDex.PrivateValues.Show;
using Zenranix.MelroDex.PrivateValues.Delete;

namespace Zenranix.MelroDex
{
    [Service]
    internal class MelroDex : IMelroDex
    {
        /// <summary>
        /// Serves the convert verb through its Convert method rather than a Run method.
        /// </summary>
        private readonly IProjectConverter projectConverter;
        private readonly IProjectCreator projectCreator;
        private readonly IWidgetUpdaterTool widgetUpdaterTool;
        private readonly INativeDepsCollector nativeDepsCollector;
        /// <summary>
        /// Not a verb handler: used only by ProcessGenericError to turn a failed parse result into
        /// options help, toolset help or error-and-usage text.
        /// </summary>
        private readonly IAutoHelpProvider autoHelpProvider;
        private readonly IShowVersionRunner showVersionRunner;
        private readonly IShowAppVersionRunner showAppVersionRunner;
        private readonly ISetAppVersionRunner setAppVersionRunner;
        private readonly IDiffRunner diffRunner;
        private readonly ICheckRunner checkRunner;
        /// <summary>
        /// Separate from gitMergeRunner below; each serves its own options type.
        /// </summary>
        private readonly IMergeRunner mergeRunner;
        private readonly IShowModuleVersionRunner showModuleVersionRunner;
        private readonly ISetModuleVersionRunner setModuleVersionRunner;
        private readonly ICreateProjectPackageRunner createProjectPackageRunner;
        private readonly ICreateSolutionPackageRunner createSolutionPackageRunner;
        private readonly ICreateModulePackageRunner createModulePackageRunner;
        private readonly IModuleImportRunner moduleImportRunner;
        private readonly IExportJsonRunner exportJsonRunner;
        private readonly IAnalyzeMprRunner analyzeMprRunner;
        private readonly IRenameDesignPropertiesRunner renameDesignPropertiesRunner;
        /// <summary>
        /// Shared by two verbs, ApplyMprFormatV1Options and ApplyMprFormatV2Options.
        /// </summary>
        private readonly IApplyMprFormatRunner applyMprFormatRunner;
        private readonly IShowJavaVersionRunner showJavaVersionRunner;
        private readonly ISyncJavaDependenciesRunner syncJavaDependenciesRunner;
        private readonly IDumpStackTraceRunner dumpStackTraceRunner;
        private readonly ITranslationRunner translationRunner;
        private readonly IGitMergeRunner gitMergeRunner;
        private readonly IExportSecurityOverviewRunner exportSecurityOverviewRunner;
        /// <summary>
        /// Its Run takes no arguments, so the options parsed for its verb are not passed on.
        /// </summary>
        private readonly IShowPrivateValuesRunner showPrivateValuesRunner;
        private readonly IDeletePrivateValuesRunner deletePrivateValuesRunner;

        /// <summary>
        /// Stores each injected dependency unchanged. The parameter order differs from the field
        /// order: checkRunner, diffRunner, mergeRunner and setAppVersionRunner appear in a
        /// different sequence here. That is harmless inside the body because each assignment is by
        /// name. Anything passing arguments positionally must still follow this parameter list, not
        /// the field list.
        /// </summary>
        public MelroDex(
            IProjectConverter projectConverter,
            IProjectCreator projectCreator,
            IWidgetUpdaterTool widgetUpdaterTool,
            INativeDepsCollector nativeDepsCollector,
            IAutoHelpProvider autoHelpProvider,
            IShowVersionRunner showVersionRunner,
            IShowAppVersionRunner showAppVersionRunner,
            ICheckRunner checkRunner,
            IDiffRunner diffRunner,
            IMergeRunner mergeRunner,
            ISetAppVersionRunner setAppVersionRunner,
            IShowModuleVersionRunner showModuleVersionRunner,
            ISetModuleVersionRunner setModuleVersionRunner,
            ICreateProjectPackageRunner createProjectPackageRunner,
            ICreateSolutionPackageRunner createSolutionPackageRunner,
            ICreateModulePackageRunner createModulePackageRunner,
            IModuleImportRunner moduleImportRunner,
            IExportJsonRunner exportJsonRunner,
            IAnalyzeMprRunner analyzeMprRunner,
            IRenameDesignPropertiesRunner renameDesignPropertiesRunner,
            IApplyMprFormatRunner applyMprFormatRunner,
            IShowJavaVersionRunner showJavaVersionRunner,
            ISyncJavaDependenciesRunner syncJavaDependenciesRunner,
            IDumpStackTraceRunner dumpStackTraceRunner,
            ITranslationRunner translationRunner,
            IGitMergeRunner gitMergeRunner,
            IExportSecurityOverviewRunner exportSecurityOverviewRunner,
            IShowPrivateValuesRunner showPrivateValuesRunner,
            IDeletePrivateValuesRunner deletePrivateValuesRunner)
        {
            this.projectConverter = projectConverter;
            this.projectCreator = projectCreator;
            this.widgetUpdaterTool = widgetUpdaterTool;
            this.nativeDepsCollector = nativeDepsCollector;
            this.autoHelpProvider = autoHelpProvider;
            this.showVersionRunner = showVersionRunner;
            this.showAppVersionRunner = showAppVersionRunner;
            this.setAppVersionRunner = setAppVersionRunner;
            this.checkRunner = checkRunner;
            this.mergeRunner = mergeRunner;
            this.diffRunner = diffRunner;
            this.showModuleVersionRunner = showModuleVersionRunner;
            this.setModuleVersionRunner = setModuleVersionRunner;
            this.createProjectPackageRunner = createProjectPackageRunner;
            this.createSolutionPackageRunner = createSolutionPackageRunner;
            this.createModulePackageRunner = createModulePackageRunner;
            this.moduleImportRunner = moduleImportRunner;
            this.exportJsonRunner = exportJsonRunner;
            this.analyzeMprRunner = analyzeMprRunner;
            this.renameDesignPropertiesRunner = renameDesignPropertiesRunner;
            this.applyMprFormatRunner = applyMprFormatRunner;
            this.showJavaVersionRunner = showJavaVersionRunner;
            this.syncJavaDependenciesRunner = syncJavaDependenciesRunner;
            this.dumpStackTraceRunner = dumpStackTraceRunner;
            this.translationRunner = translationRunner;
            this.gitMergeRunner = gitMergeRunner;
            this.exportSecurityOverviewRunner = exportSecurityOverviewRunner;
            this.showPrivateValuesRunner = showPrivateValuesRunner;
            this.deletePrivateValuesRunner = deletePrivateValuesRunner;
        }

        /// <summary>
        /// Parses commandLineArgs into one verb and returns the exit code produced by that verb's
        /// handler. It returns 1 when parsing fails, including when help was requested, because no
        /// handler then overwrites the default.
        /// </summary>
        public int ProcessArguments(string[] commandLineArgs)
        {
            // Default exit code. The handler lambdas below write to this captured local. They run
            // synchronously inside the WithParsed calls, so the value is final by the time it is
            // returned.
            var executeResult = 1;

            // Parser is disposable
            using (var parser = new Parser(s => { s.AutoVersion = false; })) // disable '--version'
            {
                // The verbs the parser may match, one options type per verb. Adding a verb needs
                // an entry here, a WithParsed handler in the chain below and a runner field. If
                // the type is listed but has no handler, the verb parses but nothing runs and the
                // exit code stays 1. If a handler exists but the type is not listed here, the
                // parser cannot produce that type.
                var toParse =
                    new[]
                            {
                                typeof(CheckOptions),
                                typeof(ConvertOptions),
                                typeof(CreateProjectOptions),
                                typeof(UpdateWidgetsOptions),
                                typeof(CollectNativeDepsOptions),
                                typeof(ShowVersionOptions),
                                typeof(ShowAppVersionOptions),
                                typeof(SetAppVersionOptions),
                                typeof(MergeOptions),
                                typeof(DiffOptions),
                                typeof(ShowModuleVersionOptions),
                                typeof(SetModuleVersionOptions),
                                typeof(CreateProjectPackageOptions),
                                typeof(CreateSolutionPackageOptions),
                                typeof(CreateModulePackageOptions),
                                typeof(ModuleImportOptions),
                                typeof(ExportJsonOptions),
                                typeof(AnalyzeMprOptions),
                                typeof(RenameDesignPropertiesOptions),
                                typeof(ApplyMprFormatV1Options),
                                typeof(ApplyMprFormatV2Options),
                                typeof(ShowJavaVersionOptions),
                                typeof(SyncJavaDependenciesOptions),
                                typeof(DumpStackTraceOptions),
                                typeof(TranslationOptions),
                                typeof(GitMergeOptions),
                                typeof(ExportSecurityOverviewOptions),
                                typeof(ShowPrivateValuesOptions),
                                typeof(DeletePrivateValuesOptions)
                            };
                // Yields a ParserResult<object>: either Parsed, holding an instance of the matched
                // options type, or NotParsed, holding the list of errors. No runner is called yet.
                var parserResult = parser.ParseArguments(commandLineArgs, toParse);

                // The chain reads inside-out: the innermost WithParsed, for CheckOptions, is
                // evaluated first and WithNotParsed last. Each call returns the same result it
                // receives, so every handler is offered the result in turn and only a handler
                // whose type test matches the parsed value runs. WithNotParsed fires only when
                // parsing failed. For example, arguments that parse to DiffOptions are skipped by
                // every WithParsed except the DiffOptions one, and executeResult becomes
                // diffRunner.Run's return value.
                ParserResultExtensions.WithNotParsed(
                    ParserResultExtensions.WithParsed(
                        ParserResultExtensions.WithParsed(
                            ParserResultExtensions.WithParsed(
                                ParserResultExtensions.WithParsed(
                                    ParserResultExtensions.WithParsed(
                                        ParserResultExtensions.WithParsed(
                                            ParserResultExtensions.WithParsed(
                                                ParserResultExtensions.WithParsed(
                                                    ParserResultExtensions.WithParsed(
                                                        ParserResultExtensions.WithParsed(
                                                            ParserResultExtensions.WithParsed(
                                                                ParserResultExtensions.WithParsed(
                                                                    ParserResultExtensions.WithParsed(
                                                                        ParserResultExtensions.WithParsed(
                                                                            ParserResultExtensions.WithParsed(
                                                                                ParserResultExtensions.WithParsed(
                                                                                    ParserResultExtensions.WithParsed(
                                                                                        ParserResultExtensions.WithParsed(
                                                                                            ParserResultExtensions.WithParsed(
                                                                                                ParserResultExtensions.WithParsed(
                                                                                                    ParserResultExtensions.WithParsed(
                                                                                                        ParserResultExtensions.WithParsed(
                                                                                                            ParserResultExtensions.WithParsed(
                                                                                                                ParserResultExtensions.WithParsed(
                                                                                                                    ParserResultExtensions.WithParsed(
                                                                                                                        ParserResultExtensions.WithParsed(
                                                                                                                            ParserResultExtensions.WithParsed(
                                                                                                                                ParserResultExtensions.WithParsed(
                                                                                                                                    ParserResultExtensions.WithParsed(parserResult,
                                                                                                                                                                      (CheckOptions options) =>
                                                                                                                                                                      {
                                                                                                                                                                          // First handler in evaluation order; the check
                                                                                                                                                                          // runner's return value becomes the exit code.
                                                                                                                                                                          executeResult =
                                                                                                                                                                              checkRunner.Run(
                                                                                                                                                                                  options);
                                                                                                                                                                      }),
                                                                                                                                                                      (ConvertOptions
                                                                                                                                                                           convertOpts) =>
                                                                                                                                                                      {
                                                                                                                                                                          // Convert options go to the project converter's
                                                                                                                                                                          // Convert method, and its int result is used as the
                                                                                                                                                                          // exit code like every other handler's.
                                                                                                                                                                          executeResult =
                                                                                                                                                                              projectConverter
                                                                                                                                                                                  .Convert(
                                                                                                                                                                                       convertOpts);
                                                                                                                                                                      }),
                                                                                                                                                           (CreateProjectOptions
                                                                                                                                                                buildOpts) =>
                                                                                                                                                           {
                                                                                                                                                               // Project creation runs through
                                                                                                                                                               // projectCreator.Create, and its return value
                                                                                                                                                               // becomes the exit code.
                                                                                                                                                               executeResult =
                                                                                                                                                                   projectCreator
                                                                                                                                                                       .Create(
                                                                                                                                                                            buildOpts);
                                                                                                                                                           }),
                                                                                                                                                (UpdateWidgetsOptions updateOpts) =>
                                                                                                                                                {
                                                                                                                                                    // The widget updater's Update result becomes the
                                                                                                                                                    // exit code.
                                                                                                                                                    executeResult =
                                                                                                                                                        widgetUpdaterTool
                                                                                                                                                            .Update(
                                                                                                                                                                 updateOpts);
                                                                                                                                                }),
                                                                                                                                     (CollectNativeDepsOptions collectOpts) =>
                                                                                                                                     {
                                                                                                                                         // Native dependencies are collected through the
                                                                                                                                         // collector's own method, and the returned int is
                                                                                                                                         // kept as the exit code.
                                                                                                                                         executeResult =
                                                                                                                                             nativeDepsCollector
                                                                                                                                                 .CollectNativeDependencies(
                                                                                                                                                      collectOpts);
                                                                                                                                     }),
                                                                                                                          (ShowVersionOptions options) =>
                                                                                                                          {
                                                                                                                              // Version display goes through this runner as its
                                                                                                                              // own verb, since the parser's built-in --version is
                                                                                                                              // switched off above.
                                                                                                                              executeResult =
                                                                                                                                  showVersionRunner
                                                                                                                                      .Run(
                                                                                                                                           options);
                                                                                                                          }),
                                                                                                               (ShowAppVersionOptions options) =>
                                                                                                               {
                                                                                                                   // The app version is shown through its own runner;
                                                                                                                   // setting it is a separate verb just below.
                                                                                                                   executeResult =
                                                                                                                       showAppVersionRunner
                                                                                                                           .Run(
                                                                                                                                options);
                                                                                                               }),
                                                                                                    (SetAppVersionOptions options) =>
                                                                                                    {
                                                                                                        // Setting the app version has its own options type
                                                                                                        // and runner, distinct from showing it.
                                                                                                        executeResult =
                                                                                                            setAppVersionRunner
                                                                                                                .Run(
                                                                                                                     options);
                                                                                                    }),
                                                                                         (MergeOptions options) =>
                                                                                         {
                                                                                             // Merge options go to mergeRunner; GitMergeOptions
                                                                                             // further down go to a different runner.
                                                                                             executeResult =
                                                                                                 mergeRunner
                                                                                                     .Run(
                                                                                                          options);
                                                                                         }),
                                                                              (DiffOptions options) =>
                                                                              {
                                                                                  // Diff results pass straight through as the exit
                                                                                  // code.
                                                                                  executeResult =
                                                                                      diffRunner
                                                                                          .Run(options);
                                                                              }),
                                                                       (ShowModuleVersionOptions options) =>
                                                                       {
                                                                           // Module version display, kept apart from the setter
                                                                           // verb that follows.
                                                                           executeResult =
                                                                               showModuleVersionRunner
                                                                                   .Run(
                                                                                        options);
                                                                       }),
                                                                (SetModuleVersionOptions options) =>
                                                                {
                                                                    // Module version setting goes to its own runner,
                                                                    // separate from the display verb above.
                                                                    executeResult =
                                                                        setModuleVersionRunner
                                                                            .Run(
                                                                                 options);
                                                                }),
                                                         (CreateProjectPackageOptions options) =>
                                                         {
                                                             // Project, solution and module packages each have
                                                             // their own options type and runner; this handler
                                                             // creates the project package.
                                                             executeResult =
                                                                 createProjectPackageRunner
                                                                     .Run(
                                                                          options);
                                                         }),
                                                  (CreateSolutionPackageOptions options) =>
                                                  {
                                                      // Solution package creation, with its own runner.
                                                      executeResult =
                                                          createSolutionPackageRunner
                                                              .Run(
                                                                   options);
                                                  }),
                                           (CreateModulePackageOptions options) =>
                                           {
                                               // Module package creation, with its own runner.
                                               executeResult =
                                                   createModulePackageRunner
                                                       .Run(
                                                            options);
                                           }),
                                    (ModuleImportOptions options) =>
                                    {
                                        // Module import; the runner's int becomes the exit code.
                                        executeResult =
                                            moduleImportRunner
                                                .Run(
                                                     options);
                                    }),
                             (ExportJsonOptions options) =>
                             {
                                 // JSON export through its runner.
                                 executeResult =
                                     exportJsonRunner.Run(
                                                          options);
                             }),
                      (AnalyzeMprOptions options) =>
                      {
                          // MPR analysis through its runner.
                          executeResult =
                              analyzeMprRunner.Run(
                                                   options);
                      }),
               (RenameDesignPropertiesOptions options) =>
               {
                   // Design property renaming through its runner.
                   executeResult =
                       renameDesignPropertiesRunner
                           .Run(options);
               }),
                                              (ApplyMprFormatV1Options options) =>
                                              {
                                                  // Both format verbs, V1 here and V2 next, go to the
                                                  // same applyMprFormatRunner. The compiler picks the
                                                  // Run overload, or a shared parameter type, from
                                                  // each lambda's declared options type.
                                                  executeResult = applyMprFormatRunner.Run(options);
                                              }), (ApplyMprFormatV2Options options) =>
                                                  {
                                                      // V2 counterpart of the handler above, using the
                                                      // same runner instance.
                                                      executeResult = applyMprFormatRunner.Run(options);
                                                  }),
                                       (ShowJavaVersionOptions options) =>
                                       {
                                           // Java version display through its runner.
                                           executeResult =
                                               showJavaVersionRunner.Run(options);
                                       }),
                                (SyncJavaDependenciesOptions options) =>
                                {
                                    // Java dependency sync through its runner.
                                    executeResult =
                                        syncJavaDependenciesRunner.Run(options);
                                }),
                         (DumpStackTraceOptions options) =>
                         {
                             // Stack trace dump through its runner.
                             executeResult =
                                 dumpStackTraceRunner.Run(options);
                         }),
                  (TranslationOptions options) =>
                  {
                      // Translation verb; the runner's result becomes the exit code.
                      executeResult = translationRunner.Run(options);
                  }),
                                            (GitMergeOptions options) =>
                                            {
                                                // Git merge, handled separately from the plain merge
                                                // handler above.
                                                executeResult = gitMergeRunner.Run(options);
                                            }),
                                     (ExportSecurityOverviewOptions options) =>
                                     {
                                         // Security overview export through its runner.
                                         executeResult = exportSecurityOverviewRunner.Run(options);
                                     }),
                              (ShowPrivateValuesOptions _) =>
                              {
                                  // The parsed options are discarded, since the lambda names them
                                  // _, and Run takes no arguments. Nothing from the command line
                                  // beyond the choice of this verb reaches the runner.
                                  executeResult = showPrivateValuesRunner.Run();
                              }),
                       (DeletePrivateValuesOptions options) =>
                       {
                           // Last WithParsed in evaluation order. Unlike the show handler above,
                           // the delete handler passes its options on.
                           executeResult = deletePrivateValuesRunner.Run(options);
                       }),
                errors => ProcessGenericError(parserResult, errors));
                // Returned from inside the using block, so the parser is still disposed on the way
                // out. The value is 1 unless a handler assigned it.
                return executeResult;
            }
        }

        /// <summary>
        /// Chooses one of three outputs from the parse errors. The help checks come first so that
        /// explicit help requests get help text rather than an error report. Any other error set,
        /// such as an unknown verb or a missing required option, gets error-and-usage text plus a
        /// hint.
        /// </summary>
        private void ProcessGenericError(ParserResult<object> parserResult, IEnumerable<Error> errors)
        {
            // Copied to a list once because errors is an IEnumerable that may be lazy, and it is
            // scanned up to twice below.
            var localErrors = errors.ToList();
            // Help requested through the help option; if both help tags are present, this branch
            // wins.
            if (localErrors.Any(err => err.Tag == ErrorType.HelpRequestedError))
            {
                Console.WriteLine(autoHelpProvider.GetOptionsHelp(parserResult));
            }
            else if (localErrors.Any(err => err.Tag == ErrorType.HelpVerbRequestedError))
            {
                // Help asked for through the help verb gets toolset-level help rather than options
                // help.
                Console.WriteLine(autoHelpProvider.GetToolsetHelp(parserResult));
            }
            else
            {
                // Fallback for every other error; the exit code stays 1 because no handler ran.
                Console.WriteLine(autoHelpProvider.GetErrorAndUsage(parserResult));
                Console.WriteLine("Try '--help' for more information.");
            }
        }
    }
}
