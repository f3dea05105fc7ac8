/*
 * Runs a translation import. It picks the importer registered for the requested file type and
 * collects the project's translatable texts for the given source language. It then lets the
 * importer fill a map from text id to translation updates and hands that map to the project
 * translation updater. Any non-zero importer result ends the import before the updater is called.
 */
using System.Collections.Immutable;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Texts;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation.Import;

[Service]
internal class TranslationImportOperation(
    IOutput output, 
    IProjectTranslationUpdater projectTranslationUpdater,
    IEnumerable<ITranslationFileTypeImporter> fileTypeImporters) : ITranslationImportOperation
{
    /// <summary>
    /// The injected importers are captured once, so later lookups reuse the same collection.
    /// </summary>
    private readonly IReadOnlyCollection<ITranslationFileTypeImporter> Importers = fileTypeImporters.ToImmutableList();
    
    public int Import(IProject project,
        TranslationFileType fileType,
        string translationPath,
        string sourceLanguageCode,
        bool forceImport)
    {
        // If two importers report the same type, the first one in the injected order is used.
        var importer = Importers.FirstOrDefault(e => e.Type == fileType);
        if (importer == null)
        {
            output.Error($"No importer registered for file type: {fileType}.");
            return ExitCodes.MxExitCodes.ExecutionError;
        }

        output.Info($"Collecting translatable texts from project using source language code: {sourceLanguageCode}.");
        var projectTexts = ProjectTexts.FromProject(project, sourceLanguageCode, AppStoreModuleFilter.OnlyIncludeAuthorRestrictedModules);
        output.Info($"Found {projectTexts.Occurrences.Count()} translatable texts in the App.");
        output.Info($"Accepting translations for {string.Join(", ", projectTexts.TranslatableLanguageCodes)}.");
        
        var translationsByTextId = new Dictionary<Guid, List<IProjectTranslationUpdater.TranslationUpdate>>();
        // The importer only fills the map. The project is changed solely by the Update call below.
        var importResult = importer.Import(project, translationPath, sourceLanguageCode, translationsByTextId);
        if(importResult != 0)
            return importResult;
        
        // The updater's return value becomes the exit code, and forceImport is passed through to
        // it unchanged.
        return projectTranslationUpdater.Update(project, projectTexts, translationsByTextId, forceImport);
    }
}
