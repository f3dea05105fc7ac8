/*
 * Implements the update-widgets command. It checks the project path and version, loads the project
 * and refreshes the widget packages. It then updates every custom widget in project modules,
 * marketplace ones included, that is not up to date with its package's widget type, and saves the
 * project in the default format. Path problems print usage and return ERROR_PARSING_OPTIONS.
 * Version problems, including exceptions raised while reading the version, return
 * ERROR_UNSUPPORTED_VERSION.
 */
using CommandLine;

namespace Zenranix.MelroDex.UpdateWidgets;

using System;
using System.Linq;
using Zenranix.Common;
using Zenranix.Common.Util;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Versioning;
using Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets;
using Zenranix.Modeler.WebUI.WidgetPackages;
using Zenranix.MelroDex.Convert;
using Zenranix.CommandLine.Shared;

[Service]
internal class WidgetUpdaterTool : IWidgetUpdaterTool
{
    private readonly IFileSystem fileSystem;
    private readonly IMprHandler mprHandler;
    private readonly IModelerVersionProvider versionProvider;
    private readonly Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets.IWidgetUpdater widgetUpdater;
    private readonly IWidgetPackageManager packageManager;
    private readonly ITerminal terminal;

    public WidgetUpdaterTool(IFileSystem fileSystem, IMprHandler mprHandler, IModelerVersionProvider versionProvider, Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets.IWidgetUpdater widgetUpdater, IWidgetPackageManager packageManager, ITerminal terminal)
    {
        this.fileSystem = fileSystem;
        this.mprHandler = mprHandler;
        this.versionProvider = versionProvider;
        this.widgetUpdater = widgetUpdater;
        this.packageManager = packageManager;
        this.terminal = terminal;
    }

    public int Update(UpdateWidgetsOptions options)
    {
        var validationResult = this.ValidateProject(options);
        if (validationResult.Failed)
        {
            this.terminal.WriteLine(validationResult.ErrorMessage, StdStream.Error);
            this.terminal.WriteLine(options.GetUsage(), StdStream.Error);
            return ToolsetReturnCodes.ERROR_PARSING_OPTIONS;
        }

        var validateProjectVersionResult = this.ValidateVersion(options);
        if (validateProjectVersionResult.Failed)
        {
            this.terminal.WriteLine(validateProjectVersionResult.ErrorMessage, StdStream.Error);
            return ToolsetReturnCodes.ERROR_UNSUPPORTED_VERSION;
        }

        var project = this.mprHandler.LoadMpr(options.Project);
        // Packages are refreshed for this project before any widget type is looked up below.
        this.packageManager.RefreshPackages(project);

        project.GetModules(ModuleTypeFilter.Project, AppStoreModuleFilter.IncludeMarketplaceModules)
            .SelectMany(m => m.GetDocuments(true, false))
            .SelectMany(m => m.GetAllStorageObjects<CustomWidget>())
            .Where(w => !w.IsWidgetUpToDate(packageManager.FindWidgetType(w.Type.WidgetId)))
            .ToArray()
            .ForEach(w => widgetUpdater.UpdateWidget(w, packageManager.FindWidgetType(w.Type.WidgetId)));

        this.mprHandler.SaveMpr(project, options.Project, DatabaseFormat.Default);
        return 0;
    }

    private Result ValidateProject(UpdateWidgetsOptions options)
    {
        // The extension check is case-sensitive, so a name such as 'App.MPR' is rejected before
        // the file system is consulted.
        if (string.IsNullOrEmpty(options.Project) || !options.Project.EndsWith(".mpr"))
        {
            return Result.Failure(Localizations.NotI18n("Please specify a valid project-file"));
        }

        return Result.Conditional(this.fileSystem.FileExists(options.Project),
            Localizations.NotI18n($"The specified project-file '{options.Project}' does not exist"));
    }

    private Result ValidateVersion(UpdateWidgetsOptions options)
    {
        try
        {
            var projectVersion = this.mprHandler.CheckMprVersion(options.Project);
            // The version must match exactly unless this is a development build or
            // --loose-version-check is given; either one skips the comparison.
            if (!this.versionProvider.IsDevelopmentVersion() && !options.LooseVersionCheck && projectVersion != this.versionProvider.GetVersionWithBuildNumber())
            {
                return Result.Failure(Localizations.NotI18n($"Project is in different Zenranix version - {projectVersion}"));
            }
        }
        catch (Exception exception)
        {
            // Exceptions from reading the version become a failed Result, so Update reports them
            // as an unsupported version instead of throwing.
            return Result.Failure(exception);
        }

        return Result.Success();
    }
}

[Verb("update-widgets", HelpText = "Update widgets in Zenranix project to match widget definitions in mpks")]
internal class UpdateWidgetsOptions : MxOptions
{
    [UsedImplicitly]
    [Value(0, Required = true, HelpText = "Zenranix project", MetaName = "project-file")]
    public string Project { get; set; }

    /// <summary>
    /// Read only by ValidateVersion, where setting it skips the version comparison.
    /// </summary>
    [UsedImplicitly]
    [Option('l', "loose-version-check", HelpText = "Automatically convert projects from earlier Zenranix versions")]
    public bool LooseVersionCheck { get; set; }

    protected override string UsageArguments => $"project-file";
}
