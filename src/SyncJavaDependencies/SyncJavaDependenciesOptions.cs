/*
 * Implements sync-java-dependencies. The runner loads the project, gets its module dependency
 * strings, prints a trimmed form of each, and asks the jar resolver to resolve the full list. It
 * returns 1 if the project fails to load or the resolver reports an error, and 0 when there are no
 * dependencies or resolution finishes.
 */
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using Zenranix.CommandLine.Shared;
using Zenranix.Common;
using Zenranix.Common.Util;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Core.Jdm;
using Zenranix.Modeler.Deployment.Jdm;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.SyncJavaDependencies;

[Verb("sync-java-dependencies", HelpText = "Synchronize managed Java dependencies")]
public class SyncJavaDependenciesOptions : MxOptions
{
    [UsedImplicitly]
    [Value(0, MetaName = "INPUT", HelpText = "Input project (MPR file)", Required = true)]
    public string FilePathToMpr { get; set; }

    protected override string UsageArguments => "INPUT";
    protected override string SpecificHelpText => "Synchronize managed Java dependencies";
}

[Service]
public class SyncJavaDependenciesRunner : ISyncJavaDependenciesRunner
{
    private ITerminal _terminal;
    private IFileSystem fileSystem;
    private IJarResolver jarResolver;

    public SyncJavaDependenciesRunner(ITerminal terminal, IFileSystem fileSystem, IJarResolver jarResolver)
    {
        _terminal = terminal;
        this.fileSystem = fileSystem;
        this.jarResolver = jarResolver;
    }

    public int Run(SyncJavaDependenciesOptions options)
    {
        var project = LoadProject(options.FilePathToMpr);
        if (project == null) return 1;

        var moduleDependencies = ModuleDependencies(project);

        // With no dependencies the resolver is never called, and the command returns success.
        if (!moduleDependencies.Any())
        {
            _terminal.WriteLine("There are no managed Java dependencies in the project");
            return 0;
        }

        _terminal.WriteLine($"Synchronizing the following Java dependencies ({moduleDependencies.Count}):");
        // Each entry is printed without its first 16 and last 2 characters. For example, a
        // 30-character entry shows the 12 characters at indexes 16 through 27.
        moduleDependencies.ForEach(dep => _terminal.WriteLine(dep.Substring(16, dep.Length - 16 - 2)));


        // Resolution runs inside WithAllowedPath for the project directory, and the resolver
        // receives the full, untrimmed strings.
        var result = fileSystem.WithAllowedPath(project.ProjectDir,
            () => jarResolver.ResolveDependencies(moduleDependencies));

        if (result.IsError)
        {
            _terminal.WriteLine("There was an error while synchronizing the Java dependencies:");
            _terminal.WriteLine(result.ErrorValue.Message);
            return 1;
        }

        _terminal.WriteLine("Finished syncing Java dependencies");

        return 0;
    }

    protected virtual IProject LoadProject(string targetFile)
    {
        return ProjectUtils.LoadProject(targetFile);
    }

    /// <summary>
    /// This is virtual, like LoadProject, so a subclass can supply dependencies without reading the
    /// project.
    /// </summary>
    protected virtual IList<string> ModuleDependencies(IProject project)
    {
        return project.ModuleDependencies();
    }
}
