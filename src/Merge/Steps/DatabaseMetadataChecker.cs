/*
 * Reads a project file's metadata through the database manager and returns either its stored
 * product version or its database format. Each method calls RetrieveMetadata on its own, so asking
 * for both retrieves the metadata twice.
 */
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Merge.Steps;

[Service]
public class DatabaseMetadataChecker : IDatabaseMetadataChecker
{
    private readonly IDatabaseManager databaseManager;

    public DatabaseMetadataChecker(IDatabaseManager databaseManager)
    {
        this.databaseManager = databaseManager;
    }

    public string GetVersion(string projectPath)
    {
        return databaseManager.RetrieveMetadata(projectPath).ProductVersion;
    }

    public DatabaseFormat GetDatabaseFormat(string projectFilePath)
    {
        return databaseManager.RetrieveMetadata(projectFilePath).DatabaseFormat;
    }
}
