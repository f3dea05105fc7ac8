/*
 * Defines the options for the set-app-version verb. It adds the required version as the second
 * positional argument, extends the usage and help text, and adds a SemVer check on top of the base
 * check that the file exists.
 */
using System;
using CommandLine;
using Zenranix.Common;
using Zenranix.MelroDex.AppVersion;
using Zenranix.MelroDex.ExitCodes;
using Zenranix.Modeler.Packages;

namespace Zenranix.MelroDex.ShowAppVersion {
    [Verb("set-app-version", false, HelpText = "Sets the Application Version of the app")]
    public class SetAppVersionOptions : AppVersionOptions, IMxOptions {
        [Value(1, MetaName = "VERSION", HelpText = "Version to set as Application version", Required = true), UsedImplicitly]
        public string Version { get; set; }

        protected override string SpecificHelpText { get { return "Sets the Application Version of a distributable application"; } }

        protected override string UsageArguments { get { return base.UsageArguments + " VERSION"; } }

        /// <summary>
        /// The file check runs first and its nonzero code is returned unchanged. With a missing
        /// file and a malformed version, only the file-not-found code comes back.
        /// </summary>
        public override int Validate() {
            var result = base.Validate();
            if (result != 0) {
                return result;
            }

            // Passing this check lets the runner write the version without checking it again.
            if (!SemVerUtil.IsSemVerFormat(Version)) {
                Console.WriteLine("Version " + Version + " not in the correct format.");
                return MxExitCodes.Get(MxExitCodes.InputValidationError, MxExitCodes.SecondParameter, AppVersionExitCodes.VersionFormatInvalid);
            }


            return 0;
        }

        /// <summary>
        /// Pairs each exit code with its help description; the parameter position 2 here matches
        /// VERSION at positional index 1.
        /// </summary>
        protected override void PrintReturnCodes(Action<int, string> printLine) {
            printLine(MxExitCodes.Ok, "Ok");
            printLine(MxExitCodes.Get(MxExitCodes.ExecutionError, MxExitCodes.FirstParameter, AppVersionExitCodes.DistributionNotEnabled), "Distribution as a solution is not enabled for the app");
            printLine(MxExitCodes.Get(MxExitCodes.InputValidationError, MxExitCodes.SecondParameter, AppVersionExitCodes.VersionFormatInvalid), "Version is not in SemVer format");
        }
    }
}
