/*
 * Exports a solution package as a staged process. All steps share one ExportPackageState, and each
 * step reads fields that earlier steps set. The regular steps prepare directories, synchronize
 * with the file system, check actions for missing files, export protected modules, and then
 * package. A finalize step deletes the temporary snapshot and the module cache folder, and removes
 * the output-folder allowance. Protected modules are exported as separate module packages into a
 * randomly named cache folder. They are added to the manifest in place of their source
 * directories, and their IDs go to the packager as the encrypted set. A step that finds a problem
 * records an error and requests cancellation, and the recorded errors become the Result message.
 */
using System.IO;
using Zenranix.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Dependencies;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Packages.Export;
using Zenranix.Modeler.Packages.Properties;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Logging;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.VersionControl;

namespace Zenranix.MelroDex.Package.Solution;

[Service]
public class SolutionPackageExporter(
    IFileSystem fileSystem,
    IDependencyCandidateFinder dependencyCandidateFinder,
    IActionsWithMissingFilesFinder actionsWithMissingFilesFinder,
    IModulePackageExporter modulePackageExporter,
    IPackager packager,
    IRevSnapshotter snapshotter,
    IFileSystemPluginRegistry fileSystemPluginRegistry,
    IProcessFactory processFactory,
    IProcessRunnerFactory processRunnerFactory,
    IEnumerable<IExportPackageHook> packageHooks,
    ILogManager logManager
) : ISolutionPackageExporter
{
    private readonly ILogger logger = logManager.GetCurrentClassLogger();

    /// <summary>
    /// Builds the process, runs it, and turns the run's success flag and the collected errors into
    /// a Result.
    /// </summary>
    public Result Export(
        IProject project,
        string packageFilePath,
        DataSnapshotType dataSnapshotType,
        bool isHeadless = false
    )
    {
        var process = processFactory.Create(Resources.ExportSolutionPackageTitle, false);
        // One state object is captured by every step lambda. For example, CreatePackage relies on
        // the PackageManifest and ProtectedModuleExportItems that ExportProtectedModules sets.
        var state = new ExportPackageState
        {
            Project = project,
            PackageFilePath = packageFilePath,
            DataSnapshotType = dataSnapshotType,
            IsHeadless = isHeadless,
        };

        process.AddStep(
            Resources.SolutionPackageExporter_PreparingFilesystem,
            false,
            progressInfo => PrepareFileSystem(progressInfo, state)
        );
        // Registered right after preparation. It undoes what PrepareFileSystem and
        // ExportProtectedModules create.
        process.AddFinalizeStep(
            Resources.SolutionPackageExporter_Finalizing,
            false,
            _ => FinalizeFileSystem(state)
        );

        process.AddStep(
            Resources.SolutionPackageExporter_SynchronizingFileSystem,
            false,
            progressInfo => SynchronizeWithFileSystem(progressInfo, state)
        );
        process.AddStep(
            Resources.SolutionPackageExporter_CheckingActions,
            false,
            progressInfo => CheckMissingFilesForActions(progressInfo, state)
        );
        process.AddStep(
            Resources.SolutionPackageExporter_ExportingProtectedModules,
            true,
            progressInfo => ExportProtectedModules(progressInfo, state)
        );
        process.AddStep(
            Resources.SolutionPackageExporter_CreatingThePackage,
            true,
            progressInfo => CreatePackage(progressInfo, state)
        );

        var success = processRunnerFactory.Create(process).Run();

        var errorMessage = string.Empty;
        // Aggregate without a seed throws on an empty list, hence the Any check. Two errors 'A'
        // and 'B' become 'A', a newline, then 'B', and with no errors the message stays empty.
        if (state.Errors.Any())
        {
            errorMessage = state.Errors.Aggregate(
                (result, current) => result + Environment.NewLine + current
            );
        }

        return Result.Conditional(success, errorMessage);
    }

    /// <summary>
    /// Packages the manifest built by ExportProtectedModules, passing the IDs of the protected
    /// modules as the encrypted set. It fails if that step has not run, because the export items
    /// are still null.
    /// </summary>
    internal void CreatePackage(IProgressInfo progressInfo, ExportPackageState state)
    {
        progressInfo.ReportMessage("Packaging solution...");

        var encryptedModuleIds = state
            .ProtectedModuleExportItems.Select(m => m.Module.ID)
            .ToSet();

        packager.Export(
            state.Project.ProjectDir,
            state.Project,
            state.PackageFilePath,
            state.PackageManifest,
            encryptedModuleIds!,
            packageHooks,
            progressInfo
        );
    }

    /// <summary>
    /// Picks the exportable custom modules whose export level is Protected. It builds the manifest
    /// without their source directories and adds the snapshot. Then it exports each protected
    /// module into the cache folder and adds the result under its solution-relative path.
    /// </summary>
    internal void ExportProtectedModules(IProgressInfo progressInfo, ExportPackageState state)
    {
        state.ProtectedModuleExportItems = state
            .Project.GetModules(ModuleTypeFilter.CustomModules, AppStoreModuleFilter.ExportableTypes)
            .Where(m => m.ModuleSettings.ExportLevel == ModuleExportLevel.Protected)
            .Select(m =>
                ProtectedModuleExportItem.Create(
                    fileSystemPluginRegistry,
                    dependencyCandidateFinder,
                    m,
                    state.RelativeModuleExportBasePath
                )
            )
            .ToList();

        // Package manifest
        state.PackageManifest = PackageManifest.ForProject(state.Project.Name);
        // Project files inside any protected module directory are dropped, so only the module's
        // exported package represents that module.
        state.PackageManifest.AddFiles(GetProjectFiles(state.Project, state.ProtectedModuleExportItems));
        // Stored in state so that FinalizeFileSystem can delete a newly created snapshot file.
        state.TempSnapshotFilePath = IncludeDataSnapshot(
            state.PackageManifest,
            state.DataSnapshotType,
            state.Project,
            progressInfo
        );
        foreach (var exportItem in state.ProtectedModuleExportItems)
        {
            progressInfo.ReportMessage(
                Localizations.I18n("Exporting add-on module '{0}'…", exportItem.Module.Name)
            );
            modulePackageExporter.Export(
                exportItem.Module,
                exportItem.AdditionalFiles,
                exportItem.AbsoluteExportPath,
                progressInfo
            );
            // The first argument is the entry name in the package and the second is the source
            // file, as with data-snapshot.zip. The source lies inside the cache folder under the
            // project.
            state.PackageManifest.AddFile(
                exportItem.RelativeSolutionPath,
                exportItem.RelativeExportPath
            );
        }
    }

    /// <summary>
    /// Cancels the export if any exportable custom module has an action with missing files. Any
    /// stops at the first such module, and only one shared message is recorded.
    /// </summary>
    private void CheckMissingFilesForActions(IProgressInfo progressInfo, ExportPackageState state)
    {
        var modules = state.Project.GetModules(
            ModuleTypeFilter.CustomModules,
            AppStoreModuleFilter.ExportableTypes
        );
        if (modules.Any(m => actionsWithMissingFilesFinder.GetActionsWithMissingFiles(m).Any()))
        {
            state.Errors.Add(Resources.SolutionPackageExporter_MissingSourceFilesModules);
            progressInfo.RequestCancellation();
        }
    }

    private void SynchronizeWithFileSystem(IProgressInfo progressInfo, ExportPackageState state)
    {
        // Headless runs import and overwrite without prompting, while the other mode uses the
        // Modal setting.
        var syncMode = state.IsHeadless ? SynchronizeMode.ImportOverwrite : SynchronizeMode.Modal;

        if (!fileSystemPluginRegistry.Synchronize(state.Project, syncMode))
        {
            state.Errors.Add(Resources.SolutionPackageExporter_FilesystemSynchronizationFailed);
            progressInfo.RequestCancellation();
        }
    }

    /// <summary>
    /// Cleanup errors are logged, not rethrown, so they do not change the export result. If an
    /// early delete fails, the later cleanups in the same try are skipped.
    /// </summary>
    private void FinalizeFileSystem(ExportPackageState state)
    {
        try
        {
            if (state.TempSnapshotFilePath.HasValue)
            {
                fileSystem.DeleteFile(state.TempSnapshotFilePath.Value);
            }

            fileSystem.DeleteDirectory(state.AbsoluteModuleExportBasePath);

            fileSystem.RemoveAllowedPath(state.PackagePath);
        }
        catch (Exception e)
        {
            logger.ErrorException("Failed to clean up temp directory after export", e);
        }
    }

    /// <summary>
    /// Computes the paths and creates the output and cache directories. The cache folder gets a
    /// fresh random name under .zenranix-cache and is made absolute against the project, for
    /// example '.zenranix-cache/&lt;random&gt;' under the project directory.
    /// </summary>
    private void PrepareFileSystem(IProgressInfo progressInfo, ExportPackageState state)
    {
        // Reset so that finalize sees None unless ExportProtectedModules later creates a snapshot.
        state.TempSnapshotFilePath = Option.None;

        // This line is outside the try, so a package path without a directory part throws out of
        // the step instead of requesting cancellation.
        state.PackagePath = ObjectUtil.ThrowIfNull(Path.GetDirectoryName(state.PackageFilePath));
        state.RelativeModuleExportBasePath = Path.Combine(
            ".zenranix-cache",
            Path.GetRandomFileName()
        );
        state.AbsoluteModuleExportBasePath = state.Project.ToAbsolutePath(
            state.RelativeModuleExportBasePath
        );

        try
        {
            fileSystem.AddAllowedPath(state.PackagePath);
            fileSystem.CreateDirectory(state.PackagePath);
            fileSystem.CreateDirectory(state.AbsoluteModuleExportBasePath);
        }
        catch (Exception e)
        {
            // A directory failure requests cancellation and logs the error instead of rethrowing
            // it.
            progressInfo.RequestCancellation();
            logger.ErrorException("Failed to create directories for export", e);
        }
    }

    /// <summary>
    /// Keeps the plugin project files that lie under no protected module directory. For example,
    /// with a protected directory 'Modules/Foo', the file 'Modules/Foo/a.txt' is excluded and
    /// 'Modules/Bar/b.txt' is kept. ToArray collects the directories once, instead of
    /// re-enumerating them for every file.
    /// </summary>
    private IEnumerable<string> GetProjectFiles(
        IProject project,
        IEnumerable<IProtectedModuleExportItem> exportItems
    )
    {
        var protectedModulePaths = exportItems.SelectMany(m => m.ModuleDirectories).ToArray();
        return fileSystemPluginRegistry.Plugins
            .SelectMany(p => p.GetProjectFiles(project))
            .Where(f => protectedModulePaths.All(p => !PathUtil.IsInRootPath(f, p)));
    }

    /// <summary>
    /// Works like the project exporter's snapshot handling, but reports a progress message when it
    /// creates a new snapshot. It returns only a temporary path that the finalize step must delete.
    /// </summary>
    private Option<string> IncludeDataSnapshot(
        PackageManifest packageManifest,
        DataSnapshotType dataSnapshotType,
        IProject project,
        IProgressInfo? info
    )
    {
        switch (dataSnapshotType)
        {
            case DataSnapshotType.NewSnapshot:
                var tempSnapshotFile = PathUtil.GetTempFileName();
                info?.ReportMessage("Creating snapshot...");
                try
                {
                    snapshotter.CreateSnapshot(project, tempSnapshotFile);
                }
                catch
                {
                    fileSystem.DeleteFile(tempSnapshotFile);
                    throw;
                }
                packageManifest.AddFile("data-snapshot.zip", tempSnapshotFile);
                return tempSnapshotFile;
            case DataSnapshotType.ProjectSnapshot:
                if (snapshotter.SnapshotExists(project))
                {
                    packageManifest.AddFile(
                        "data-snapshot.zip",
                        RevSnapshotter.GetSnapshotFilePath(project)
                    );
                }

                return Option.None;
            case DataSnapshotType.NoSnapshot:
                return Option.None;
            default:
                throw new ArgumentOutOfRangeException(
                    nameof(dataSnapshotType),
                    dataSnapshotType,
                    null
                );
        }
    }
}

/// <summary>
/// Mutable state passed between the export steps. The required init members are fixed at creation,
/// while the others stay null or None until the step that sets them has run.
/// </summary>
public class ExportPackageState
{
    public ExportPackageState()
    {
        Errors = [];
    }

    public required IProject Project { get; init; }
    public required string PackageFilePath { get; init; }
    public required DataSnapshotType DataSnapshotType { get; init; }
    public required bool IsHeadless { get; init; }
    public Option<string> TempSnapshotFilePath { get; set; }
    public string AbsoluteModuleExportBasePath { get; set; } = null!;
    public string PackagePath { get; set; } = null!;
    public PackageManifest PackageManifest { get; set; } = null!;
    public string RelativeModuleExportBasePath { get; set; } = null!;
    /// <summary>
    /// Null until ExportProtectedModules runs, and CreatePackage depends on it.
    /// </summary>
    public List<IProtectedModuleExportItem> ProtectedModuleExportItems { get; set; } = null!;
    /// <summary>
    /// Created empty in the constructor, so steps can add to it without null checks, and Export can
    /// test it with Any.
    /// </summary>
    public List<string> Errors { get; }
}
