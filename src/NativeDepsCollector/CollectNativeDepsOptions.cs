/*
 * Declares the command-line options for collecting a project's native dependencies: one required
 * positional project file, the usage and help text, and two extra return codes for an inconsistent
 * model and for dependency conflicts.
 */
namespace Zenranix.MelroDex.NativeDepsCollector;

using System;
using global::CommandLine;
using Zenranix.Common;

[Verb("collect-native-deps", HelpText = "Collect native dependencies")]
public class CollectNativeDepsOptions : MxOptions
{
    /// <summary>
    /// Required = true makes the parser reject a command line without the project file.
    /// </summary>
    [UsedImplicitly]
    [Value(0, MetaName = "project-file", HelpText = "Zenranix project", Required = true)]
    public string Project { get; set; } = null!;

    protected override string UsageArguments => "<project-file>";

    protected override string SpecificHelpText => "Collects the native dependencies " +
        "of a Zenranix project and writes them to the standard output in JSON format";

    protected override void PrintReturnCodes(Action<int, string> printLine)
    {
        base.PrintReturnCodes(printLine);
        printLine(CollectNativeDepsResultCodes.ERROR_INCONSISTENT_MODEL, "the project is in an inconsistent state");
        printLine(CollectNativeDepsResultCodes.ERROR_DEPENDENCY_CONFLICT, "there are dependency conflicts");
    }
}
