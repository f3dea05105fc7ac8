/*
 * Writes a project's translatable texts to a single xlsx workbook in the output folder. Export
 * first refuses to replace an existing file unless forced. FillWorkbook then creates the one
 * worksheet and writes the header row and one row per source-text occurrence. It also sizes the
 * columns and sets the document properties, and only after that is the workbook written to a newly
 * opened file. Any exception is logged with its stack trace and returned as an execution-error
 * exit code, while success returns 0.
 */
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Texts;
using Zenranix.Modeler.Utility;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Zenranix.MelroDex.Translation.Export;

[Service]
internal class ExcelTranslationExporter(IOutput output, IFileSystem fileSystem) : ITranslationFileTypeExporter
{
    public TranslationFileType Type => TranslationFileType.Xlsx;
    
    // From Excel spec: https://support.microsoft.com/en-us/office/excel-specifications-and-limits-1672b34d-7043-467e-8e27-269d656771c3#TaskID=SSS_BM113545451033_116C09182
    private const int MAX_AUTO_SIZE_COLUMN_WIDTH = 15360;
    
    public int Export(
        IProject project,
        ProjectTexts projectTexts,
        string outputPath,
        bool force)
    {
        // For a project named "Shop" this gives "Shop-translations.xlsx", the same name the Excel
        // importer looks for in its translation folder.
        var filePath = Path.Join(outputPath, $"{project.Name}-translations.xlsx");

        try
        {
            // Without force, an existing file stops the export here, before any workbook is built.
            if (!force && fileSystem.FileExists(filePath))
            {
                output.Error($"Output file '{filePath}' exists, use force option to overwrite, PO file not exported.");
                return ExitCodes.MxExitCodes.OutputError;
            }
            
            // A list is needed because FillWorkbook uses Count to work out the last column and
            // loops over the codes once per row.
            var languageCodes = projectTexts.TranslatableLanguageCodes.ToList();

            using var workbook = new XSSFWorkbook();
            output.Info("Creating Excel workbook.");
            FillWorkbook(workbook, projectTexts.SourceLanguageCode, languageCodes, projectTexts.OccurrencesWithSourceText);
            output.Info($"Writing Excel workbook to {filePath}.");
            // The file is opened only after the workbook is fully filled, so an error while
            // filling the sheet is raised before any output file is opened.
            using var stream = fileSystem.OpenNewFileForWriting(filePath);
            workbook.Write(stream, false);
            output.Info("Excel workbook exported.");
            return 0;
        }
        catch (Exception e)
        {
            output.Error($"Unexpected error generating excel file: '{filePath}' see details below.");
            output.Info(e.Message);
            output.Info(e.StackTrace);
            return ExitCodes.MxExitCodes.ExecutionError;
        }
    }

    private static void FillWorkbook(XSSFWorkbook workbook, string sourceLanguageCode, IReadOnlyList<string> translationLanguageCodes, IEnumerable<TextOccurrence> occurrences)
    {
        var worksheet = workbook.CreateSheet(ExcelTranslationExportFormat.WORKSHEET_NAME);

        ExportHeaders(sourceLanguageCode, translationLanguageCodes, worksheet);

        ExportTranslations(translationLanguageCodes, occurrences, worksheet);
        
        // With three translation languages this is 6 + 3 - 1 = 8, so columns 0 to 8 are sized.
        // With none it is 5, so the source text column is the last one sized.
        var lastColumnIndex = ExcelTranslationExportFormat.FIRST_TRANSLATION_INDEX + translationLanguageCodes.Count - 1;
        AutoSizeColumns(worksheet, lastColumnIndex);

        var props = workbook.GetProperties();
        props.CoreProperties.Title = "Translation";
        // On import, this value is compared with the importer's own GetCreator result, and a
        // difference only produces a warning.
        props.CoreProperties.Creator = ExcelTranslationExportFormat.GetCreator();
        // For example, "Translations from en_US to nl_NL, de_DE".
        props.CoreProperties.Description = $"Translations from {sourceLanguageCode} to {string.Join(", ",translationLanguageCodes)}";
    }

    /// <summary>
    /// Auto-sizes columns 0 through lastColumnIndex inclusive, then clamps any column wider than
    /// the cap back down to it, so a very long text cannot make its column unreadably wide.
    /// </summary>
    private static void AutoSizeColumns(ISheet worksheet, int lastColumnIndex)
    {
        var i = 0;
        while (i <= lastColumnIndex)
        {
            var column = i++;
            worksheet.AutoSizeColumn(column);
            
            if (worksheet.GetColumnWidth(column) > MAX_AUTO_SIZE_COLUMN_WIDTH)
            {
                worksheet.SetColumnWidth(column, MAX_AUTO_SIZE_COLUMN_WIDTH);
            }
        }
    }
    
