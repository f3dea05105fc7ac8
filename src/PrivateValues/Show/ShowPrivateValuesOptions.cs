/*
 * Implements show-private-values, which takes no arguments. The runner prints every stored private
 * value as a tab-separated path, version and key, sorted with the default string comparer, and
 * returns 0. The formatting comes from PrivateValuesManager.Show, so this listing matches the
 * dry-run output of delete-private-values.
 */
using System.Linq;
using CommandLine;
using Zenranix.CommandLine.Shared;
using Zenranix.Common;
using Zenranix.Common.Util;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Main;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.PrivateValues.Show;

[Verb("show-private-values", HelpText = "Show private values", Hidden = false)]
public class ShowPrivateValuesOptions : MxOptions
{
    protected override string UsageArguments => "";
    protected override string SpecificHelpText => "Show private values";
}

[Service]
internal class ShowPrivateValuesRunner : IShowPrivateValuesRunner
{
    private IPrivateValuesManager privateValuesManager;
    private ITerminal terminal;

    public ShowPrivateValuesRunner(IPrivateValuesManager privateValuesManager, ITerminal terminal)
    {
        this.privateValuesManager = privateValuesManager;
        this.terminal = terminal;
    }

    /// <summary>
    /// Run takes no options, because the command has no arguments to read.
    /// </summary>
    public int Run()
    {
        privateValuesManager.RetrieveAll()
            .Select(PrivateValuesManager.Show)
            .Order()
            .ForEach(line => terminal.WriteLine(line));
        // The exit code is 0 even when no private values are stored.
        return 0;
    }
}
