/*
 * Implements the rename-design-properties command. It loads a project and applies the stored
 * design property renames to every appearance that has design properties without repeated keys. It
 * then saves the project in the default format and prints how many properties were renamed across
 * how many documents. The options class supplies the single required project file argument.
 */
using CommandLine;

namespace Zenranix.MelroDex.UpdateWidgets;

using System;
using System.Collections.Generic;
using System.Linq;
using Zenranix.Common;
using Zenranix.Common.Util;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.WebUI.Atlas.DesignProperties;
using Zenranix.Modeler.WebUI.Forms.Widgets;
using Zenranix.Modeler.WebUI.WidgetPackages;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Storage;

[Service]
internal class DesignPropertiesRenamerRunner : IRenameDesignPropertiesRunner
{
    private readonly Zenranix.MelroDex.Convert.IMprHandler mprHandler;
    private readonly Zenranix.Modeler.WebUI.Forms.Widgets.IDesignPropertiesRenamer designPropertiesRenamer;
    private readonly Zenranix.Modeler.WebUI.Atlas.DesignProperties.IThemeSettingsManagerInternal themeSettingsManager;
    private readonly Zenranix.CommandLine.Shared.ITerminal terminal;

    public DesignPropertiesRenamerRunner(Zenranix.MelroDex.Convert.IMprHandler mprHandler,
        Zenranix.Modeler.WebUI.Forms.Widgets.IDesignPropertiesRenamer designPropertiesRenamer,
        Zenranix.Modeler.WebUI.Atlas.DesignProperties.IThemeSettingsManagerInternal themeSettingsManager, Zenranix.CommandLine.Shared.ITerminal terminal) 
    {
        this.mprHandler = mprHandler;
        this.designPropertiesRenamer = designPropertiesRenamer;
        this.themeSettingsManager = themeSettingsManager;
        this.terminal = terminal;
    }

    public int Run(RenameDesignPropertiesOptions options)
    {
        var project = this.mprHandler.LoadMpr(options.Project);
        themeSettingsManager.Reload(project);

        // This is a set, so several changed appearances in one document count that document once.
        // For example, two appearances with 3 and 2 renames in the same document report 5 renames
        // across 1 document.
        var documentsWithChanges = new HashSet<IDocument>();

        int totalNumberOfDesignPropertiesRenamed = 0;
        foreach (var appearance in project.GetAllStorageObjects<Appearance>())
        {
            if (appearance.DesignProperties.Any())
            {
                // Appearances for which Duplicates by Key yields anything are left unchanged and
                // are not counted.
                if (!appearance.DesignProperties.Duplicates(dp => dp.Key).ToList().Any())
                {
                    var renamers = designPropertiesRenamer.GetStoredDesignPropertyRenamers(appearance).ToList();
                    if(renamers.Any())
                    {
                        designPropertiesRenamer.UpdateAllRenamedDesignProperties(renamers);
                        // The total counts renamer entries passed to
                        // UpdateAllRenamedDesignProperties, not appearances.
                        totalNumberOfDesignPropertiesRenamed = totalNumberOfDesignPropertiesRenamed + renamers.Count;
                        documentsWithChanges.Add(appearance.GetDocument());
                    }
                }
            }
        }
        // The save happens whether or not anything was renamed, and Run returns 0 whenever it
        // completes.
        this.mprHandler.SaveMpr(project, options.Project, DatabaseFormat.Default);
        terminal.WriteLine($"Renamed {totalNumberOfDesignPropertiesRenamed} Design Properties across {documentsWithChanges.Count} documents.");
        return 0;
    }
}

[Verb("rename-design-properties", false, HelpText = "Update renamed Design Properties")]
internal class RenameDesignPropertiesOptions : MxOptions
{
    [UsedImplicitly]
    [Value(0, Required = true, HelpText = "Zenranix project", MetaName = "project-file")]
    public string Project { get; set; }

    protected override string UsageArguments => $"project-file";
}
