/*
 * Contract for project files by path: version checks from a path or from Metadata, loading
 * directly or as a Result, and saving in a chosen database format.
 */
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Convert
{
    public interface IMprHandler
    {
        string CheckMprVersion(Metadata metadata);
        string CheckMprVersion(string mprFilePath);
        Metadata GetMprMetadata(string mprFilePath);
        IProject LoadMpr(string mprFilePath);
        Result<IProject> TryLoadMpr(string mprFilePath, bool acceptConversion = true);
        void SaveMpr(IProject project, string mprFilePath, Modeler.Storage.DatabaseFormat databaseFormat = Modeler.Storage.DatabaseFormat.V2);
    }
}
