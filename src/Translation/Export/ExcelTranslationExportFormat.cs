/*
 * Defines the shared layout of the translation worksheet, which the Excel exporter writes and the
 * Excel importer checks. It sets the sheet name and a zero-based column index and header for each
 * metadata column, then the source text column, followed by one column per translation language.
 * It also builds the creator string that the importer compares to warn about files from another
 * version.
 */
using Zenranix.Modeler.Utility.Versioning;

namespace Zenranix.MelroDex.Translation.Export;

public static class ExcelTranslationExportFormat
{
    public const string WORKSHEET_NAME = "App Translations";
    
    public const int ZENRANIX_REFERENCE_COLUMN_INDEX = 0;
    public const string ZENRANIX_REFERENCE_COLUMN_HEADER = "Zenranix Reference";
    
    public const int MODULE_DESCRIPTION_INDEX = 1;
    public const string MODULE_DESCRIPTION_HEADER = "Module";
    
    public const int DOCUMENT_DESCRIPTION_INDEX = 2;
    public const string DOCUMENT_DESCRIPTION_HEADER = "Document";
    
    public const int PATH_DESCRIPTION_INDEX = 3;
    public const string PATH_DESCRIPTION_HEADER = "Path to element";

    public const int ELEMENT_DESCRIPTION_INDEX = 4;
    public const string ELEMENT_DESCRIPTION_HEADER = "Element";
    
    public const int SOURCE_TEXT_COLUMN_INDEX = 5;
    
    /// <summary>
    /// Translation columns fill indexes 6 onward, one per language, in the order the exporter
    /// receives the codes.
    /// </summary>
    public const int FIRST_TRANSLATION_INDEX = 6;

    public static string GetSourceTextColumnHeader(string sourceLanguageCode) => $"Source Text ({sourceLanguageCode})";

    public static string GetCreator() => $"Zenranix Studio Pro {ModelerVersion.GetVersion()}";
}
