/*
 * Exports translatable texts. It picks the registered exporter for the requested file type and
 * collects the project's texts for the source language and module filter. It then logs what was
 * found and hands writing to that exporter, returning the exporter's exit code. A missing exporter
 * is reported as an execution error before any texts are collected.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Texts;
using Zenranix.Modeler.Utility;
using static Zenranix.MelroDex.Translation.Export.TranslationExportFormat;

namespace Zenranix.MelroDex.Translation.Export;

[Service]
internal class TranslationExportOperation : ITranslationExportOperation
{
    private IOutput _output;

    private readonly IReadOnlyCollection<ITranslationFileTypeExporter> exporters;

    public TranslationExportOperation(IOutput output, IEnumerable<ITranslationFileTypeExporter> fileTypeExporters)
    {
        _output = output;
        // Copies the injected exporters into an immutable list when the object is constructed.
        exporters = fileTypeExporters.ToImmutableList();
    }

    public int Export(IProject project, TranslationFileType fileType, string translationPath, string sourceLanguageCode, AppStoreModuleFilter moduleFilter, bool force)
    {
        // If several exporters share a type, the first one registered is used.
        var exporter = exporters.FirstOrDefault(e => e.Type == fileType);

        if (exporter == null)
        {
            _output.Error($"No exporter registered for file type: {fileType}.");
            return ExitCodes.MxExitCodes.ExecutionError;
        }

        _output.Info("Collecting translatable texts from project using source language code: " + sourceLanguageCode + ".");

        var projectTexts = ProjectTexts.FromProject(project, sourceLanguageCode, moduleFilter);

        // Count() enumerates all occurrences just to produce this log line.
        _output.Info($"Found {projectTexts.Occurrences.Count()} translatable texts in the App.");

        _output.Info("Generating files for " + string.Join(", ", projectTexts.TranslatableLanguageCodes) + ".");

        // The path and the force flag are passed to the exporter unchanged.
        return exporter.Export(project, projectTexts, translationPath, force);
    }

}