    /// <summary>
    /// Writes row 0. The importer requires the reference header to match exactly and finds the
    /// source header case-insensitively. It takes each later header of exactly five characters as a
    /// language code, which is why the translation headers are the bare codes.
    /// </summary>
    private static void ExportHeaders(string sourceLanguageCode, IReadOnlyList<string> translationLanguageCodes, ISheet worksheet)
    {
        var headerRow = worksheet.CreateRow(0);
        headerRow.CreateCell(ExcelTranslationExportFormat.ZENRANIX_REFERENCE_COLUMN_INDEX).SetCellValue(new XSSFRichTextString { String = ExcelTranslationExportFormat.ZENRANIX_REFERENCE_COLUMN_HEADER });

        // During import these are deliberately skipped to allow friendlier structure of sheet. 
        headerRow.CreateCell(ExcelTranslationExportFormat.MODULE_DESCRIPTION_INDEX).SetCellValue(new XSSFRichTextString { String = ExcelTranslationExportFormat.MODULE_DESCRIPTION_HEADER });
        headerRow.CreateCell(ExcelTranslationExportFormat.DOCUMENT_DESCRIPTION_INDEX).SetCellValue(new XSSFRichTextString { String = ExcelTranslationExportFormat.DOCUMENT_DESCRIPTION_HEADER });
        headerRow.CreateCell(ExcelTranslationExportFormat.PATH_DESCRIPTION_INDEX).SetCellValue(new XSSFRichTextString { String = ExcelTranslationExportFormat.PATH_DESCRIPTION_HEADER });
        headerRow.CreateCell(ExcelTranslationExportFormat.ELEMENT_DESCRIPTION_INDEX).SetCellValue(new XSSFRichTextString { String = ExcelTranslationExportFormat.ELEMENT_DESCRIPTION_HEADER });
        
        headerRow.CreateCell(ExcelTranslationExportFormat.SOURCE_TEXT_COLUMN_INDEX).SetCellValue(new XSSFRichTextString { String = ExcelTranslationExportFormat.GetSourceTextColumnHeader(sourceLanguageCode)});
        var excelColumn = ExcelTranslationExportFormat.FIRST_TRANSLATION_INDEX;
        foreach (var languageCode in translationLanguageCodes)
        {
            headerRow.CreateCell(excelColumn++).SetCellValue(new XSSFRichTextString { String = languageCode });
        }
    }

    /// <summary>
    /// Data rows start at index 1, directly under the header row, with one row per occurrence in
    /// enumeration order.
    /// </summary>
    private static void ExportTranslations(IReadOnlyList<string> translationLanguageCodes, IEnumerable<TextOccurrence> occurrences, ISheet worksheet)
    {
        var rowIndex = 1;
        
        foreach (var occurrence in occurrences)
        {
            var row = worksheet.CreateRow(rowIndex++);
            // The importer parses this column back into the id that keys each row's translations.
            row.CreateCell(ExcelTranslationExportFormat.ZENRANIX_REFERENCE_COLUMN_INDEX).SetCellValue(new XSSFRichTextString { String = TranslationExportFormat.CreateReferenceId(occurrence) });
            row.CreateCell(ExcelTranslationExportFormat.MODULE_DESCRIPTION_INDEX).SetCellValue(new XSSFRichTextString { String = TranslationExportFormat.GetModuleDescription(occurrence) });
            row.CreateCell(ExcelTranslationExportFormat.DOCUMENT_DESCRIPTION_INDEX).SetCellValue(new XSSFRichTextString { String = TranslationExportFormat.GetDocumentDescription(occurrence) });
            row.CreateCell(ExcelTranslationExportFormat.PATH_DESCRIPTION_INDEX).SetCellValue(new XSSFRichTextString { String = TranslationExportFormat.GetPathDescription(occurrence) });
            row.CreateCell(ExcelTranslationExportFormat.ELEMENT_DESCRIPTION_INDEX).SetCellValue(new XSSFRichTextString { String = TranslationExportFormat.GetElementDescription(occurrence) });
            row.CreateCell(ExcelTranslationExportFormat.SOURCE_TEXT_COLUMN_INDEX).SetCellValue(new XSSFRichTextString { String = occurrence.SourceText });
            var excelColumn = ExcelTranslationExportFormat.FIRST_TRANSLATION_INDEX;
            foreach (var languageCode in translationLanguageCodes)
            {
                // A missing translation is written as an empty string, so every language column
                // gets a cell, and on import that cell reads back as "".
                row.CreateCell(excelColumn++).SetCellValue(new XSSFRichTextString { String = occurrence.FindTranslation(languageCode) ?? "" });
            }
        }
    }
}
