/*
 * Holds the command-line options for the convert verb: an in-place flag, a flag that turns off
 * error checking, and one positional list that carries the inputs followed by the output. It
 * extends the shared option base with its own usage line, explanation text and the two
 * convert-specific return codes.
 */
namespace Zenranix.MelroDex.Convert;

using System;
using System.Collections.Generic;
using global::CommandLine;
using Zenranix.Common;

[Verb("convert", HelpText = "Convert Zenranix project")]
public class ConvertOptions : MxOptions
{
    [UsedImplicitly]
    [Option('p', "in-place", HelpText = "Convert an app directory in place")]
    public bool ConvertInPlace { get; set; }

    [UsedImplicitly]
    [Option('s', "skip-error-check", HelpText = "Skip checking for errors")]
    public bool SkipErrorCheck { get; set; }

    /// <summary>
    /// Collects every positional argument. Outside in-place mode the last one is taken as OUTPUT
    /// and the rest as inputs, so at least two are needed. In-place mode expects exactly one app
    /// directory.
    /// </summary>
    [UsedImplicitly]
    [Value(0, MetaName = "INPUT", HelpText = "Input project(s) or directory",
        Hidden = true)]
    public IEnumerable<string> Input { get; set; }

    protected override string UsageArguments => "INPUT... OUTPUT";

    protected override void PrintExplanation(Action<string> printLine, string version)
    {
        printLine("Converts the INPUT project(s) to Zenranix version " + version + " and stores the result in");
        printLine("OUTPUT. INPUT can be a single file or directory, or a combination of multiple");
        printLine("files and directories. When INPUT is a single file OUTPUT may also be a single");
        printLine("file. Otherwise OUTPUT must be a directory.");
        printLine("");
    }

    protected override void PrintReturnCodes(Action<int, string> printLine)
    {
        // The base codes are printed first, so the convert-specific codes follow them in the
        // listing.
        base.PrintReturnCodes(printLine);
        printLine(ConvertResultCodes.ERROR_PARSING_OPTIONS, "parsing the command line options failed");
        printLine(ConvertResultCodes.ERROR_CONVERT, "the conversion failed");
    }
}
