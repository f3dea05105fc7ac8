/*
 * Declares the 'dump-mpr' verb, which exports a project's units as JSON. It takes one required
 * positional MPR path, comma-separated unit-type and module-name filters, two exclusion flags and
 * an optional output file. It also adds the JSON exporter's own codes to the printed list of
 * return codes.
 */
using System;
using CommandLine;
using Zenranix.Common;

namespace Zenranix.MelroDex.ExportJson
{
    [Verb("dump-mpr", false, HelpText = "Export a model as JSON data")]
    public class ExportJsonOptions : MxOptions
    {
        [UsedImplicitly, Value(index: 0, MetaName = "TARGET-FILE", HelpText = "Project MPR file", Hidden = false, Required = true)]
        public string TargetFile { get; set; }

        /// <summary>
        /// Each entry must match a qualified type name known to the type cache, or the run fails
        /// with INVALID_UNIT_TYPES.
        /// </summary>
        [UsedImplicitly, Option("unit-type", HelpText = "Filter the output on unit type. To filter on multiple unit types, use a comma as a separator (e.g. --unit-type='DomainModels$DomainModel,Microflows$Microflow')")]
        public string UnitTypes { get; set; }

        [UsedImplicitly, Option("module-names", HelpText = "Filter the output by module names. To filter on multiple modules, use a comma as a separator (e.g. --module-names='MyFirstModule,MySecondModule')") ]
        public string ModuleNames { get; set; }
        
        /// <summary>
        /// Both exclusion flags default to false, so the system module and protected modules are
        /// included unless excluded here.
        /// </summary>
        [UsedImplicitly, Option("exclude-system-module", HelpText = "Exclude the system module from the JSON export")]
        public bool ExcludeSystemModule { get; set; }

        [UsedImplicitly, Option("exclude-protected-modules", HelpText = "Exclude protected modules from the JSON export")]
        public bool ExcludeProtectedModules { get; set; }

        /// <summary>
        /// When empty, the JSON goes to standard output instead.
        /// </summary>
        [UsedImplicitly, Option("output-file", HelpText = "Save results to a JSON file at the given file path.")]
        public string OutputFilePath { get; set; }

        protected override void PrintReturnCodes(Action<int, string?> printLine)
        {
            // Base codes are printed first, so the exporter's codes appear after them.
            base.PrintReturnCodes(printLine);

            printLine(JsonExporterResultCodes.WRONG_PROJECT_FILE, "Wrong project file provided");
            printLine(JsonExporterResultCodes.INVALID_UNIT_TYPES, "Invalid unit type(s)");
            printLine(JsonExporterResultCodes.UNKNOWN_EXPORT_ERROR, "Unknown JSON export error");
            printLine(JsonExporterResultCodes.UNSUPPORTED_VERSION, "Project is in different Zenranix version");
        }
        
        protected override string? UsageArguments => "TARGET-FILE";
    }
}
