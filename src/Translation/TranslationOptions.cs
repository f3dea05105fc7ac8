/*
 * Defines the command-line verb 'translate' and its arguments. There are two required positional
 * values, the project file and the translation directory. Flags choose import or export, the
 * source language, the file type, whether marketplace modules are included, forced operation and
 * project conversion.
 */
using System;
using CommandLine;
using Zenranix.Common;
using Zenranix.Modeler.Texts;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation
{
    [Verb("translate", HelpText = "Export and import translatable texts for an App. Note Add-On and Solution modules will not be exported.", Hidden = false)]
    internal class TranslationOptions : MxOptions
    {
        [UsedImplicitly]
        [Value(0, Hidden = false, Required = true, HelpText = "Project (MPR file)", MetaName = "PROJECT")]
        public string FilePathToMpr { get; set; }

        [UsedImplicitly]
        [Value(1, Hidden = false, Required = true, HelpText = "Translation directory path", MetaName = "TRANSLATION_PATH")]
        public string TranslationPath { get; set; }

        /// <summary>
        /// When omitted this stays null, and the runner falls back to the App's default language.
        /// </summary>
        [Option('s', "source-language-code", HelpText = "Specify the ISO 639 language code to use eg 'en_US' as the source language to translate from. This will be used as the text that needs to be translated. The App's default language will be selected if no source language is given", MetaValue = "ISO639")]
        [CanBeNull]
        public string SourceLanguageCode { get; set; }

        /// <summary>
        /// The runner requires exactly one of Import and Export; giving neither or both is rejected
        /// as an invalid parameter.
        /// </summary>
        [Option('i', "import-translations", HelpText = "Import the translations from the directory specified as the translation directory")]
        public bool Import { get; set; }

        [Option('e', "export-translations", HelpText = "Export the translations to the directory specified as the translation directory")]
        public bool Export { get; set; }

        [Option('f', "force", HelpText = "Accept warnings on import, and overwrite existing files on export")]
        public bool Force { get; set; }

        [Option('t', "type", HelpText = "Specify the file type to use: xlsx or po", MetaValue = "[xlsx|po]")]
        public string InputFileType { get; set; }

        /// <summary>
        /// Parses InputFileType case-insensitively on every read. A null, empty or unrecognized
        /// value gives None. The runner treats None as an error when a value was given, and
        /// otherwise sets InputFileType to 'xlsx'.
        /// </summary>
        public TranslationFileType FileType
        {
            get
            {
                Enum.TryParse(typeof(TranslationFileType), InputFileType, true, out var result);
                return result is TranslationFileType type ? type : TranslationFileType.None;
            }
        }

        /// <summary>
        /// When false, the runner's export uses the filter that excludes marketplace modules;
        /// import ignores this flag.
        /// </summary>
        [Option('m', "include-marketplace-modules", HelpText = "Include Marketplace modules, by default they are not included")]
        public bool IncludeMarketplaceModules { get; set; }

        /// <summary>
        /// Passed as the conversion flag when the runner loads the project.
        /// </summary>
        [Option('l', "loose-version-check", HelpText = "Convert the project as needed")]
        public bool ConvertAsNeeded { get; set; }

        protected override string UsageArguments => "[-i|-e] -s ISO639 -t [xlsx|po] PROJECT TRANSLATION_PATH";
    }
}
