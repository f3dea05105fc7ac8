/*
 * Reads a project file's metadata: its version string and its database storage format, each looked
 * up by path.
 */
using Zenranix.Modeler.Storage;

namespace Zenranix.MelroDex.Merge.Interfaces
{
    public interface IDatabaseMetadataChecker
    {
        string GetVersion(string projectPath);
        DatabaseFormat GetDatabaseFormat(string projectFilePath);
    }
}
