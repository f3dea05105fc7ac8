/*
 * Reads translations back from the workbook produced by the Excel exporter into a map from text id
 * to translation updates. Import locates the project-named file and opens it, then
 * ReadTranslationsFromWorkbook takes over. That method warns on a creator mismatch, finds the
 * worksheet and validates the header row to locate the source column and the translation columns.
 * It then reads every data row, ignoring the module, document, path and element columns. A missing
 * file, a missing sheet or bad headers each return an input-validation code, and the first failing
 * row ends the import with an execution-error code.
 */
using System.Globalization;
using Zenranix.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Zenranix.MelroDex.Translation.Export;

namespace Zenranix.MelroDex.Translation.Import;

[Service]
internal class ExcelTranslationImporter(IOutput output, IFileSystem fileSystem) : ITranslationFileTypeImporter
{

    public TranslationFileType Type => TranslationFileType.Xlsx;

    public int Import(
        IProject project,
        string translationPath,
        string sourceLanguageCode,
        Dictionary<Guid, List<IProjectTranslationUpdater.TranslationUpdate>> translationsByTextId)
    {
        // This is the same name the Excel exporter writes, so an exported file can be imported
        // from the folder it was written to.
        var excelFilePath = Path.Join(translationPath, $"{project.Name}-translations.xlsx");

        try
        {
            if (!fileSystem.FileExists(excelFilePath))
            {
                output.Error($"Excel file does not exist: '{excelFilePath}'.");
                return ExitCodes.MxExitCodes.InputValidationError;
            }

            output.Info($"Loading excel file: '{excelFilePath}'.");

            using var workbook = new XSSFWorkbook(fileSystem.OpenFileForReading(excelFilePath), false);
            return ReadTranslationsFromWorkbook(workbook, sourceLanguageCode, translationsByTextId);
        }
        catch (Exception e)
        {
            output.Error($"Unexpected error reading excel file: '{excelFilePath}' see details below.");
            output.Info(e.Message);
            output.Info(e.StackTrace);
            return ExitCodes.MxExitCodes.ExecutionError;
        }
    }

    private int ReadTranslationsFromWorkbook(XSSFWorkbook workbook,
        string sourceLanguageCode,
        Dictionary<Guid, List<IProjectTranslationUpdater.TranslationUpdate>> translationsByTextId)
    {
        // Validate workbook
        var workbookProperties = workbook.GetProperties();
        // A different creator only produces a warning; reading continues.
        if (workbookProperties.CoreProperties.Creator != ExcelTranslationExportFormat.GetCreator())
        {
            output.Warning($"Studio Pro version with which the file was created differs from this version.");
            output.Info($"This version: {ExcelTranslationExportFormat.GetCreator()}");
            output.Info($"File version: {workbookProperties.CoreProperties.Creator}");
        }
        var sheet = workbook.GetSheet(ExcelTranslationExportFormat.WORKSHEET_NAME);
        if (sheet == null)
        {
            output.Error($"Sheet '{ExcelTranslationExportFormat.WORKSHEET_NAME}' does not exist in workbook.");
            return ExitCodes.MxExitCodes.InputValidationError;
        }

        // On success this yields the source column index and a map from each translation column
        // index to its language code.
        var sheetValidationResult = ValidateSheetFormat(sourceLanguageCode, sheet, out var sourceColumnIndex, out var translatedLanguageIndexesAndCodes);
        if(sheetValidationResult != 0)
            return sheetValidationResult;
        
        output.Info($"Read translations for {string.Join(", ", translatedLanguageIndexesAndCodes.Values)} from Excel sheet {ExcelTranslationExportFormat.WORKSHEET_NAME}.");

        // LastRowNum is the zero-based index of the last row. Starting at 1 skips the header row.
        var lastRow = sheet.LastRowNum;
        for (var row = 1; row <= lastRow; row++)
        {
            try
            {
                // Each row adds to the shared map as it is read, so a later failure leaves earlier
                // rows in it. The non-zero result then keeps the caller from applying them.
                ReadTranslationRow(translationsByTextId, sheet, row, sourceColumnIndex, translatedLanguageIndexesAndCodes);
            }
            catch (ExcelTypeException e)
            {
                // Row indexes are zero-based, so index 4 is reported as row 5, as Excel displays
                // it.
                output.Error($"Error reading row {row + 1}.");
                output.Error(e.Message);
                return ExitCodes.MxExitCodes.ExecutionError;
            }
            catch (Exception e)
            {
                output.Error($"Error reading row {row + 1} see details below.");
                output.Info(e.Message);
                output.Info(e.StackTrace);
                return ExitCodes.MxExitCodes.ExecutionError;
            }
        }
        
        return 0;
    }
    
