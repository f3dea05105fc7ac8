/*
 * Checks that the base and mine project files carry product versions the modeler version provider
 * accepts. Base is checked first, and its failure is returned without reading mine. A success
 * result is returned only when both pass, and no third file is checked.
 */
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Versioning;

namespace Zenranix.MelroDex.Merge
{
    [Service]
    public class VersionChecker : IVersionChecker
    {
        private readonly IModelerVersionProvider modelerVersionProvider;
        private readonly IDatabaseManager databaseManager;

        public VersionChecker(IModelerVersionProvider modelerVersionProvider, IDatabaseManager databaseManager)
        {
            this.modelerVersionProvider = modelerVersionProvider;
            this.databaseManager = databaseManager;
        }

        public Result CheckVersion(string baseProjectPath, string mineProjectPath)
        {
            var baseVersion = GetVersion(baseProjectPath);
            var baseVersionCheckResult = modelerVersionProvider.CheckProjectVersion(baseVersion);

            if (baseVersionCheckResult.Failed)
            {
                return baseVersionCheckResult;
            }

            var mineVersion = GetVersion(mineProjectPath);
            var mineVersionCheckResult = modelerVersionProvider.CheckProjectVersion(mineVersion);

            if (mineVersionCheckResult.Failed)
            {
                return mineVersionCheckResult;
            }

            return Result.Success();
        }

        /// <summary>
        /// Reads only the ProductVersion field from the metadata the database manager retrieves for
        /// the given path.
        /// </summary>
        private string GetVersion(string projectPath)
        {
            return databaseManager.RetrieveMetadata(projectPath).ProductVersion;
        }
    }
}
