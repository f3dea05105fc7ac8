/*
 * Brings every outdated custom widget in a project file up to date and saves the file, returning a
 * command-line exit code. Update first checks the path and then the project's version, writing
 * errors to standard error, and stops at the first failure. Only after both checks pass does it
 * load the project, refresh its widget packages and update widgets found in user-created modules.
 */
using System;
using System.Linq;
using Zenranix.Common.Util;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets;
using Zenranix.Modeler.WebUI.Projects;
using Zenranix.MelroDex.Convert;

namespace Zenranix.MelroDex.UpdateWidgets
{
    [Service(typeof(IWidgetUpdater), ServiceScope.Singleton)]
    class WidgetUpdater : IWidgetUpdater
    {
        readonly IFileSystem fileSystem;
        readonly IMprHandler mprHandler;
        readonly IModelerVersionProvider versionProvider;

        public WidgetUpdater(IFileSystem fileSystem, IMprHandler mprHandler, IModelerVersionProvider versionProvider)
        {
            this.fileSystem = fileSystem;
            this.mprHandler = mprHandler;
            this.versionProvider = versionProvider;
        }

        public int Update(UpdateWidgetsOptions options)
        {
            var result = ValidateProject(options);
            if (result.Failed)
            {
                Console.Error.WriteLine(result.ErrorMessage);
                Console.Error.WriteLine(options.GetUsage());
                return ToolsetReturnCodes.ERROR_PARSING_OPTIONS;
            }

            var validateProjectVersionResult = ValidateVersion(options);
            if (validateProjectVersionResult.Failed)
            {
                Console.Error.WriteLine(validateProjectVersionResult.ErrorMessage);
                return ToolsetReturnCodes.ERROR_UNSUPPORTED_VERSION;
            }

            var project = mprHandler.LoadMpr(options.Project);
            ProjectUtil.RefreshWidgetPackages(project);
            // ToArray collects all outdated widgets before any update runs, so the lazy query is
            // not re-evaluated while widgets are being changed.
            EnumerableUtil.ForEach(
                project
                    .GetModules(ModuleCategory.UserCreated)
                    .SelectMany(m => m.GetDocuments(true, false))
                    .SelectMany(m => m.GetAllStorageObjects<CustomWidget>())
                    .Where(w => !w.IsWidgetUpToDate(w.FindDeclaredWidgetType()))
                    .ToArray(),
                w => WidgetInstantiator.UpdateWidget(w, w.FindDeclaredWidgetType()));
            mprHandler.SaveMpr(project, options.Project);
            // Zero means success, and the failure paths return the toolset's parsing or version
            // codes instead.
            return 0;
        }

        Result ValidateProject(UpdateWidgetsOptions options)
        {
            // Rejects null, empty or any path not ending in ".mpr" before the file system is
            // touched, and the suffix check is case-sensitive. For example, "app.MPR" fails here,
            // while a missing "app.mpr" passes this test but fails the existence check.
            if (string.IsNullOrEmpty(options.Project)
                || !options.Project.EndsWith(".mpr"))
                return Result.Failure("Please specify a valid project-file");

            return Result.Conditional(fileSystem.FileExists(options.Project), "The specified project-file '" + options.Project + "' does not exist");
        }

        Result ValidateVersion(UpdateWidgetsOptions options)
        {
            try
            {
                string mprVersion = mprHandler.CheckMprVersion(options.Project);
                // The version text must match exactly unless this is a development build or loose
                // checking was requested.
                if (!versionProvider.IsDevelopmentVersion() && !options.LooseVersionCheck && mprVersion != versionProvider.GetVersionText())
                {
                    return Result.Failure("Project is in different Zenranix version - " + mprVersion);
                }
            }
            catch (Exception e)
            {
                // Any exception thrown while reading the project's version becomes a failure
                // result rather than propagating to the caller.
                return Result.Failure(e);
            }
            return Result.Success();
        }
    }

    interface IWidgetUpdater
    {
        int Update(UpdateWidgetsOptions options);
    }
}
