/*
 * Implements the show-java-version command. The options take one required MPR path. The runner
 * loads that project and prints the Java version number from its runtime settings. Run returns 1
 * when loading gives null and 0 after printing. LoadProject is virtual, so a subclass can override
 * it to supply the project without reading a file.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Utility;
using CommandLine;


namespace Zenranix.MelroDex.JavaVersion;

[Verb("show-java-version", HelpText = "Show the configured Java version of the app")]
public class ShowJavaVersionOptions : MxOptions
{
    [UsedImplicitly]
    [Value(0, MetaName = "INPUT", HelpText = "Input project (MPR file)", Required = true)]
    public string FilePathToMpr { get; set; }

    protected override string UsageArguments => "INPUT";

    protected override string SpecificHelpText => "Show the configured Java version of the app";
}

[Service]
public class ShowJavaVersionRunner : IShowJavaVersionRunner
{
    private ITerminal _terminal;

    public ShowJavaVersionRunner(ITerminal terminal)
    {
        _terminal = terminal;
    }

    public int Run(ShowJavaVersionOptions options)
    {
        var project = LoadProject(options.FilePathToMpr);
        // A null project ends the command with exit code 1 and prints nothing further.
        if (project == null) return 1;

        // Only the numeric form from Number() is printed, on a single line.
        _terminal.WriteLine(project.Settings.RuntimeSettings.JavaVersion.Number().ToString());

        return 0;
    }

    protected virtual IProject LoadProject(string targetFile)
    {
        return ProjectUtils.LoadProject(targetFile);
    }
}
