/*
 * Collects a project's native dependencies and prints them as indented JSON on standard output.
 * The project path and MPR version are checked first, and each failure returns its own code. The
 * project is then loaded, widget packages are refreshed and protected modules are imported.
 * Collection and consistency checking run inside the protected-modules unlocker. Consistency
 * errors are reported ahead of dependency conflicts, and a clean run returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenranix.CommandLine.Shared;
using Zenranix.Common.Util;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.JavaScriptActions.CallActions;
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.ProtectedModules;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.Utility.Versioning;
using Zenranix.Modeler.WebUI.DependencyManagement;
using Zenranix.Modeler.WebUI.Export.Native;
using Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets;
using Zenranix.Modeler.WebUI.WidgetPackages;
using Zenranix.MelroDex.Convert;
using Newtonsoft.Json;

namespace Zenranix.MelroDex.NativeDepsCollector
{
    [Service]
    public class NativeDepsCollector : INativeDepsCollector
    {
        private readonly IFileSystem fileSystem;
        private readonly IMprHandler mprHandler;
        private readonly IModelerVersionProvider versionProvider;
        private readonly IWidgetPackageManager packageManager;
        private readonly IProtectedModulesUnlocker protectedModulesUnlocker;
        private readonly IProtectedModulesImporter protectedModulesImporter;
        private readonly ITerminal terminal;

        public NativeDepsCollector(
            IFileSystem fileSystem,
            IMprHandler mprHandler,
            IModelerVersionProvider versionProvider,
            IWidgetPackageManager packageManager,
            IProtectedModulesUnlocker protectedModulesUnlocker,
            IProtectedModulesImporter protectedModulesImporter,
            ITerminal terminal)
        {
            this.fileSystem = fileSystem;
            this.mprHandler = mprHandler;
            this.versionProvider = versionProvider;
            this.packageManager = packageManager;
            this.protectedModulesUnlocker = protectedModulesUnlocker;
            this.protectedModulesImporter = protectedModulesImporter;
            this.terminal = terminal;
        }

        /// <summary>
        /// Returns early at the first failure in this order: invalid options, unsupported version,
        /// inconsistent model, dependency conflict. Only a path with none of these failures prints
        /// the JSON.
        /// </summary>
        public int CollectNativeDependencies(CollectNativeDepsOptions options)
        {
            var projectValidation = ValidateProject(options);
            if (projectValidation.Failed)
            {
                terminal.WriteLine(projectValidation.ErrorMessage, StdStream.Error);
                // Usage text is printed only for path errors, not for version or model failures.
                terminal.WriteLine(options.GetUsage(), StdStream.Error);
                return ToolsetReturnCodes.ERROR_PARSING_OPTIONS;
            }
            var versionValidation = ValidateVersion(options);
            if (versionValidation.Failed)
            {
                terminal.WriteLine(versionValidation.ErrorMessage, StdStream.Error);
                return ToolsetReturnCodes.ERROR_UNSUPPORTED_VERSION;
            }
            var project = mprHandler.LoadMpr(options.Project);
            packageManager.RefreshPackages(project);
            // Imported before collection so that the collector sees the protected modules'
            // contents.
            protectedModulesImporter.ImportProtectedModules(project.ProjectDir, (Project)project, SynchronizeMode.UpdateTargetWhenModified);
            // Both collection and error gathering run inside the callback passed to Do. The tuple
            // the callback returns is deconstructed into the collected result and the error array.
            var (collected, consistencyErrors) = protectedModulesUnlocker.Do(true, () =>
            {
                var result = NativeDependenciesCollector.Collect(project);
                var errors = CollectConsistencyErrors(result.MissingWidgets, result.MissingActions, result.OutOfDateWidgets, result.BrokenDependencySources).ToArray();
                return (result, errors);
            });
            // Any consistency error stops the run with ERROR_INCONSISTENT_MODEL before conflicts
            // are examined. Error blocks are separated by a blank line.
            if (consistencyErrors.Any())
            {
                terminal.WriteLine(EnumerableUtil.Separated(consistencyErrors, Environment.NewLine + Environment.NewLine), StdStream.Error);
                return CollectNativeDepsResultCodes.ERROR_INCONSISTENT_MODEL;
            }
            var conflicts = collected.Conflicting;
            if (conflicts.Any())
            {
                // Conflict descriptions are de-duplicated, so a conflict reported for several
                // widgets is printed once.
                terminal.WriteLine("Project contains dependency conflicts:" + Environment.NewLine + Environment.NewLine
                                                                          + EnumerableUtil.Separated(conflicts.Select(w => w.Item2.Description).Distinct(), "    " + Environment.NewLine), StdStream.Error);
                return CollectNativeDepsResultCodes.ERROR_DEPENDENCY_CONFLICT;
            }
            terminal.WriteLine(JsonConvert.SerializeObject(collected.Dependencies, Formatting.Indented), StdStream.Out);
            return 0;
        }

        /// <summary>
        /// Yields lazily and produces up to four messages, in this order: broken dependency
        /// sources, missing widgets, invalid action calls, out-of-date widgets. Each is produced
        /// only when its array is non-empty. Widget IDs and action IDs are de-duplicated, but
        /// broken-source descriptions are not.
        /// </summary>
        private static IEnumerable<string> CollectConsistencyErrors(
            CustomWidget[] missingWidgets, JavaScriptActionCallAction[] missingActions, CustomWidget[] outOfDateWidgets, DependencySource[] brokenDependencySources)
        {
            if (brokenDependencySources.Any())
                yield return "Project contains one or more dependency errors:" + Environment.NewLine + Environment.NewLine
                                                                               + EnumerableUtil.Separated(brokenDependencySources.Select(w => w.ErrorDescription), "    " + Environment.NewLine);
            if (missingWidgets.Any())
                yield return "Project contains one or more invalid or missing widget packages:" + Environment.NewLine + Environment.NewLine
                                                                                              + EnumerableUtil.Separated(missingWidgets.Select(w => w.Type.WidgetId).Distinct(), "    " + Environment.NewLine);
            if (missingActions.Any())
                yield return "Project contains one or more invalid JavaScript action calls:" + Environment.NewLine + Environment.NewLine
                                                                                            + EnumerableUtil.Separated(missingActions.Select(ac => ac.ActionId).Distinct(), "    " + Environment.NewLine);
            if (outOfDateWidgets.Any())
                yield return "Project contains one or more widgets with a changed widget definition:" + Environment.NewLine + Environment.NewLine
                                                                                                    + EnumerableUtil.Separated(outOfDateWidgets.Select(w => w.Type.WidgetId).Distinct(), "    " + Environment.NewLine);
        }

        /// <summary>
        /// The path must be non-empty and end with ".mpr", compared case-sensitively, so "App.MPR"
        /// fails. It must also exist in the injected file system.
        /// </summary>
        private Result ValidateProject(CollectNativeDepsOptions options)
        {
            if (string.IsNullOrEmpty(options.Project) || !options.Project.EndsWith(".mpr"))
                return Result.Failure(Localizations.NotI18n("Please specify a valid project-file"));
            return Result.Conditional(fileSystem.FileExists(options.Project), Localizations.NotI18n($"The specified project-file '{options.Project}' does not exist"));
        }

        /// <summary>
        /// Development builds accept any project version. Other builds require an exact match with
        /// the version including build number. Exceptions from reading the version become a failed
        /// Result, so the caller returns ERROR_UNSUPPORTED_VERSION instead of throwing.
        /// </summary>
        private Result ValidateVersion(CollectNativeDepsOptions options)
        {
            try
            {
                var projectVersion = mprHandler.CheckMprVersion(options.Project);
                if (!versionProvider.IsDevelopmentVersion() && projectVersion != versionProvider.GetVersionWithBuildNumber())
                    return Result.Failure(Localizations.NotI18n($"Project is in different Zenranix version - {projectVersion}"));
                return Result.Success();
            }
            catch (Exception e)
            {
                return Result.Failure(e);
            }
        }
    }
}