    private void ReadTranslationRow(Dictionary<Guid, List<IProjectTranslationUpdater.TranslationUpdate>> translationsByTextId,
        ISheet sheet,
        int row,
        int sourceColumnIndex,
        Dictionary<int, string> translatedLanguageIndexesAndCodes)
    {
        // Rows that were never created come back as null and are skipped silently.
        var excelRow = sheet.GetRow(row);
        if (excelRow == null)
            return;
        var referenceCell = excelRow.GetCell(ExcelTranslationExportFormat.ZENRANIX_REFERENCE_COLUMN_INDEX);
        // A missing or non-id reference cell gives no value, so the row is skipped with a warning.
        var referenceId = TranslationExportFormat.ParseReferenceId(referenceCell?.StringCellValue);
        if (!referenceId.HasValue)
        {
            output.Warning($"Non-guid, or empty row in sheet.");
            return;
        }

        var sourceTextCell = excelRow.GetCell(sourceColumnIndex);
        var sourceText = sourceTextCell?.StringCellValue;
        // Rows without source text are skipped without a warning and add nothing to the map.
        if(string.IsNullOrEmpty(sourceText))
            return;

        var textTranslations = new List<IProjectTranslationUpdater.TranslationUpdate>();
        // Assignment replaces any earlier entry, so when a reference id appears twice, the later
        // row's translations win.
        translationsByTextId[referenceId.Value] = textTranslations;

        // Every translation column yields an update, including blank cells, which give "".
        foreach (var (languageColumnIndex, languageCode) in translatedLanguageIndexesAndCodes)
        {
            var languageCell = excelRow.GetCell(languageColumnIndex);
            textTranslations.Add(new IProjectTranslationUpdater.TranslationUpdate(languageCode, sourceText, GetTextValue(languageCell)));
        }
    }

    private static string GetTextValue([CanBeNull] ICell excelCell)
    {
        // For a formula cell, its cached result type picks the branch, so the last computed value
        // is read without re-evaluating the formula. A missing cell reads as "".
        return excelCell == null ? "" : GetTextValue(excelCell, excelCell.CellType == CellType.Formula ? excelCell.CachedFormulaResultType : excelCell.CellType);
    }
        
    /// <summary>
    /// Numbers are formatted with the invariant culture, so 3.5 becomes "3.5" whatever the
    /// machine's locale. Boolean and error cells throw ExcelTypeException naming the 1-based
    /// column, and every other type is read as a string.
    /// </summary>
    private static string GetTextValue(ICell excelCell, CellType cellType)
    {
        return cellType switch
        {
            CellType.Numeric => $"{excelCell.NumericCellValue.ToString(CultureInfo.InvariantCulture)}",
            CellType.Blank => "",
            CellType.Boolean => throw new ExcelTypeException($"Cell {excelCell.ColumnIndex + 1} has a boolean value, please make it a textual value."),
            CellType.Error => throw new ExcelTypeException($"Cell {excelCell.ColumnIndex + 1} has an error."),
            _ => excelCell.StringCellValue
        };
    }
    
