/*
 * Holds the command-line options shared by the app-version verbs. They take the MPR file as the
 * first positional argument, print help that explains the three-digit exit code scheme, and check
 * that the file exists. Subclasses add arguments, extend the usage text and layer on more
 * validation.
 */
using System;
using System.IO;
using CommandLine;
using Zenranix.Common;
using Zenranix.MelroDex.ExitCodes;

namespace Zenranix.MelroDex.ShowAppVersion {
    public abstract class AppVersionOptions : MxOptions, IAppVersionOptions {
        /// <summary>
        /// Positional index 0 is required; set-app-version adds its version at index 1.
        /// </summary>
        [Value(0, MetaName = "MPR-FILE", HelpText = "Input project (MPR file)", Required = true), UsedImplicitly]
        public string FilePathToMpr { get; set; }

        /// <summary>
        /// The help describes codes as XYZ: X is the error category, Y is the parameter position,
        /// and Z is the detail. For example, 124 means a validation error on the second parameter
        /// because the version is not SemVer.
        /// </summary>
        protected override void PrintExamples(Action<string> printLine, string version) {
            printLine("");
            printLine("This command works with Application Versions of a solution. It has common pattern for exit codes.");
            printLine("Exit codes consist of 3 digit XYZ:");
            printLine("X: ");
            printLine(" 1: Parameter validation error");
            printLine(" 2: Output related error");
            printLine(" 3: Errors related to the execution of the operation");
            printLine("");
            printLine("Y: The number of the parameter the error is related to (if applicable).");
            printLine("");
            printLine("Z: Error details:");
            printLine(" 1: File not found");
            printLine(" 2: Project too old");
            printLine(" 3: Distribution is not enabled");
            printLine(" 4: Version is not in SemVer format");
            printLine("");
            printLine("");
            printLine("Example: 124 means that:");
            printLine("1 Parameter is invalid");
            printLine("2 Error is related to the SECOND parameter");
            printLine("4 Version is in the wrong format");
            printLine("");
            printLine("Example: 313 means that:");
            printLine("3 Error during execution");
            printLine("1 Error is related to the FIRST parameter");
            printLine("3 Distribution is not enabled for the App");
        }

        protected override string UsageArguments { get { return "MPR-FILE"; } }

        /// <summary>
        /// Returns 0 when the file exists. Otherwise it prints a message and returns a code built
        /// from validation error, first parameter and file not found. File.Exists returns false
        /// rather than throwing for a null or malformed path.
        /// </summary>
        public virtual int Validate() {
            if (File.Exists(FilePathToMpr)) {
                return 0;
            }

            Console.WriteLine("Project file specified " + FilePathToMpr + " doesn't exist");
            return MxExitCodes.Get(MxExitCodes.InputValidationError, MxExitCodes.FirstParameter, MxExitCodes.FileNotFound);
        }
    }
}
