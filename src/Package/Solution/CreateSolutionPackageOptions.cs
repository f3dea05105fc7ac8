/*
 * Defines the create-solution-package verb, which adds only an include-snapshot switch to the
 * shared package options.
 */
using System.Diagnostics.CodeAnalysis;
using CommandLine;
using Zenranix.Common;

namespace Zenranix.MelroDex.Package.Solution;

[SuppressMessage(
    "ReSharper",
    "UnusedAutoPropertyAccessor.Global",
    Justification = "Used by CommandLineParser"
)]
[Verb("create-solution-package", HelpText = "Export a solution package")]
public class CreateSolutionPackageOptions : MxPackageOptions
{
    [Option('s', "include-snapshot", Required = false, Hidden = false, HelpText = "Should include snapshot")]
    [UsedImplicitly]
    public bool IncludeSnapshot { get; set; }
}
