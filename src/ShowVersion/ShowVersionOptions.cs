/*
 * Implements show-version. The command takes a required MPR path, reads that file's metadata
 * through the database manager, and prints the ProductVersion recorded there. The runner does not
 * load the whole project, unlike show-java-version, and returns 0 after printing.
 */
using CommandLine;
using Zenranix.CommandLine.Shared;
using Zenranix.Common;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.ShowVersion;

[Verb("show-version", HelpText = "Show the version of Studio Pro that was last used to edit the app")]
public class ShowVersionOptions : MxOptions
{
    [UsedImplicitly]
    [Value(0, MetaName = "INPUT", HelpText = "Input project (MPR file)", Required = true)]
    public string FilePathToMpr { get; set; }

    protected override string UsageArguments => "INPUT";

    protected override string SpecificHelpText => "Show the version of Studio Pro that was last used to edit the MPR file";
}

[Service]
internal class ShowVersionRunner : IShowVersionRunner
{
    private readonly ITerminal terminal;
    private readonly IDatabaseManager databaseManager;

    public ShowVersionRunner(ITerminal terminal, IDatabaseManager databaseManager)
    {
        this.terminal = terminal;
        this.databaseManager = databaseManager;
    }

    public int Run(ShowVersionOptions options)
    {
        // Metadata is read directly from the given file path.
        var metadata = this.databaseManager.RetrieveMetadata(options.FilePathToMpr);

        terminal.WriteLine(metadata.ProductVersion);

        return 0;
    }
}
