/*
 * Declares the export-security-overview command for the CommandLine parser. It takes a required -t
 * export format, an optional -e flag that leaves marketplace modules out, an optional -o output
 * path, and the project MPR path as the first positional value. The parser writes each value
 * through a property setter into a private backing field, and the getters return it unchanged.
 */
using CommandLine;
using Zenranix.Common;

namespace Zenranix.MelroDex.ExportSecurityOverview
{
    [Verb("export-security-overview", HelpText = "Export the security overview", Hidden = false)]
    public class ExportSecurityOverviewOptions : MxOptions
    {
        private ExportFormatEnum exportFormat;
        private bool excludeAppStoreModule;
        private string? outputFilePath;
        private string filePathToMpr;
        
        [Option('t', "export-format", Required = true, HelpText = "Specify the file type to use: 'json' or 'xlsx'.")]
        public ExportFormatEnum ExportFormat
        {
            get => exportFormat;

            [UsedImplicitly] set => exportFormat = value;
        }

        [Option('e', "exclude-appstore", Required = false, HelpText = "Exclude entities and documents from marketplace modules from the export.")]
        public bool ExcludeAppStoreModule
        {
            get => excludeAppStoreModule;

            [UsedImplicitly] set => excludeAppStoreModule = value;
        }
        
        [Option('o', "output-file", Required = false, HelpText = "Specify the file to write the export to.")]
        public string? OutputFilePath
        {
            get => outputFilePath;
            
            [UsedImplicitly] set => outputFilePath = value;
        }

        [Value(0, HelpText = "Project (MPR file)", MetaName = "PROJECT", Required = true)]
        public string FilePathToMpr 
        {
            get => filePathToMpr;
            
            [UsedImplicitly] set => filePathToMpr = value;
        }

        /// <summary>
        /// Argument synopsis for this verb; keep it in step with the option letters and the PROJECT
        /// value above whenever either changes.
        /// </summary>
        protected override string UsageArguments => "-t [json|xlsx] [--exclude-appstore] [-o OUTPUT_FILE_PATH] PROJECT";
    }
}
