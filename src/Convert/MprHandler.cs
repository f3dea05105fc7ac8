/*
 * Reads, version-checks, loads and saves mpr project files. A version check retrieves the file's
 * metadata and asks the modeler version provider whether its product version is accepted; failed
 * retrievals and rejected versions become InvalidOperationException. Loading opens the file
 * through the database manager, converts the project to the latest version, makes it the project
 * manager's current project and postprocesses it. Saving runs the project saver while the file's
 * directory is allowed by the file system.
 */
namespace Zenranix.MelroDex.Convert;

using System;
using System.IO;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Main;
using Zenranix.Modeler.Operations;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Projects.Conversions;
using Zenranix.Modeler.Projects.Postprocessing;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Versioning;

[Service]
internal class MprHandler : IMprHandler
{
    private readonly IProjectSaver projectSaver;
    private readonly IModelerVersionProvider modelerVersionProvider;
    private readonly IFileSystem fileSystem;
    private readonly IMetadataRetriever metadataRetriever;
    private readonly IProjectManager projectManager;
    private readonly IDatabaseManager databaseManager;

    public MprHandler(
        IProjectSaver projectSaver,
        IModelerVersionProvider modelerVersionProvider,
        IFileSystem fileSystem,
        IMetadataRetriever metadataRetriever,
        IProjectManager projectManager,
        IDatabaseManager databaseManager)
    {
        this.projectSaver = projectSaver;
        this.modelerVersionProvider = modelerVersionProvider;
        this.fileSystem = fileSystem;
        this.metadataRetriever = metadataRetriever;
        this.projectManager = projectManager;
        this.databaseManager = databaseManager;
    }

    public string CheckMprVersion(string mprFilePath)
    {
        var metadataRetrievalResult = this.metadataRetriever.RetrieveMetadata(mprFilePath);
        if (metadataRetrievalResult.Failed)
        {
            // The retriever's message and its underlying exception are carried along, so callers
            // see the original cause.
            throw new InvalidOperationException(metadataRetrievalResult.ErrorMessage, metadataRetrievalResult.Exception);
        }

        return this.CheckMprVersion(metadataRetrievalResult.Value);
    }

    public string CheckMprVersion(Metadata? metadata)
    {
        // Null metadata throws ArgumentNullException before any version check.
        ArgumentNullException.ThrowIfNull(metadata, nameof(metadata));

        var productVersion = metadata.ProductVersion;
        if (this.modelerVersionProvider.CheckProjectVersion(productVersion).Failed)
        {
            throw new InvalidOperationException($"The version '{productVersion}' of the mpr file is not supported.");
        }

        // When the check passes, the version string is returned as read from the metadata.
        return productVersion;
    }

    public Metadata GetMprMetadata(string mprFilePath)
    {
        var metadataRetrievalResult = this.metadataRetriever.RetrieveMetadata(mprFilePath);
        if (metadataRetrievalResult.Failed)
        {
            throw new InvalidOperationException(metadataRetrievalResult.ErrorMessage, metadataRetrievalResult.Exception);
        }

        return metadataRetrievalResult.Value;
    }

    public IProject LoadMpr(string mprFilePath)
    {
        // Calls with the default, so a project that needs conversion is converted.
        return this.TryLoadMpr(mprFilePath).Value;
    }

    public Result<IProject> TryLoadMpr(string mprFilePath, bool acceptConversion = true)
    {
        // The project directory is registered as allowed before the database is opened.
        ProjectUtils.AddProjectDirAsAllowedPath(mprFilePath);

        Project project;
        try
        {
            project = this.databaseManager.Do(mprFilePath, db =>
            {
                return db.Load<Project>();
            });
        }
        catch (Exception e) when (e is IOException or InvalidDataException or Microsoft.Data.Sqlite.SqliteException)
        {
            return Result.Failure<IProject>(e);
        }

        // With acceptConversion false, an outdated project is reported as a failure before
        // conversion is attempted.
        if (project.ConversionNeeded() && !acceptConversion)
        {
            return Result.Failure<IProject>("Conversion needed, but not allowed");
        }

        // Runs for every loaded project, including ones that need no conversion. A false result
        // throws instead of returning a failure.
        if (!project.ConvertProject(mprFilePath, ConversionMode.ToLatest))
        {
            throw new InvalidOperationException("The project could not be converted");
        }

        // Set before postprocessing, so the project is already current when the postprocessor
        // runs.
        this.projectManager.Project = project;

        Postprocessor.PostprocessProjectStatic(project);

        return project;
    }

    public void SaveMpr(IProject project, string mprFilePath, DatabaseFormat databaseFormat = DatabaseFormat.Binary)
    {
        var projectDir = ObjectUtil.ThrowIfNull(Path.GetDirectoryName(mprFilePath));
        // The directory of the target file is the path allowed during the save, and a failed save
        // result is rethrown as InvalidOperationException.
        this.fileSystem.WithAllowedPath(projectDir, () =>
        {
            var result = this.projectSaver.SaveProject(project, mprFilePath, databaseFormat);
            if (result.Failed)
            {
                throw new InvalidOperationException(result.ErrorMessage, result.Exception);
            }
        });
    }
}
