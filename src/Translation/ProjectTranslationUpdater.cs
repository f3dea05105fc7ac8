/*
 * Applies imported translations to the project's text occurrences and saves the project only if
 * something changed. Update matches each occurrence by ID against the imported updates. For each
 * translatable language it deletes the stored translation when the import is empty, and sets it
 * otherwise. Entries whose source text no longer matches are skipped unless forceImport is set.
 * The result is 0 for success or for no changes, and an execution error code when the storage
 * format is unknown or saving fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Operations;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Texts;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation
{
    [Service]
    internal class ProjectTranslationUpdateService : IProjectTranslationUpdater
    {
        private readonly IOutput output;
        private readonly IDatabaseManager databaseManager;
        private readonly IProjectSaver projectSaver;

        public ProjectTranslationUpdateService(IOutput output, IDatabaseManager databaseManager, IProjectSaver projectSaver)
        {
            this.output = output;
            this.databaseManager = databaseManager;
            this.projectSaver = projectSaver;
        }

        public int Update(IProject project, ProjectTexts projectTexts, Dictionary<Guid, List<IProjectTranslationUpdater.TranslationUpdate>> translationsByTextId, bool forceImport)
        {
            output.Info("Updating translations in project.");

            var updated = 0;
            var deleted = 0;

            // Occurrences with no entry in translationsByTextId are skipped, so texts absent from
            // the import keep their current translations.
            foreach (var occurence in projectTexts.Occurrences)
            {
                if (!translationsByTextId.TryGetValue(occurence.ID, out var translations))
                {
                    continue;
                }

                foreach (var languageCode in projectTexts.TranslatableLanguageCodes)
                {
                    // Only the first update for a language code is used; any further updates for
                    // the same text and language are ignored.
                    var translation = translations.FirstOrDefault(t => t.LanguageCode == languageCode);
                    if (translation == null) continue;

                    // text does not match, so the refactor check will fail, although maybe the text does not exist at all.
                    if (!translation.IsSameKey(occurence.SourceText))
                    {
                        output.Warning($"Text has changed for key: [{translation.Key}], is now [{occurence.SourceText}].");
                        // With forceImport the mismatch stays a warning, and the translation is
                        // still applied below.
                        if (!forceImport) continue;
                    }

                    // Remove text from project if deleted otherwise (if it is a new translation or it is edited) add/update text
                    var currentTranslationText = occurence.FindTranslation(languageCode);
                    // An empty import for a language that has no translation does nothing and is
                    // not counted as a deletion.
                    var bothAreEmpty = string.IsNullOrEmpty(currentTranslationText) && string.IsNullOrEmpty(translation.Text);
                    if (bothAreEmpty) continue;

                    var textsAreSame = translation.IsSameText(currentTranslationText);
                    if (textsAreSame) continue;

                    // A null or empty imported text means the translation was cleared, so the
                    // stored one is deleted. For example, current 'Hallo' with imported '' counts
                    // as one deletion.
                    var isUpdate = !string.IsNullOrEmpty(translation.Text);
                    if (!isUpdate)
                    {
                        occurence.Text.Delete(languageCode);
                        deleted++;
                    }
                    else
                    {
                        UpdateOccurenceRespectingNewLines(occurence, languageCode, translation.Text);
                        updated++;
                    }
                }
            }

            // When no translation changed, nothing is saved and the project file is left
            // untouched.
            if (updated == 0 && deleted == 0)
            {
                output.Info("No changes detected, no updates or deletions performed.");
                return 0;
            }

            // A nonzero save result is passed on unchanged, so the caller's exit code reflects the
            // save failure.
            var result = SaveMpr(project);
            if (result != 0)
            {
                return result;
            }

            output.Info($"Updated {updated}, and deleted {deleted} translations.");
            return 0;
        }

        /// <summary>
        /// Sets the imported translation, replacing its lf '\n' new lines with crlf '\r\n' when the existing translation
        /// uses more crlf than lone lf new lines.
        /// </summary>
        private static void UpdateOccurenceRespectingNewLines(TextOccurrence occurence, string languageCode, string importedTranslationText)
        {
            var existingTranslationText = occurence.Text.Get(languageCode);
            if (string.IsNullOrEmpty(existingTranslationText))
            {
                occurence.Text.Set(languageCode, importedTranslationText);
                return;
            }

            var lenExisting = existingTranslationText.Length;
            // Both counts are doubled so they can be compared directly. Removing each CRLF
            // shortens the text by 2, and the lone LF count, found after CRLFs are removed, is
            // multiplied by 2. For 'a\r\nb\r\nc\nd' (length 9), removing CRLFs leaves length 5, so
            // countCRLF is 4. Removing the remaining LF leaves length 4, so countLF is 2.
            var countCRLF = lenExisting - existingTranslationText.Replace("\r\n", "").Length;
            var countLF = 2 * (lenExisting - countCRLF - existingTranslationText.Replace("\r\n", "").Replace("\n", "").Length);
            // Nothing with newline chars, set as is
            if (countCRLF + countLF == 0)
            {
                occurence.Text.Set(languageCode, importedTranslationText);
                return;
            }

            // A tie keeps the imported text as it is. In the example above 2 < 4, so every LF in
            // the imported text becomes CRLF.
            var translationToSet = countLF >= countCRLF
                            ? importedTranslationText
                            : importedTranslationText.Replace("\n", "\r\n");
            occurence.Text.Set(languageCode, translationToSet);
        }

        private int SaveMpr(IProject project)
        {
            output.Info("Saving project.");

            // The format is read from the file on disk, so the project is written back in the
            // storage format detected there.
            var databaseFormat = this.databaseManager.RetrieveMetadata(project.FilePath).DatabaseFormat;
            if (databaseFormat == DatabaseFormat.Unknown)
            {
                output.Error($"Could not determine mpr storage format for '{project.FilePath}'.");
                return ExitCodes.MxExitCodes.ExecutionError;
            }

            // The project is saved over its own file path, with no critical documents and no
            // progress reporting.
            var result = projectSaver.SaveProject(project: project, filePath: project.FilePath, format: databaseFormat, criticalDocuments: null, progress: null);
            if (result.Failed)
            {
                output.Error("Failed to save project, see details below.");
                output.Error(result.ErrorMessage);
                return ExitCodes.MxExitCodes.ExecutionError;
            }

            output.Info("Project saved successfully.");
            return 0;
        }
    }
}
