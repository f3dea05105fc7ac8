/*
 * Declares the module-import command's arguments and its help text, along with a context object
 * that groups a project, a module, an opened zip file and a modeler package. The help text
 * documents the exit-code scheme the command uses. The context owns the zip file, and disposing
 * the context releases it.
 */
using CommandLine;
using Ionic.Zip;
using Zenranix.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Utility;
using System;
using System.Text;

namespace Zenranix.MelroDex.ModuleImport
{
    #region Options
    [Verb("module-import", HelpText = "Import module package into passed .mpr file")]
    public class ModuleImportOptions : IMxOptions
    {
        [UsedImplicitly]
        [Value(0, Required = true, MetaName = "MPK_PATH", HelpText = "Module package path (MPK file)")]
        public string FilePathToMpk { get; set; }

        [UsedImplicitly]
        [Value(1, Required = true, MetaName = "MPR_PATH", HelpText = "Project path (MPR file)")]
        public string FilePathToMpr { get; set; }

        /// <summary>
        /// The optionsDescription and versionText parameters are not used; the text is the usage
        /// line followed by a fixed exit-code legend.
        /// </summary>
        public string GetSpecificHelp(string optionsDescription, string versionText)
        {
            var sb = new StringBuilder();
            sb.AppendLine(GetUsage());
            sb.AppendLine("The commands return 0 in case of success.");
            sb.AppendLine();
            // The three digits are read independently. For example, 314 means an error in
            // executing the operation (X=3), related to parameter 1, MPK_PATH (Y=1), because the
            // module was not found in the package (Z=4).
            sb.AppendLine("In case of errors, the exit code consists of three digits XYZ:");
            sb.AppendLine();
            sb.AppendLine("X determines the error type:");
            sb.AppendLine("1 – parameter validation error");
            sb.AppendLine("2 – output-related error");
            sb.AppendLine("3 – errors related to the execution of the operation");
            sb.AppendLine();
            sb.AppendLine("Y is the number of the parameter the error is related to");
            sb.AppendLine();
            sb.AppendLine("Z determines error details:");
            sb.AppendLine("1 - Module you are trying to import is protected and cannot be imported.");
            sb.AppendLine("2 - Module you are trying to import is Theme module and cannot be imported.");
            sb.AppendLine("3 - Project already contains a module with the name of an importing module. Thus the module can't be imported.");
            sb.AppendLine("4 - Module is not found in the MPK package");
            sb.AppendLine("5 - Project Version is not supported by the current version of Mx.exe");
            sb.AppendLine("6 - Project can't be loaded");
            sb.AppendLine("7 - Module can't be loaded");
            sb.AppendLine("8 - Import of a module failed. Result project can't be saved.");

            return sb.ToString();
        }

        public string GetUsage()
        {
            return "Usage: mx module-import MPK_PATH MPR_PATH";
        }
    }
    #endregion

    /// <summary>
    /// Holds everything needed during one import so that a single using block can release the
    /// opened package archive.
    /// </summary>
    internal class ModuleImportContext : IDisposable
    {
        public IProject Project { get; set; }
        public IModule Module { get; set; }
        public ZipFile ZipFile { get; set; }
        public ModelerPackage ModulePackage { get; set; }

        /// <summary>
        /// Only ZipFile is disposed, and nothing happens if it was never set; the project and the
        /// package are left to their owners.
        /// </summary>
        public void Dispose() => ZipFile?.Dispose();
    }
}
