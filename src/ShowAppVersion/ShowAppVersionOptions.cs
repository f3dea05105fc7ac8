/*
 * Defines the options for the show-app-version verb: a -b/--based-on flag chooses between printing
 * the app's own version and the version of the solution it is based on, and help lists the exit
 * codes.
 */
using System;
using CommandLine;
using Zenranix.Common;
using Zenranix.Modeler.Utility;
using Zenranix.MelroDex.AppVersion;
using Zenranix.MelroDex.ExitCodes;

namespace Zenranix.MelroDex.ShowAppVersion {
    [Verb("show-app-version", false, HelpText = "Show the Application Version of the app")]
    public class ShowAppVersionOptions : AppVersionOptions {
        /// <summary>
        /// The flag is false unless -b or --based-on is given.
        /// </summary>
        [Option('b', "based-on", HelpText = "Show the version of the mxsolution package the app is based on"), UsedImplicitly]
        public bool IsBasedOnVersion { get; set; }

        /// <summary>
        /// Validation is inherited unchanged, so only the file's existence is checked.
        /// </summary>
        protected override string UsageArguments { get { return base.UsageArguments + " [-b]"; } }

        protected override string SpecificHelpText { get { return "Show the Application Version of a distributable application"; } }

        /// <summary>
        /// The two error codes tell the paths apart: NotBasedOnASolution can only come with -b, and
        /// DistributionNotEnabled only without it.
        /// </summary>
        protected override void PrintReturnCodes(Action<int, string> printLine) {
            printLine(MxExitCodes.Ok, "Ok");

            printLine(MxExitCodes.Get(MxExitCodes.ExecutionError, MxExitCodes.FirstParameter, AppVersionExitCodes.NotBasedOnASolution), "-b was specified but the app is not based on a solution");
            printLine(MxExitCodes.Get(MxExitCodes.ExecutionError, MxExitCodes.FirstParameter, AppVersionExitCodes.DistributionNotEnabled), "-b was not specified but Distribution as a solution is not enabled for the app");
        }
    }
}
