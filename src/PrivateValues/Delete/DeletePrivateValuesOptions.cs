/*
 * Defines the options for delete-private-values. Exactly one of dry-run or force must be set, and
 * Validate checks this. The other options each narrow which stored private values are affected.
 * DeletePrivateValuesRunner applies all of these filters together.
 */
using System;
using Zenranix.Common;
using CommandLine;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.PrivateValues.Delete;

[Verb("delete-private-values", HelpText = "Delete private values", Hidden = false)]
public class DeletePrivateValuesOptions : MxOptions
{
    [UsedImplicitly]
    [Option('n', "dry-run", HelpText = "Don’t actually delete anything, just show which private values would be deleted.")]
    public bool DryRun { get; set; }

    [UsedImplicitly]
    [Option('f', "force", HelpText = "Deletes private values.")]
    public bool Force { get; set; }

    [UsedImplicitly]
    [Option("not-on-disk", HelpText = "Deletes only private values whose path cannot be found on disk.")]
    public bool NotOnDisk { get; set; }

    [UsedImplicitly]
    [Option("path", HelpText = "Deletes only private values for the given path.")]
    public string Path { get; set; }

    [UsedImplicitly]
    [Option("version", HelpText = "Deletes only private values of the given Studio Pro version.")]
    public string Version { get; set; }

    [UsedImplicitly]
    [Option("key", HelpText = "Deletes only private values with the given key.")]
    public string Key { get; set; }

    /// <summary>
    /// PrivateValuesManager.Parse reads this text. The last two whitespace-separated tokens become
    /// version and key, and the rest becomes the path. For example, "C:\My App\app.mpr 10.6 Db"
    /// gives path "C:\My App\app.mpr".
    /// </summary>
    [UsedImplicitly]
    [Option("item", HelpText = "Specifies the path, version and key, separated by whitespace, of a specific private value to be deleted.")]
    public string Item { get; set; }

    protected override string UsageArguments => "[-n|-f] [not-on-disk] [path=MPR_PATH] [version=VERSION] [key=KEY] [item=ITEM]";

    /// <summary>
    /// This check covers only the mode flags. Both set and neither set are failures, so dry-run
    /// alone or force alone is the only valid mode.
    /// </summary>
    internal Result Validate()
    {
        if (DryRun && Force)
            return Result.Failure("Error: cannot run both -n (--dry-run) and -f (--force).");

        if (!DryRun && !Force)
            return Result.Failure("Error: specify either -n (--dry-run) or -f (--force).");

        return Result.Success();
    }

    /// <summary>
    /// Base is not called here, so help lists only these two codes.
    /// </summary>
    protected override void PrintReturnCodes(Action<int, string> printLine)
    {
        printLine(0,"the command ran successfully.");
        printLine(ToolsetReturnCodes.ERROR_PARSING_OPTIONS,"there is something wrong with the command-line options.");
    }
}
