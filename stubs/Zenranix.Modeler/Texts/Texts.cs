// Stand-in for Zenranix Studio Pro's modeler: translatable texts (Zenranix.Modeler.Texts): the Texts$Text object with its
// translations, and the texts of an app's modules with where each one is (document, element, containers).
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;

namespace Zenranix.Modeler.Texts
{
    /// <summary>A translatable text: <c>Translations</c> [{<c>LanguageCode</c>, <c>Text</c>}].</summary>
    [StorageType("Texts$Text")]
    public class Text : StorageObject
    {
        private StorageObject Find(string languageCode) =>
            GetList<StorageObject>("Translations").FirstOrDefault(t => t.Get<string>("LanguageCode") == languageCode);

        /// <summary>The translation in the language, or null when the text has none.</summary>
        public string Get(string languageCode) => Find(languageCode)?.Get<string>("Text");

        public void Set(string languageCode, string value)
        {
            var translation = Find(languageCode);
            if (translation == null)
            {
                translation = Create<StorageObject>("Texts$Translation");
                translation.Set("LanguageCode", languageCode);
                AddToList("Translations", translation);
            }
            translation.Set("Text", value);
        }

        public void Delete(string languageCode)
        {
            var translation = Find(languageCode);
            if (translation != null)
            {
                RemoveFromList("Translations", translation);
            }
        }
    }

    /// <summary>A text of the runtime (e.g. a validation message), keyed <c>Category.Item</c>, holding its <c>Text</c>.</summary>
    [StorageType("Texts$SystemText")]
    public class SystemText : StorageObject
    {
        public SystemTextInfo SystemTextInfo => new SystemTextInfo(Get<string>("Key") ?? "");
    }

    public class SystemTextInfo
    {
        public SystemTextInfo(string key)
        {
            var dot = key.LastIndexOf('.');
            Category = dot < 0 ? "" : key[..dot];
            Item = key[(dot + 1)..];
        }

        public string Category { get; }
        public string Item { get; }
    }

    /// <summary>One text of the app, where it is, read in the source language.</summary>
    public class TextOccurrence
    {
        private readonly string sourceLanguageCode;

        public TextOccurrence(Text text, string sourceLanguageCode)
        {
            Text = text;
            this.sourceLanguageCode = sourceLanguageCode;
        }

        public Text Text { get; }
        public Guid ID => Text.ID;

        /// <summary>The document (unit) the text is in.</summary>
        public StorageUnit Document => Text.Unit;

        /// <summary>The object that has the text (the document itself, a widget, ...).</summary>
        public StorageObject SelectableElement => Text.Container;

        public string SourceText => Text.Get(sourceLanguageCode) ?? "";

        public string FindTranslation(string languageCode) => Text.Get(languageCode);
    }

    /// <summary>Every text in the app's modules (per the module filter), with the source and the translatable languages.</summary>
    public class ProjectTexts
    {
        private ProjectTexts(string sourceLanguageCode, IReadOnlyList<string> translatableLanguageCodes, IReadOnlyList<TextOccurrence> occurrences)
        {
            SourceLanguageCode = sourceLanguageCode;
            TranslatableLanguageCodes = translatableLanguageCodes;
            Occurrences = occurrences;
        }

        public string SourceLanguageCode { get; }

        /// <summary>The app's languages other than the source language.</summary>
        public IReadOnlyList<string> TranslatableLanguageCodes { get; }

        public IReadOnlyList<TextOccurrence> Occurrences { get; }

        public IEnumerable<TextOccurrence> OccurrencesWithSourceText => Occurrences.Where(o => o.SourceText.Length > 0);

        public static ProjectTexts FromProject(IProject project, string sourceLanguageCode, AppStoreModuleFilter moduleFilter)
        {
            var occurrences = project.GetModules(ModuleTypeFilter.Regular, moduleFilter)
                .OrderBy(m => m.Name, StringComparer.Ordinal)
                .SelectMany(m => m.GetAllStorageObjects<Text>())
                .Select(t => new TextOccurrence(t, sourceLanguageCode))
                .ToList();
            var languageCodes = project.Settings.LanguageSettings.GetLanguageCodes().Where(c => c != sourceLanguageCode).ToList();
            return new ProjectTexts(sourceLanguageCode, languageCodes, occurrences);
        }
    }

    public static class StorageObjectContainers
    {
        /// <summary>The object, then each object it is nested in, up to (not including) the document it is in.</summary>
        public static IEnumerable<StorageObject> GetAllContainers(this StorageObject element)
        {
            yield return element;
            for (var container = element.Container; container != null && container is not StorageUnit; container = container.Container)
            {
                yield return container;
            }
        }
    }
}
