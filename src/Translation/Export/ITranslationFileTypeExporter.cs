/*
 * Contract for one translation export format: each exporter reports its file type and writes a
 * project's texts to an output path, with a force flag, returning an int.
 */
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Texts;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation.Export
{
    [RegisterAll]
    public interface ITranslationFileTypeExporter
    {
        TranslationFileType Type {get;}
        int Export(IProject project, ProjectTexts projectTexts, string outputPath, bool force);
    }
}
