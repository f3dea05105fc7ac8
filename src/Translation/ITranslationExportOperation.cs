/*
 * Exports project translations to a path by file type and source language, with a module filter
 * and force flag, returning an int.
 */
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.MelroDex.Logging;

namespace Zenranix.MelroDex.Translation
{
    public interface ITranslationExportOperation
    {
        int Export(
            IProject project,
            TranslationFileType fileType,
            string translationPath,
            string sourceLanguageCode,
            AppStoreModuleFilter moduleFilter,
            bool force
        );
    }
}
