/*
 * Reads translations from every PO file in the translation folder whose name starts with the
 * project name, taking each file's language code from its name. A file for the source language is
 * skipped, and a code matching no predefined language is an error. Each remaining file is parsed
 * and its entries are appended to the shared map from text id to translation updates. Per-file
 * results are collected as distinct exit codes and merged, so one bad file does not stop the
 * others.
 */
using Karambolo.PO;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Utility;
using Zenranix.MelroDex.Translation.Export;

namespace Zenranix.MelroDex.Translation.Import;

[Service]
internal class POTranslationImporter(IOutput output, IFileSystem fileSystem) : ITranslationFileTypeImporter
{
    /// <summary>
    /// Comments are skipped because only each entry's key, context and translation are read.
    /// </summary>
    private readonly POParser poParser = new(new POParserSettings {
        SkipComments = true,
        StringDecodingOptions = new() {
            KeepKeyStringsPlatformIndependent = true,
            KeepTranslationStringsPlatformIndependent = true
        }});
    
    public TranslationFileType Type => TranslationFileType.Po;
    
    public int Import(IProject project,
        string translationPath,
        string sourceLanguageCode,
        Dictionary<Guid, List<IProjectTranslationUpdater.TranslationUpdate>> translationsByTextId)
    {
        var filterPattern = $"{project.Name}-*.po";
        output.Info($"Reading PO files from '{translationPath}' using pattern '{filterPattern}'.");
        var exitCodes = new HashSet<int>();
        
        var importFilePaths = fileSystem.GetFilesInDirectory(translationPath, filterPattern, SearchOption.TopDirectoryOnly);
        foreach (var importFilePath in importFilePaths)
        {
            var fileInfo = new FileInfo(importFilePath);

            var importFileName = fileInfo.Name;
            // For project "Shop" and file "Shop-nl_NL.po" (13 characters), the start is 5 and the
            // length is 13 - 4 - 4 = 5, giving "nl_NL". The subtracted 4s cover the project name
            // and ".po" plus the dash.
            var languageCode = importFileName.Substring(project.Name.Length + 1, importFileName.Length - project.Name.Length - 4 /* ".po" */);
            output.Info($"Found PO file: {importFileName} - language code: {languageCode}.");

            // Codes are compared after turning hyphens into underscores, so "en-US" and "en_US"
            // count as the same.
            if (IsSameLanguageCode(sourceLanguageCode, languageCode))
            {
                output.Warning($"File contains source language, ignoring.");
                continue;
            }
            
            Language language = Language.PredefinedLanguages.FirstOrDefault(l => IsSameLanguageCode(l.Code, languageCode));
            if (language == null)
            {
                output.Error($"Language code '{languageCode}' is not supported by this Zenranix version.");
                output.Info($"Expected any of: {string.Join(", ", Language.PredefinedLanguages.Select(l => l.Code))}");
                exitCodes.Add(ExitCodes.MxExitCodes.InputValidationError);
                continue;
            }

            try
            {
                // ReadFile returns 0, or the input-validation code when the file cannot be parsed
                // or declares another language.
                exitCodes.Add(ReadFile(translationsByTextId, importFilePath, language));
            }
            catch (Exception e)
            {
                output.Error($"Unexpected error generating file: '{importFilePath}' see details below.");
                output.Info(e.Message);
                output.Info(e.StackTrace);
                exitCodes.Add(ExitCodes.MxExitCodes.ExecutionError);
            }
        }

        return exitCodes.Count <= 0 ? 0 : ExitCodes.MxExitCodes.Get(exitCodes.ToArray());
    }

    private int ReadFile(Dictionary<Guid, List<IProjectTranslationUpdater.TranslationUpdate>> translationsByTextId, 
        string filePath, 
        Language language)
    {
        using Stream stream = fileSystem.OpenFileForReading(filePath);
        var parseResult = poParser.Parse(stream);
        // A file that fails to parse logs every diagnostic and adds nothing to the map.
        if (!parseResult.Success)
        {
            output.Error($"Failed to read PO catalog {filePath}.");
            foreach (var diagnostic in parseResult.Diagnostics)
                output.Error(diagnostic.ToString());
            return ExitCodes.MxExitCodes.InputValidationError;
        }
        var poCatalog = parseResult.Catalog;

        // The catalog's own language header must agree with the code taken from the file name. A
        // null header never matches.
        if (!IsSameLanguageCode(poCatalog.Language, language.Code))
        {
            output.Error($"PO File {filePath} contains different language: '{poCatalog.Language}' from the files language: {language.Code}.");
            return ExitCodes.MxExitCodes.InputValidationError;
        }

        foreach (var value in poCatalog.Values)
        {
            // The exporter put the reference id in the context, and entries without a parseable
            // one are warned about and skipped.
            var referenceId = TranslationExportFormat.ParseReferenceId(value.Key.ContextId);

            if (!referenceId.HasValue)
            {
                output.Warning($"Could not parse guid in context of entry: {value.Key}.");
                continue;
            }

            // The key id is the source text as it was when exported.
            var translation = new IProjectTranslationUpdater.TranslationUpdate(language.Code, value.Key.Id, poCatalog.GetTranslation(value.Key));
            // Lists are appended to, so translations of one text from several language files
            // gather in a single list.
            if (translationsByTextId.TryGetValue(referenceId.Value, out var existingTranslations))
            {
                existingTranslations.Add(translation);
            }
            else
            {
                translationsByTextId[referenceId.Value] = [translation];
            }
        }

        return 0;
    }

    /// <summary>
    /// Compares ordinally and case-sensitively after mapping "-" to "_". Only the first code may be
    /// null, and a null first code never matches.
    /// </summary>
    private static bool IsSameLanguageCode(string firstLanguageCode, string otherLanguageCode)
    {
        var firstCode = firstLanguageCode?.Replace("-", "_");
        var otherCode = otherLanguageCode.Replace("-", "_");
        return otherCode.Equals(firstCode, StringComparison.Ordinal);
    }
}