    /// <summary>
    /// Returns 0 and fills both out values when the headers are usable, or the input-validation
    /// code after the header check has logged why they are not.
    /// </summary>
    private int ValidateSheetFormat(string sourceLanguageCode,
        ISheet sheet,
        out int sourceColumnIndex,
        out Dictionary<int, string> translatedLanguageCodes)
    {
        sourceColumnIndex = 0;
        translatedLanguageCodes = new Dictionary<int, string>();
        var headerRow = sheet.GetRow(0);
        
        // First check if the headers correspond to the expected format
        sourceColumnIndex = ValidateAndConsumeMetadataHeaders(headerRow, sourceLanguageCode);
        if (sourceColumnIndex < 0)
        {
            return ExitCodes.MxExitCodes.InputValidationError;
        }

        // We know that start after the source text column header there are columns in the format: "XX_YY", so 5 characters.
        // If we encounter no header, or a header that is NOT 5 characters, then stop reading.
        // Otherwise, register the header as a translated language found.
        var column = sourceColumnIndex + 1;
        // For example, with headers "nl_NL", "de_DE", "Notes" after a source column at index 5,
        // columns 6 and 7 are taken and reading stops at "Notes".
        var translatedCellHeader = headerRow.GetCell(column++);
        while(!string.IsNullOrEmpty(translatedCellHeader?.StringCellValue) && translatedCellHeader.StringCellValue.Length == 5) {
            // column was already advanced past this cell, so column - 1 is the index of the header
            // just read.
            translatedLanguageCodes.Add(column - 1, translatedCellHeader.StringCellValue);
            translatedCellHeader = headerRow.GetCell(column++);
        }
        return 0;
    }
    
    /// <summary>
    /// Returns the zero-based source column index, or -1 after logging the problem. The reference
    /// column header must match exactly, including case.
    /// </summary>
    private int ValidateAndConsumeMetadataHeaders(IRow excelRow, string sourceLanguageCode)
    {
        var headerCell = excelRow.GetCell(ExcelTranslationExportFormat.ZENRANIX_REFERENCE_COLUMN_INDEX);
        if (headerCell?.StringCellValue != ExcelTranslationExportFormat.ZENRANIX_REFERENCE_COLUMN_HEADER) {
            output.Error($"Zenranix reference column header not as expected.");
            output.Info($"Expected: '{ExcelTranslationExportFormat.ZENRANIX_REFERENCE_COLUMN_HEADER}'.");
            output.Info($"Actual: '{headerCell?.StringCellValue}'.");
            return -1;
        }
        
        var sourceTextColumnHeader = ExcelTranslationExportFormat.GetSourceTextColumnHeader(sourceLanguageCode);
        headerCell = excelRow.GetCell(ExcelTranslationExportFormat.SOURCE_TEXT_COLUMN_INDEX);

        // The source header is compared ignoring case, so "source text (EN_US)" matches the source
        // language code en_US.
        if (headerCell != null &&
            headerCell.StringCellValue.Equals(sourceTextColumnHeader, StringComparison.OrdinalIgnoreCase))
        {
            return ExcelTranslationExportFormat.SOURCE_TEXT_COLUMN_INDEX;
        }

        // sourceLanguageCode might not be the app's source language, intentionally using '1' to not include module
        for (var i = 1; i < ExcelTranslationExportFormat.SOURCE_TEXT_COLUMN_INDEX; i++)
        {
            headerCell = excelRow.GetCell(i);
            if (headerCell != null &&
                headerCell.StringCellValue.Equals(sourceTextColumnHeader, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        // Index 5 + 2 = 7 is the 1-based number of the first translation column, at index 6.
        output.Error($"Source text column not found before column {ExcelTranslationExportFormat.SOURCE_TEXT_COLUMN_INDEX + 2}, this is expected to be the start of the translations. Cannot process sheet.");
        return -1;
    }

    /// <summary>
    /// Marks a cell-type problem whose message already names the cell, so the row loop reports it
    /// without a stack trace.
    /// </summary>
    private class ExcelTypeException(string message) : Exception(message);
}
