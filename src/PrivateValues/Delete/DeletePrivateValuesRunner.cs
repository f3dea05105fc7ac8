/*
 * Executes delete-private-values. It validates the options, starts from every stored private
 * value, and narrows the set with each filter given, so all filters must match. It then either
 * prints the sorted matches or deletes them and reports the count. Option and item errors write
 * the message to stderr and the usage to stdout, then return ERROR_PARSING_OPTIONS.
 */
using System.Linq;
using Zenranix.CommandLine.Shared;
using Zenranix.Common.Util;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.PrivateValues.Delete;

[Service]
internal class DeletePrivateValuesRunner : IDeletePrivateValuesRunner
{
    private IFileSystem fileSystem;
    private IPrivateValuesManager privateValuesManager;
    private ITerminal terminal;

    public DeletePrivateValuesRunner(IFileSystem fileSystem, IPrivateValuesManager privateValuesManager, ITerminal terminal)
    {
        this.fileSystem = fileSystem;
        this.privateValuesManager = privateValuesManager;
        this.terminal = terminal;
    }

    public int Run(DeletePrivateValuesOptions options)
    {
        var validationResult = options.Validate();
        if (validationResult.Failed)
        {
            terminal.WriteLine(validationResult.ErrorMessage.OriginalValue, StdStream.Error);
            terminal.WriteLine(options.GetUsage(), StdStream.Out);
            return ToolsetReturnCodes.ERROR_PARSING_OPTIONS;
        }

        // The Where filters below are deferred. They are evaluated only when the dry-run listing
        // or Delete enumerates the values, so a file's existence is checked at that point.
        var values = privateValuesManager.RetrieveAll();
        if (options.NotOnDisk)
            values = values.Where(value => !fileSystem.FileExists(value.Path));

        if (options.Path != null)
            values = values.Where(value => value.Path == options.Path);

        if (options.Version != null)
            values = values.Where(value => value.Version == options.Version);

        if (options.Key != null)
            values = values.Where(value => value.Key == options.Key);

        if (options.Item != null)
        {
            // The item is parsed only after the other filters have been attached. A malformed item
            // still exits before any value is listed or deleted.
            var parsedItem = PrivateValuesManager.Parse(options.Item);
            if (parsedItem == null)
            {
                terminal.WriteLine("Error: item should be path, version and key separated by whitespace", StdStream.Error);
                terminal.WriteLine(options.GetUsage(), StdStream.Out);
                return ToolsetReturnCodes.ERROR_PARSING_OPTIONS;
            }
            // The match follows PrivateValue's == operator against the parsed triple.
            values = values.Where(value => value == parsedItem);
        }

        // This is the same tab-separated, sorted output that show-private-values produces.
        if(options.DryRun)
            values.Select(PrivateValuesManager.Show)
                .Order()
                .ForEach(line => terminal.WriteLine(line));
        else if (options.Force)
        {
            var deleted = privateValuesManager.Delete(values);
            // Picks the plural suffix: 1 gives "Deleted 1 private value." and 0 gives "Deleted 0
            // private values.".
            var s = deleted == 1 ? "" : "s";
            terminal.WriteLine($"Deleted {deleted} private value{s}.");
        }

        // The command returns 0 even when no values matched.
        return 0;
    }
}
