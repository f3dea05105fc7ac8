/*
 * Drives the translate command. It validates the options and paths, loads the App, and resolves
 * and checks the source language. It then hands the project to either the export or the import
 * operation and returns that operation's exit code. Validation failures return specific exit codes
 * before anything is loaded. A failed load returns 400, and any exception is reported and turned
 * into an execution error code.
 */
using System;
using System.IO;
using System.Linq;
using Zenranix.MelroDex.Convert;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation
{
    [Service]
    internal class TranslationRunner : ITranslationRunner
    {
        private readonly ITranslationImportOperation importer;
        private readonly ITranslationExportOperation exporter;
        private readonly IMprHandler mprHandler;
        private readonly IOutput output;
        private readonly IFileSystem fileSystem;

        public TranslationRunner(ITranslationImportOperation importer, ITranslationExportOperation exporter, IMprHandler mprHandler, IOutput output, IFileSystem fileSystem)
        {
            this.importer = importer;
            this.exporter = exporter;
            this.mprHandler = mprHandler;
            this.output = output;
            this.fileSystem = fileSystem;
        }

        public int Run(TranslationOptions options)
        {
            try
            {
                // Validation must run first because it fills in the full paths used below. It may
                // also default InputFileType to 'xlsx', which changes options.FileType.
                var result = ValidateOptions(options, out var mprFullPath, out var translationFullPath);
                if (result != 0) return result;

                fileSystem.AddAllowedPath(mprFullPath);
                fileSystem.AddAllowedPath(translationFullPath);

                output.Info($"Loading App '{mprFullPath}'.");
                var loadResult = mprHandler.TryLoadMpr(mprFullPath, options.ConvertAsNeeded);
                if (loadResult.Failed)
                {
                    output.Error($"Could not load the App '{mprFullPath}'.");
                    output.Error(loadResult.ErrorMessage);
                    return 400;
                }

                var project = loadResult.Value;
                project.RaiseStructureChanged(null);
                output.Info("App loaded.");

                // The source language can only be checked after loading, because the fallback
                // default and the list of valid codes come from the project settings.
                result = ValidateSourceLanguageCode(options, project, out var sourceLanguageCode);
                if (result != 0) return result;

                var marketplaceFilter = AppStoreModuleFilter.ExcludeMarketplaceModules;
                if (options.IncludeMarketplaceModules)
                {
                    marketplaceFilter = AppStoreModuleFilter.IncludeMarketplaceModules;
                }

                // Only export receives the marketplace filter, while options.Force is passed to
                // whichever operation runs.
                return options.Export
                    ? exporter.Export(project, options.FileType, translationFullPath, sourceLanguageCode, marketplaceFilter, options.Force)
                    : importer.Import(project, options.FileType, translationFullPath, sourceLanguageCode, options.Force);
            }
            catch (Exception ex)
            {
                // The message and stack trace go to Info, so they are written to standard output
                // rather than standard error.
                output.Error("An exception occurred. See below for the details.");
                output.Info(ex.Message);
                output.Info(ex.StackTrace);
            }
            // Reached only after an exception, because every path through the try block returns.
            return ExitCodes.MxExitCodes.ExecutionError;
        }

        private int ValidateOptions(TranslationOptions options, out string mprFullPath, out string translationFullPath)
        {
            // An empty path stays empty instead of being resolved, because Path.GetFullPath throws
            // on an empty string.
            mprFullPath = string.IsNullOrEmpty(options.FilePathToMpr) ? "" : Path.GetFullPath(options.FilePathToMpr);
            translationFullPath = string.IsNullOrEmpty(options.TranslationPath) ? "" : Path.GetFullPath(options.TranslationPath);

            if (!options.Import && !options.Export)
            {
                output.Error("Please specify import or export.");
                return ExitCodes.MxExitCodes.InvalidParameter;
            }

            if (options.Import && options.Export)
            {
                output.Error("Both import and export are specified, please choose one of both.");
                return ExitCodes.MxExitCodes.InvalidParameter;
            }

            fileSystem.AddAllowedPath(mprFullPath);
            if (!fileSystem.FileExists(mprFullPath))
            {
                output.Error($"Mpr file '{mprFullPath}' does not exist.");
                return ExitCodes.MxExitCodes.InputValidationError;
            }

            fileSystem.AddAllowedPath(translationFullPath);
            if (!fileSystem.DirectoryExists(options.TranslationPath))
            {
                output.Error($"Translation output / input path '{translationFullPath}' does not exist.");
                return ExitCodes.MxExitCodes.InputValidationError;
            }

            // None covers both a missing and an unparseable type. A given but unparseable value is
            // an error, while no value at all falls back to xlsx with a warning.
            if (options.FileType == TranslationFileType.None)
            {
                if (!string.IsNullOrEmpty(options.InputFileType))
                {
                    output.Error($"Unsupported format: {options.InputFileType}.");
                    return ExitCodes.MxExitCodes.InputValidationError;
                }
                // Setting InputFileType changes the computed FileType seen later by the export or
                // import call, so a missing -t becomes the xlsx type.
                options.InputFileType = "xlsx";
                output.Warning("No file type specified, defaulting to xlsx.");
            }

            return 0;
        }

        private int ValidateSourceLanguageCode(TranslationOptions options, IProject project, out string sourceLanguageCode)
        {
            // Validate source language
            sourceLanguageCode = options.SourceLanguageCode ?? project.Settings.LanguageSettings.DefaultLanguageCode;
            if (string.IsNullOrEmpty(sourceLanguageCode))
            {
                output.Error("Please specify the source language code, or set a default language for the App.");
                return ExitCodes.MxExitCodes.InvalidParameter;
            }

            // The code is checked in three steps: it must be present, known to Language.FromCode,
            // and among the project's configured languages. For example, a valid code not added to
            // the App fails only the last step.
            if (Language.FromCode(sourceLanguageCode) == null)
            {
                output.Error($"The specified language code is not supported: {sourceLanguageCode}.");
                return ExitCodes.MxExitCodes.InvalidParameter;
            }

            if (!project.Settings.LanguageSettings.GetLanguageCodes().Contains(sourceLanguageCode))
            {
                output.Error($"The specified language code is not a part of the project: {sourceLanguageCode}.");
                return ExitCodes.MxExitCodes.InvalidParameter;
            }

            return 0;
        }
    }
}
