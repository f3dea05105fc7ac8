/*
 * Defines the command-line options for exporting a single module as a package. It adds them on top
 * of the shared MxPackageOptions. The module name is a required positional value, and three
 * optional switches narrow which files go in. The class also extends the usage line with
 * MODULE-NAME and adds an invalid-module-name return code to the inherited list.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using CommandLine;
using Zenranix.Common;

namespace Zenranix.MelroDex.Package.Module;

[SuppressMessage(
    "ReSharper",
    "UnusedAutoPropertyAccessor.Global",
    Justification = "Used by CommandLineParser"
)]
[Verb("create-module-package", HelpText = "Export a module package")]
public class CreateModulePackageOptions : MxPackageOptions
{
    /// <summary>
    /// Positional value at index 1. The null-forgiving default is safe only because Required makes
    /// the parser assign it before the options are used.
    /// </summary>
    [Value(
        1,
        Required = true,
        MetaName = "MODULE-NAME",
        HelpText = "Module name",
        Hidden = false
    )]
    [UsedImplicitly]
    public string ModuleName { get; set; } = null!;

    [Option('l',
        "filter-required-libs",
        Required = false,
        Hidden = false,
        HelpText = "Includes all files except the userlibs that don't have an accompanying `.[ModuleName].RequiredLib` file"
    )]
    [UsedImplicitly]
    public bool FilterRequiredLibs { get; set; }

    /// <summary>
    /// The parser converts the option text into a Regex, and the property stays null when the
    /// switch is absent.
    /// </summary>
    [Option('e',
        "exclude-files",
        Required = false,
        Hidden = false,
        HelpText = "Exclude all files that match the given regular expression"
    )]
    [UsedImplicitly]
    public Regex? FileExclusionFilter { get; set; }

    [Option('m',
        "exclude-managed-dependencies",
        Required = false,
        Hidden = false,
        HelpText = "Exclude managed dependencies in the module package"
    )]
    [UsedImplicitly]
    public bool ExcludeManagedDependencies { get; set; }

    /// <summary>
    /// The base usage text comes first, so MODULE-NAME is shown after the shared arguments.
    /// </summary>
    protected override string UsageArguments => base.UsageArguments + " MODULE-NAME";

    protected override void PrintReturnCodes(Action<int, string> printLine)
    {
        // The inherited codes print first, so the module-specific code always appears last in the
        // list.
        base.PrintReturnCodes(printLine);
        printLine(PackageExporterResultCodes.INVALID_MODULE_NAME, "Invalid module name provided");
    }
}
