/*
 * Writes one PO catalog per language, covering every translatable language plus the source
 * language, each file named after the project and the language code. Export calls GenerateFile for
 * each language and catches failures per file, so one failing file does not stop the others. It
 * then merges the set of distinct exit codes into one. Each entry keys the source text with the
 * occurrence's reference id as context and carries module, document and element descriptions as
 * extracted comments.
 */
using Karambolo.PO;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Texts;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation.Export;

[Service]
internal class POTranslationExporter(IOutput output, IFileSystem fileSystem) : ITranslationFileTypeExporter
{
    public TranslationFileType Type => TranslationFileType.Po;

    /// <summary>
    /// One generator with default settings serves every file this exporter writes.
    /// </summary>
    private readonly POGenerator generator = new (POGeneratorSettings.Default);

    public int Export(
        IProject project,
        ProjectTexts projectTexts,
        string outputPath,
        bool force)
    {
        // A set keeps each distinct result once, so many successful files add only a single 0.
        var exitCodes = new HashSet<int>();
        foreach (var languageCode in projectTexts.TranslatableLanguageCodes.Append(projectTexts.SourceLanguageCode))
        {
            // For project "Shop" and code "nl_NL" this gives "Shop-nl_NL.po", which matches the
            // importer's "Shop-*.po" pattern and yields the code back from the name.
            var filePath = Path.Combine(outputPath, $"{project.Name}-{languageCode}.po");
            try
            {
                // GenerateFile returns 0, or the output-error code when it declines to overwrite
                // an existing file.
                exitCodes.Add(GenerateFile(languageCode, force, filePath, projectTexts.OccurrencesWithSourceText));
            }
            catch (Exception e)
            {
                output.Error($"Unexpected error generating file: '{filePath}' see details below.");
                output.Info(e.Message);
                output.Info(e.StackTrace);
                exitCodes.Add(ExitCodes.MxExitCodes.ExecutionError);
            }
        }
        return exitCodes.Count <= 0 ? 0 : ExitCodes.MxExitCodes.Get(exitCodes.ToArray());
    }

    private int GenerateFile(string languageCode, bool overwriteFile, string filePath, IEnumerable<TextOccurrence> occurrences)
    {
        if (!overwriteFile && fileSystem.FileExists(filePath))
        {
            output.Error($"PO file '{filePath}' exists, use force option to overwrite.");
            return ExitCodes.MxExitCodes.OutputError;
        }

        output.Info($"Generating PO file to '{filePath}'.");
        var catalog = new POCatalog
        {
            Language = languageCode,
            Encoding = "UTF-8"
        };

        foreach (var occurrence in occurrences)
        {
            // The reference id goes in the context, so the same source text used in two places
            // produces two distinct keys. The PO importer reads that context to find the text
            // again.
            var poSingularEntry = new POSingularEntry(new POKey(occurrence.SourceText, null, TranslationExportFormat.CreateReferenceId(occurrence)))
            {
                Translation = occurrence.FindTranslation(languageCode),
                Comments =
                [
                    new POExtractedComment { Text = $"[Module  ] {CleanUp(TranslationExportFormat.GetModuleDescription(occurrence))}" },
                    new POExtractedComment { Text = $"[Document] {CleanUp(TranslationExportFormat.GetDocumentDescription(occurrence))}" },
                    new POExtractedComment { Text = $"[Element ] {CleanUp(TranslationExportFormat.GetElementDescription(occurrence))}" }
                ]
            };
            
            catalog.Add(poSingularEntry);
        }

        using var writer = new StreamWriter(fileSystem.OpenNewFileForWriting(filePath));
        // Lines end with "\n" whatever the platform, so the same catalog produces the same file on
        // every OS.
        writer.NewLine = "\n";
        generator.Generate(writer, catalog);
        output.Info("Generation finished, file saved.");
        return 0;
    }

    /// <summary>
    /// Turns a description into a single-line comment by replacing each line break with a space and
    /// keeping at most 80 characters. For example, "Order\r\nForm" becomes "Order Form", and null
    /// or empty input gives "".
    /// </summary>
    private static string CleanUp(string commentString)
    {
        if (string.IsNullOrEmpty(commentString))
            return "";
        
        var comment = commentString.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
        return comment.Length <= 80 ? comment : comment.Substring(0, 80);
    }
}
