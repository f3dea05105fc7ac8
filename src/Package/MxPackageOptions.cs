/*
 * Serves as the shared base for package-export commands. It carries the required MPR path and an
 * optional output directory, which PackageExporter reads through IPackageOptions. It also adds the
 * exporter's result codes to the help listing of return codes.
 */
using System;
using CommandLine;
using Zenranix.Common;

namespace Zenranix.MelroDex.Package;

public abstract class MxPackageOptions : MxOptions, IPackageOptions
{
    [UsedImplicitly]
    [Value(0, MetaName = "TARGET-FILE", HelpText = "Project MPR file", Required = true)]
    public string TargetFile { get; set; }

    /// <summary>
    /// When this is left empty, ProjectUtils.GetOutputFolder in PackageExporter decides the folder,
    /// and export returns code 2 if none results.
    /// </summary>
    [UsedImplicitly]
    [Option('d', "package-dir", HelpText = "Export module package to this directory", Required = false)]
    public string PackageDir { get; set; }

    protected override void PrintReturnCodes(Action<int, string> printLine)
    {
        // The base return codes are listed first, then the package-specific ones.
        base.PrintReturnCodes(printLine);
            printLine(PackageExporterResultCodes.WRONG_PROJECT_FILE, "Wrong project file provided");
        printLine(PackageExporterResultCodes.OUTPUT_FOLDER_NOT_DETERMINED, "Output folder not determined");
        printLine(PackageExporterResultCodes.UNKNOWN_EXPORT_ERROR, "Unknown package export error");
    }

    protected override string UsageArguments => "TARGET-FILE";
}
