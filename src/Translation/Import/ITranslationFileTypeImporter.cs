/*
 * Contract for one translation import format: each importer reports its file type and reads a
 * translation path for a project. It takes the source language code and a dictionary of
 * TranslationUpdate lists keyed by Guid, and returns an int.
 */
using System;
using System.Collections.Generic;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation.Import
{
    [RegisterAll]
    public interface ITranslationFileTypeImporter
    {
        TranslationFileType Type { get; }
        int Import(IProject project, string translationPath, string sourceLanguageCode, Dictionary<Guid, List<IProjectTranslationUpdater.TranslationUpdate>> translationsByTextId);
    }
}
