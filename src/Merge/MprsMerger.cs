using System.Linq;
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.MelroDex.Merge.Steps;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.MergeLib.UnitsAlgorithm;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Storage.Mpr;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.VersionControl;
using Zenranix.Modeler.VersionControl.Api;
using Newtonsoft.Json;

namespace Zenranix.MelroDex.Merge;

[Service]
public class MprsMerger : IMprsMerger
{
    internal static readonly LocalizableString ConflictsErrorMessage = "Conflicts found during merging. Please resolve them by opening the project in Studio Pro.";

    private IUnitsAlgorithm unitsAlgorithm;
    private IMergeMarkerService mergeMarkerService;
    private IMprRepository mprRepository;

    public MprsMerger(IUnitsAlgorithm unitsAlgorithm, IMergeMarkerService mergeMarkerService, IMprRepository mprRepository)
    {
        this.unitsAlgorithm = unitsAlgorithm;
        this.mergeMarkerService = mergeMarkerService;
        this.mprRepository = mprRepository;
    }

    public MergeCode Execute(MergeSpecificFilePaths mprFilePaths, (IProgressInfo progressInfo, bool verbose) progress)
    {
        // The algorithm takes its paths as base, theirs, mine, which is not the BASE MINE THEIRS
        // order used on the command line.
        var (conflictsResolved, mergeItems, _) = unitsAlgorithm.MergeMprs(mprFilePaths.BaseFilePath,
            mprFilePaths.TheirsFilePath, mprFilePaths.MineFilePath);

        // Verbose reporting runs before the conflict check, so items are listed whether or not the
        // merge succeeded.
        if (progress.verbose)
        {
            ReportConflicts(mergeItems, mprFilePaths, progress.progressInfo);
        }

        if (conflictsResolved)
        {
            return MergeCode.Success;
        }

        progress.progressInfo.ReportMessage(ConflictsErrorMessage);
        var folderPath = Path.GetDirectoryName(mprFilePaths.MineFilePath);
        // A bare file name such as "app.mpr" has an empty directory part, so in that case the
        // marker is created in the current directory.
        mergeMarkerService.Create(string.IsNullOrWhiteSpace(folderPath) ? Environment.CurrentDirectory : folderPath);

        return MergeCode.Conflict;
    }

    /// <summary>
    /// Loads all three projects again and writes one JSON array to the progress sink, with one
    /// entry per merge item.
    /// </summary>
    private void ReportConflicts(IEnumerable<MergeItem> items, MergeSpecificFilePaths mprFilePaths, IProgressInfo progressInfo)
    {
        var baseMpr = mprRepository.LoadMpr(mprFilePaths.BaseFilePath, null, true);
        var theirsMpr = mprRepository.LoadMpr(mprFilePaths.TheirsFilePath, null, true);
        var mineMpr = mprRepository.LoadMpr(mprFilePaths.MineFilePath, null, true);

        var json = JsonConvert.SerializeObject(items.Select(item =>
        {
            var (namingProperty, containerName, moduleName) = GetUnitNames(item.UnitID, baseMpr, theirsMpr, mineMpr);
            var conflictDetails = GetConflictDetails(item.UnitID, mineMpr);
            return new MergeItemInfo(item, namingProperty, containerName, conflictDetails, moduleName);
        }));

        progressInfo.ReportMessage(Localizations.NotI18n(json));
    }

    /// <summary>
    /// Judged only from mine. A unit that is absent there counts as NoConflict. One with zero
    /// content conflicts counts as AutoResolved, and any other as ManualResolutionRequired.
    /// </summary>
    private static ConflictResolutionDetails GetConflictDetails(Guid itemUnitID, MprInfo mineMpr)
    {
        if (!mineMpr.Units.TryGetValue(itemUnitID, out var unit))
        {
            return ConflictResolutionDetails.NoConflict;
        }

        if (unit.ContentsConflicts.Count == 0)
        {
            return  ConflictResolutionDetails.AutoResolved;
        }

        return ConflictResolutionDetails.ManualResolutionRequired;
    }

    /// <summary>
    /// Tries mine, then theirs, then base, and takes names from the first project that holds the
    /// unit. When none holds it, placeholder names built from the ID are used, so every item gets a
    /// name.
    /// </summary>
    private static (string? NameProperty, string ContainerName, string ModuleName) GetUnitNames(Guid unitId, MprInfo baseMpr, MprInfo theirsMpr, MprInfo mineMpr)
    {
        return GetUnitNames(unitId, mineMpr)
               ?? GetUnitNames(unitId, theirsMpr)
               ?? GetUnitNames(unitId, baseMpr)
               ?? (NameProperty: $"Unit {unitId}", ContainerName: "Unknown containment", ModuleName: "Unknown module");

    }

    private static (string? NameProperty, string ContainerName, string ModuleName)? GetUnitNames(Guid unitId, MprInfo mpr)
    {
        if (!mpr.Units.TryGetValue(unitId, out var unit))
        {
            return null;
        }

        var moduleUnit = GetModuleUnit(mpr, unit);
        var nameProperty = GetNameProperty(unit);
        // When the walk ends on the unit itself, the unit is its own module and the module name is
        // "n/a".
        var moduleName = unit.UnitID == moduleUnit.UnitID ? "n/a" : GetNameProperty(moduleUnit);

        return (NameProperty: nameProperty, ContainerName: unit.ContainmentName, ModuleName: moduleName);
    }

    private static string? GetNameProperty(MprUnit unit)
    {
        // Returns null when Contents or Properties is null or no property is called "Name".
        return unit.Contents?.Properties?.Find(p => p.Name == "Name")?.Value.ToString();
    }

    /// <summary>
    /// Walks up containers until the next container contains itself (ContainerID equals UnitID),
    /// and returns the unit just below it. For example, a microflow in module M, whose container P
    /// contains itself, yields M, and M itself also yields M. A container ID that is missing from
    /// the project ends the walk at the current unit.
    /// </summary>
    private static MprUnit GetModuleUnit(MprInfo mpr, MprUnit unit)
    {
        if (!mpr.Units.TryGetValue(unit.ContainerID, out var containerUnit))
        {
            return unit;
        }

        if (containerUnit.ContainerID != containerUnit.UnitID)
        {
            return GetModuleUnit(mpr, containerUnit);
        }

        return unit;
    }
}
