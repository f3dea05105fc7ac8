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
        var metadata = databaseManager.RetrieveMetadata(projectPath);
        return metadata.ProductVersion;
    }

    public DatabaseFormat GetDatabaseFormat(string projectFilePath)
    {
        var metadata = databaseManager.RetrieveMetadata(projectFilePath);
        return metadata.DatabaseFormat;
    }
}
