/*
 * Exports a project's security overview (entity access, document access and module roles) as JSON
 * or Excel. Run checks the output target and allows the MPR and output paths on the file system.
 * It then loads the project and requires Production security. Three export passes fill one format
 * object, which is then printed as JSON or saved to the file.
 */
using System;
using System.IO;
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.WebUI.SecurityOverview;

namespace Zenranix.MelroDex.ExportSecurityOverview
{
    [Modeler.Utility.Service]
    public class ExportSecurityOverviewRunner : IExportSecurityOverviewRunner
    {
        private Translation.IOutput output;
        private Convert.IMprHandler mprHandler;
        private IFileSystem fileSystem;

        public ExportSecurityOverviewRunner(Translation.IOutput output, Convert.IMprHandler mprHandler, IFileSystem fileSystem)
        {
            this.output = output;
            this.mprHandler = mprHandler;
            this.fileSystem = fileSystem;
        }

        public int Run(ExportSecurityOverviewOptions options)
        {
            bool isTargetingConsole = string.IsNullOrEmpty(options.OutputFilePath);
            // Excel output cannot go to the console, so an xlsx export without an output path
            // returns OutputError (200) before anything is loaded.
            if (isTargetingConsole && options.ExportFormat == ExportFormatEnum.xlsx)
            {
                this.output.Error("'--output-file' has to be specified when exporting to 'xlsx'.");
                return ExitCodes.MxExitCodes.OutputError;
            }
            
            // Paths are made absolute before being allowed, so relative arguments resolve against
            // the current directory.
            string filePathToMpr = Path.GetFullPath(options.FilePathToMpr);
            this.fileSystem.AddAllowedPath(filePathToMpr);
            string filePathToOutput = "";
            if (!isTargetingConsole)
            {
                filePathToOutput = Path.GetFullPath(options.OutputFilePath);
                this.fileSystem.AddAllowedPath(filePathToOutput);
            }

            Result<IProject> loadResult = this.mprHandler.TryLoadMpr(filePathToMpr, true);
            if (loadResult.Failed)
            {
                this.output.Error("Could not load the App '" + filePathToMpr + "'.");
                this.output.Error(loadResult.ErrorMessage);
                // A load failure returns 400, the same value as MxExitCodes.VersionMismatch.
                return 400;
            }
            IProject project = loadResult.Value;
            // Any security level other than Production stops the export with 200.
            if (project.Security.SecurityLevel != Modeler.Projects.Security.SecurityLevel.Production)
            {
                this.output.Error("Security can only be exported for project that have their security level set to 'Production'.");
                return 200;
            }
            
            // Written to standard error so that JSON sent to standard output stays parseable.
            Console.Error.WriteLine("Generating security export to " + (isTargetingConsole ? "console" : filePathToOutput) + ".");

            // Each format value maps to its own IExportFormat instance, which the three export
            // calls below fill.
            IExportFormat exportFormat = options.ExportFormat switch
            {
                ExportFormatEnum.json => new JsonExportFormat(),
                ExportFormatEnum.xlsx => new ExcelExportFormat()
            };

            AppStoreModuleFilter appStoreModuleFilter =
                options.ExcludeAppStoreModule
                    ? AppStoreModuleFilter.IncludeOnlyCustomModules
                    : AppStoreModuleFilter.IncludeAllModules;
            
            // All three export calls write into the same export format object, so printing or
            // saving must come after all of them.
            SecurityReportExport securityReportExport = new SecurityReportExport(null, new SecurityReportService(project, appStoreModuleFilter), exportFormat);
            ConsoleProgressInfo consoleProgressInfo = new ConsoleProgressInfo(new Terminal());
            securityReportExport.ExportEntityAccessData(consoleProgressInfo);
            securityReportExport.ExportDocumentAccessData(consoleProgressInfo);
            securityReportExport.ExportModuleRoleData(consoleProgressInfo);
            
            // For JSON on the console, the accumulated root object is printed and the file step is
            // skipped.
            if (exportFormat is JsonExportFormat jsonExportFormat && isTargetingConsole)
            {
                Console.Write(jsonExportFormat.rootObject.ToString());
                return 0;
            }
            
            // Reached only with a non-JSON format and no output path; xlsx was already rejected at
            // the start.
            if (isTargetingConsole)
                return ExitCodes.MxExitCodes.OutputError;
            
            securityReportExport.SaveToFile(filePathToOutput);
            return 0;
        }
    }
}
