/*
 * Imports translations from a path into a project, optionally forced, returning an int.
 */
using Zenranix.Modeler.Core;

namespace Zenranix.MelroDex.Translation
{
    public interface ITranslationImportOperation
    {
        int Import(IProject project, TranslationFileType fileType, string translationPath, string sourceLanguageCode, bool forceImport);
    }
}
