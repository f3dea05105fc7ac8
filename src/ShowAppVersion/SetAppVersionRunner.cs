/*
 * Sets the application version in an MPR's distribution settings. Run validates the options and
 * makes the project folder an allowed path. It then opens the project twice through the database
 * manager: once to read the distribution settings and confirm the app is distributable, and once
 * to write the new version and save the settings. Each failure becomes its own three-part exit
 * code.
 */
using System;
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.MelroDex.AppVersion;
using Zenranix.MelroDex.ExitCodes;

namespace Zenranix.MelroDex.ShowAppVersion {
    [Service]
    class SetAppVersionRunner : AppVersionRunner, ISetAppVersionRunner {
        private IDatabaseManager databaseManager;

        public SetAppVersionRunner(ITerminal terminal, IDatabaseManager databaseManager) : base(terminal) {
            this.databaseManager = databaseManager;
        }

        /// <summary>
        /// Validation comes first, so the database is never opened for a missing file or a
        /// malformed version.
        /// </summary>
        public int Run(SetAppVersionOptions options) {
            var result = options.Validate();
            if (result != 0) {
                return result;
            }
            // The project folder must be allowed before databaseManager.Do opens the file.
            ProjectUtils.AddProjectDirAsAllowedPath(options.FilePathToMpr);
            var appDistrSettings = databaseManager
                .Do(options.FilePathToMpr, GetApplicationDistributionSettings);
            // Any failure to load the settings is reported as an MPR that is too old, whatever the
            // underlying exception.
            if (appDistrSettings.Failed) {
                terminal.WriteLine("Project file " + options.FilePathToMpr + " was created with Zenranix version that doesn't support Solution versioning.");
                return MxExitCodes.Get(MxExitCodes.ExecutionError, MxExitCodes.FirstParameter, MxExitCodes.MprTooOld);
            }

            if (!appDistrSettings.Value.IsDistributable) {
                // You cannot set version if this app is not distributable.
                terminal.WriteLine("Distribution is not enabled for this app.");
                return MxExitCodes.Get(MxExitCodes.ExecutionError, MxExitCodes.FirstParameter, AppVersionExitCodes.DistributionNotEnabled);
            }

            // This second session reloads the project from disk; the distributable check from the
            // first session is not repeated here.
            var modifyResult = databaseManager.Do(options.FilePathToMpr, db => SetApplicationVersion(db, options.Version));
            if (modifyResult.Failed) {
                return MxExitCodes.Get(MxExitCodes.OutputError, MxExitCodes.FirstParameter, AppVersionExitCodes.CannotSaveOutputFile);
            }

            terminal.WriteLine("Solution Version is set to " + options.Version + " for app " + options.FilePathToMpr);

            return 0;
        }

        /// <summary>
        /// Loads the project, assigns the version, and saves only the settings object. An exception
        /// is printed and returned as a failure, which Run maps to an output error.
        /// </summary>
        private Result SetApplicationVersion(IDatabase db, string version) {
            try {
                var project = db.Load<Project>(new ConsoleProgressInfo(terminal), true);

                project.Settings.DistributionSettings.Version = version;

                db.Save(project.Settings);

                return Result.Success();
            } catch (Exception e) {
                terminal.WriteLine(e);

                return Result.Failure(e);
            }
        }
    }
}
