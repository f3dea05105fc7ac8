// Stand-in for Zenranix Studio Pro's modeler: opening, converting and saving a new app's project file
// (Zenranix.Modeler.ProjectHandling.Creators). It reports to a strategy and asks an error handler on failures.
using Zenranix.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Operations;
using Zenranix.Modeler.ProjectHandling.ErrorHandlers;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Projects.Conversions;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.Utility.Versioning;

namespace Zenranix.Modeler.ProjectHandling
{
    /// <summary>The outcome of loading a project: the project, or the exception that stopped it.</summary>
    public record ProjectLoadResult(IProject Project, Exception Exception);
}

namespace Zenranix.Modeler.ProjectHandling.Creators
{
    using Zenranix.Modeler.ProjectHandling;

    public enum ProcessProjectStatus
    {
        Success,
        Failed
    }

    /// <summary>Where a new app goes: its folder and its project file.</summary>
    public class CreateProjectConfig
    {
        public CreateProjectConfig(string projectName, string outputFolder)
        {
            ProjectDirectory = Path.GetFullPath(outputFolder);
            ProjectFilePath = Path.Combine(ProjectDirectory, projectName + ".mpr");
        }

        public string ProjectDirectory { get; }
        public string ProjectFilePath { get; }
    }

    /// <summary>How the initializer reports and what it asks (console, dialogs, ...).</summary>
    public interface IProjectFileInitializerStrategy
    {
        void ReportError(string message, Exception? exception = null);
        void ReportInfo(string message);
        bool GetDebugLogEnabled();
        Result TryRestoreProjectFile(string? projectFilePath);
        bool TryBackupProjectFile(string? projectFilePath);
    }

    public interface IProjectFileInitializer
    {
        ProcessProjectStatus CheckProjectVersion(string projectFilePath, bool updateNotifications, out Metadata metadata);
        ProcessProjectStatus LoadProject(string projectFilePath, IProgressInfo info, out ProjectLoadResult loadResult);
        bool ConvertAndSaveProject(IProgressInfo info, IProject project, string projectFilePath, DatabaseFormat format,
            Option<string> languageCode, Option<string> sprintrProjectID);
    }

    [Service]
    public class ProjectFileInitializer : IProjectFileInitializer
    {
        private readonly IProjectFileInitializerStrategy strategy;
        private readonly IOpenProjectErrorHandler errorHandler;
        private readonly IMetadataRetriever metadataRetriever;
        private readonly IDatabaseManager databaseManager;
        private readonly IModelerVersionProvider versionProvider;
        private readonly IProjectSaver projectSaver;

        public ProjectFileInitializer(IProjectFileInitializerStrategy strategy, IOpenProjectErrorHandler errorHandler,
            IMetadataRetriever metadataRetriever, IDatabaseManager databaseManager, IModelerVersionProvider versionProvider,
            IProjectSaver projectSaver)
        {
            this.strategy = strategy;
            this.errorHandler = errorHandler;
            this.metadataRetriever = metadataRetriever;
            this.databaseManager = databaseManager;
            this.versionProvider = versionProvider;
            this.projectSaver = projectSaver;
        }

        public ProcessProjectStatus CheckProjectVersion(string projectFilePath, bool updateNotifications, out Metadata metadata)
        {
            var retrieved = metadataRetriever.RetrieveMetadata(projectFilePath);
            metadata = retrieved.Failed ? null : retrieved.Value;
            var check = retrieved.Failed ? retrieved : versionProvider.CheckProjectVersion(metadata.ProductVersion);
            if (!check.Failed)
            {
                return ProcessProjectStatus.Success;
            }
            var exception = check.Exception ?? new InvalidDataException(check.ErrorMessage);
            if (errorHandler.TryProcessCheckProjectVersionErrors(exception, projectFilePath, out var tryAgain) && tryAgain)
            {
                return CheckProjectVersion(projectFilePath, updateNotifications, out metadata);
            }
            strategy.ReportError(check.ErrorMessage, strategy.GetDebugLogEnabled() ? exception : null);
            return ProcessProjectStatus.Failed;
        }

        public ProcessProjectStatus LoadProject(string projectFilePath, IProgressInfo info, out ProjectLoadResult loadResult)
        {
            try
            {
                loadResult = new ProjectLoadResult(databaseManager.Do(projectFilePath, db => db.Load<Project>(info)), null);
                return ProcessProjectStatus.Success;
            }
            catch (Exception e)
            {
                loadResult = new ProjectLoadResult(null, e);
                if (errorHandler.TryProcessLoadProjectErrors(e, projectFilePath, out var tryAgain) && tryAgain)
                {
                    return LoadProject(projectFilePath, info, out loadResult);
                }
                strategy.ReportError($"Could not load the project '{projectFilePath}': {e.Message}", strategy.GetDebugLogEnabled() ? e : null);
                return ProcessProjectStatus.Failed;
            }
        }

        public bool ConvertAndSaveProject(IProgressInfo info, IProject project, string projectFilePath, DatabaseFormat format,
            Option<string> languageCode, Option<string> sprintrProjectID)
        {
            var p = (Project)project;
            if (p.ConversionNeeded())
            {
                if (!strategy.TryBackupProjectFile(projectFilePath) || !p.ConvertProject(projectFilePath, ConversionMode.ToLatest))
                {
                    strategy.ReportError($"The project '{projectFilePath}' could not be converted.");
                    return false;
                }
                strategy.ReportInfo($"Converted the project to version {p.ProductVersion}.");
            }
            if (languageCode.HasValue)
            {
                SetDefaultLanguage(p.Settings.LanguageSettings, languageCode.Value);
            }
            if (sprintrProjectID.HasValue)
            {
                p.SprintrProjectId = sprintrProjectID.Value;
            }
            var saved = projectSaver.SaveProject(project, projectFilePath, format, progress: info);
            if (saved.Failed)
            {
                strategy.ReportError($"The project could not be saved as '{projectFilePath}': {saved.ErrorMessage}", saved.Exception);
                var restored = strategy.TryRestoreProjectFile(projectFilePath);
                if (restored.Failed)
                {
                    strategy.ReportError(restored.ErrorMessage);
                }
                return false;
            }
            return true;
        }

        private static void SetDefaultLanguage(LanguageSettings languageSettings, string code)
        {
            if (!languageSettings.GetLanguageCodes().Contains(code))
            {
                var language = StorageObject.Create<StorageObject>("Texts$Language");
                language.Set("Code", code);
                languageSettings.AddToList("Languages", language);
            }
            languageSettings.DefaultLanguageCode = code;
        }
    }
}
