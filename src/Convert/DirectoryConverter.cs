/*
 * Converts an app directory in place: it locates the single mpr file, reads its metadata and
 * version, loads it as a project, optionally reports problem counts, and saves it back to the same
 * path. Log lines go to the terminal before each step, so the output shows which step was running
 * when an exception surfaced.
 */
namespace Zenranix.MelroDex.Convert;

using System;
using System.IO;
using System.Linq;
using System.Threading;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects.Checks;
using Zenranix.Modeler.Utility;

[Service]
public class DirectoryConverter : IDirectoryConverter
{
    private readonly IMprHandler mprHandler;
    private readonly IFileSystem fileSystem;
    private readonly IFileSystemSynchronizer fileSystemSynchronizer;
    private readonly IProjectChecker projectChecker;
    private readonly ITerminal terminal;

    public DirectoryConverter(
        IMprHandler mprHandler,
        IFileSystem fileSystem,
        IFileSystemSynchronizer fileSystemSynchronizer,
        IProjectChecker projectChecker,
        ITerminal terminal)
    {
        this.mprHandler = mprHandler;
        this.fileSystem = fileSystem;
        this.fileSystemSynchronizer = fileSystemSynchronizer;
        this.projectChecker = projectChecker;
        this.terminal = terminal;
    }

    /// <summary>
    /// Problems found by the check are only counted and printed. The project is saved whether or
    /// not errors exist, and the loaded project is returned to the caller.
    /// </summary>
    public IProject Convert(string projectDirectory, bool checkForErrors)
    {
        var mprFilePath = this.GetMprFilePath(projectDirectory);
        this.terminal.WriteLine($"Found the input mpr file '{mprFilePath}'.");

        this.terminal.WriteLine("Getting the metadata of the mpr file.");
        var mprMetadata = this.mprHandler.GetMprMetadata(mprFilePath);

        this.terminal.WriteLine("Checking the version of the mpr file.");
        var mprVersion = this.mprHandler.CheckMprVersion(mprMetadata);
        this.terminal.WriteLine($"The mpr file version is '{mprVersion}'.");

        this.terminal.WriteLine("Converting the mpr file.");
        var project = this.mprHandler.LoadMpr(mprFilePath);

        if (checkForErrors)
        {
            this.terminal.WriteLine("Checking project for errors.");
            this.fileSystemSynchronizer.SynchronizeFileSystem(project);
            var problems = this.projectChecker.Check(project, CancellationToken.None);
            // GetAllProblems is enumerated once per severity. Problems of any other severity are
            // in none of the three totals.
            var numErrors = problems.GetAllProblems().Count(p => p.Severity == ProblemSeverity.Error);
            var numWarnings = problems.GetAllProblems().Count(p => p.Severity == ProblemSeverity.Warning);
            var numDeprecations = problems.GetAllProblems().Count(p => p.Severity == ProblemSeverity.Deprecation);
            this.terminal.WriteLine($"The project contains {numErrors} errors, {numWarnings} warnings and {numDeprecations} deprecations.");
        }

        this.terminal.WriteLine("Saving the converted mpr file.");
        // The file is overwritten at the path it was loaded from. It is saved with the database
        // format read from the metadata before loading, so the saved file uses the same format as
        // the input.
        this.mprHandler.SaveMpr(project, mprFilePath, mprMetadata.DatabaseFormat);
        return project;
    }

    /// <summary>
    /// Only the top level of the directory is searched, so mpr files in subdirectories are ignored.
    /// Both failure cases throw InvalidOperationException rather than ConversionException.
    /// </summary>
    public string GetMprFilePath(string baseDirectory)
    {
        var filePaths = this.fileSystem.GetFilesInDirectory(baseDirectory, "*.mpr", SearchOption.TopDirectoryOnly);

        if (filePaths.Length == 0)
        {
            throw new InvalidOperationException("There are no mpr files present in the mpk.");
        }

        if (filePaths.Length > 1)
        {
            throw new InvalidOperationException("There is more than one mpr file present in the mpk.");
        }

        return filePaths[0];
    }
}
