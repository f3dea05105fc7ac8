/*
 * Declares the command-line verb for creating a project, with its positional template path and
 * named options, and validates those options before anything is created. The validator uses the
 * injected file system to check that a given template exists, then checks the app ID and the
 * language code in that order. It returns the first failure it finds, so a bad template path hides
 * any later problem.
 */
using System;
using System.IO;
using CommandLine;
using Zenranix.CommandLine.Shared;
using Zenranix.Common;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Create
{
    [Verb("create-project", HelpText = "Create a new Zenranix project")]
    public class CreateProjectOptions : MxOptions
    {
        /// <summary>
        /// Positional argument 0 is optional; when it is null or empty the validator does no file
        /// check.
        /// </summary>
        [UsedImplicitly]
        [Value(0, MetaName = "template-mpk-file", HelpText = "Path to the template package.")]
        public string? TargetFile { get; set; }

        [UsedImplicitly]
        [Option("app-name", HelpText = "The name of the application.")]
        public string? AppName { get; set; }

        [UsedImplicitly]
        [Option("output-dir", HelpText = "Create the project in this directory.")]
        public string? OutputDir { get; set; }

        [UsedImplicitly]
        [Option("language-code", HelpText = "Set the language code of the project.")]
        public string? LanguageCode { get; set; }

        [UsedImplicitly]
        [Option("sprintr-app-id", HelpText = "Set the App ID of Sprintr project.")]
        public string? SprintrProjectID { get; set; }

        /// <summary>
        /// Left off on the command line, this stays false.
        /// </summary>
        [Option("use-mpr-format-v1", Default = false, HelpText = "Use the MPR storage format version 1")]
        public bool UseMprV1 { get; set; }

        protected override string UsageArguments => "[template-mpk-file]";
    }

    [Service]
    public class CreateProjectOptionsValidator : ICreateProjectOptionsValidator
    {
        public CreateProjectOptionsValidator(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Options that were not given (null) pass unchecked; each given option must pass its
        /// check, and the first check to fail decides the returned failure message.
        /// </summary>
        public Result Validate(CreateProjectOptions createProjectOptions)
        {
            if (!string.IsNullOrEmpty(createProjectOptions.TargetFile))
            {
                // GetFullPath resolves a relative path against the current directory, so the
                // existence check and the error message both use the absolute path.
                string targetFile = Path.GetFullPath(createProjectOptions.TargetFile);
                if (!_fileSystem.FileExists(targetFile))
                {
                    return Result.Failure(Localizations.NotI18n(
                        "The specified template file '" + targetFile + "' doesn't exist."));
                }
            }


            string? sprintrProjectID = createProjectOptions.SprintrProjectID;
            // Only null counts as absent, so an empty string passed as the app ID is parsed as a
            // GUID, fails, and is rejected.
            if (sprintrProjectID != null && !Guid.TryParse(sprintrProjectID, out var _))
            {
                return Result.Failure(Localizations.NotI18n("Please specify a valid app ID."));
            }

            string? languageCode = createProjectOptions.LanguageCode;

            // A code that Language.FromCode cannot resolve to a language (it returns null) is
            // rejected.
            if (languageCode != null && Language.FromCode(languageCode) == null)
            {
                return Result.Failure(Localizations.NotI18n("Please specify a valid language code, e.g. en_US or nl_NL"));
            }

            return Result.Success();
        }

        private readonly IFileSystem _fileSystem;
    }
}
