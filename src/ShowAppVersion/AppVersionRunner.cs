/*
 * Serves as the base for app-version runners: it holds the terminal and reads a project's
 * distribution settings from an open database, turning any load exception into a failed Result
 * instead of letting it propagate.
 */
using System;
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.ShowAppVersion {
    abstract class AppVersionRunner {
        protected readonly ITerminal terminal;

        protected AppVersionRunner(ITerminal terminal) {
            this.terminal = terminal;
        }

        /// <summary>
        /// The exception is printed to the terminal and then wrapped. The Set and Show runners
        /// report any such failure as a project too old for solution versioning, whatever the real
        /// cause.
        /// </summary>
        protected Result<IDistributionSettings> GetApplicationDistributionSettings(IDatabase db) {
            try {
                var project = db.Load<Project>(new ConsoleProgressInfo(terminal), true);

                return Result.Success<IDistributionSettings>(project.Settings.DistributionSettings);
            } catch (Exception e) {
                terminal.WriteLine(e);
                return Result.Failure<IDistributionSettings>(e);
            }
        }
    }
}
