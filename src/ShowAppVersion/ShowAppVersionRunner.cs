/*
 * Prints either the application version or the based-on version of an MPR. Run validates the
 * options, allows the project folder, and loads the distribution settings once through the
 * database manager. It then uses the -b flag to decide which value to print, returning 0 or a
 * three-part exit code.
 */
using System;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.MelroDex.AppVersion;
using Zenranix.MelroDex.ExitCodes;

namespace Zenranix.MelroDex.ShowAppVersion {

    [Service]
    class ShowAppVersionRunner : AppVersionRunner, IShowAppVersionRunner {
        private readonly IDatabaseManager databaseManager;

        public ShowAppVersionRunner(ITerminal terminal, IDatabaseManager databaseManager) : base(terminal) {
            this.databaseManager = databaseManager;
        }

        public int Run(ShowAppVersionOptions options) {
            var result = options.Validate();
            if (result != 0) {
                return result;
            }

            // Everything after validation sits inside the try, so an unexpected exception is
            // printed and ends the run instead of propagating.
            try {
                ProjectUtils.AddProjectDirAsAllowedPath(options.FilePathToMpr);
                var appDistrSettingsResult = databaseManager
                    .Do(options.FilePathToMpr, GetApplicationDistributionSettings);
                if (appDistrSettingsResult.Failed) {
                    terminal.WriteLine("Project file " + options.FilePathToMpr + " was created with Zenranix version that doesn't support Solution versioning.");
                    return MxExitCodes.Get(MxExitCodes.ExecutionError, MxExitCodes.FirstParameter, MxExitCodes.MprTooOld);
                }

                var appDistrSettings = appDistrSettingsResult.Value;

                // With -b, the distributable flag is not consulted. A null, empty or whitespace
                // BasedOnVersion returns NotBasedOnASolution without printing anything.
                if (options.IsBasedOnVersion) {
                    //Asked to get app version from app mgr
                    if (string.IsNullOrWhiteSpace(appDistrSettings.BasedOnVersion)) {
                        //Zenranix/Gallery compatibility not currently introduced for this app
                        return MxExitCodes.Get(MxExitCodes.ExecutionError, MxExitCodes.FirstParameter, AppVersionExitCodes.NotBasedOnASolution);
                    }

                    //Gallery or Zenranix app
                    terminal.WriteLine(appDistrSettings.BasedOnVersion);
                    return 0;
                }

                // Without -b, a non-distributable app returns its code silently, with no message
                // written.
                if (!appDistrSettings.IsDistributable) {
                    // Distribution is not enabled for this app, not possible to retrieve version
                    return MxExitCodes.Get(MxExitCodes.ExecutionError, MxExitCodes.FirstParameter, AppVersionExitCodes.DistributionNotEnabled);
                }

                // The stored version is printed as is; no SemVer check happens on this path.
                terminal.WriteLine(appDistrSettings.Version);

                return 0;
            } catch (Exception e) {
                terminal.WriteLine(e);

                // This returns the bare ExecutionError category rather than a code combined with a
                // parameter position and a detail.
                return MxExitCodes.ExecutionError;
            }
        }
    }
}
