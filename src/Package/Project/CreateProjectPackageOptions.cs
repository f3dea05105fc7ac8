/*
 * Defines the create-project-package verb, which adds only an include-snapshot switch to the
 * shared package options.
 */
using System.Diagnostics.CodeAnalysis;
using CommandLine;
using Zenranix.Common;

namespace Zenranix.MelroDex.Package.Project;

[SuppressMessage(
    "ReSharper",
    "UnusedAutoPropertyAccessor.Global",
    Justification = "Used by CommandLineParser"
)]
[Verb("create-project-package", HelpText = "Export a project package")]
public class CreateProjectPackageOptions : MxPackageOptions
{
    /// <summary>
    /// The runner turns this into ProjectSnapshot or NoSnapshot, so the switch never causes a new
    /// snapshot to be taken.
    /// </summary>
    [Option('s',
        "include-snapshot",
        Required = false,
        Hidden = false,
        HelpText = "Include a snapshot in the app package"
    )]
    [UsedImplicitly]
    public bool IncludeSnapshot { get; set; }
}
