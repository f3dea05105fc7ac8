/*
 * Runs the create-project-package command. The shared package exporter drives the work and calls
 * back with each project and its output folder. The callback then writes <ProjectName>.mpk there
 * through the project package exporter. The project directory is allowed on the file system only
 * while that export call runs. A failed export prints its message and returns an
 * unknown-export-error code, and success prints Done and returns 0.
 */
using System.Diagnostics.CodeAnalysis;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Utility;

// ReSharper disable ArrangeNamespaceBody
// ReSharper disable NamespaceStyle
namespace Zenranix.MelroDex.Package.Project;

[SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Instantiated by DI")]
[SuppressMessage(
    "ReSharper",
    "UnusedType.Global",
    Justification = "Injected into the RunnerFactory"
)]
[Service]
public class CreateProjectPackageRunner(
    IPackageExporter packageExporter,
    IProjectPackageExporter projectPackageExporter,
    IFileSystem fileSystem,
    ITerminal terminal
) : ICreateProjectPackageRunner
{
    public int Run(CreateProjectPackageOptions options)
    {
        return packageExporter.Export(
            options,
            (project, outputFolder) =>
            {
                // For example, project 'Shop' with output folder 'out' gives 'out/Shop.mpk', using
                // the platform's path separator.
                var filename = project.Name + ".mpk";
                var packageFilePath = Path.Combine(outputFolder, filename);
                terminal.WriteLine($"Exporting app package to '{packageFilePath}'...");

                var dataSnapshotType = options.IncludeSnapshot
                    ? DataSnapshotType.ProjectSnapshot
                    : DataSnapshotType.NoSnapshot;

                // The project directory is allowed only around this call, so the exporter can read
                // project files without the allowance outliving the export.
                var result = fileSystem.WithAllowedPath(
                    project.ProjectDir,
                    () => projectPackageExporter.Export(project, packageFilePath, dataSnapshotType)
                );
                if (result.Failed)
                {
                    terminal.WriteLine(result.ErrorMessage);
                    return PackageExporterResultCodes.UNKNOWN_EXPORT_ERROR;
                }

                terminal.WriteLine("Done.");
                return 0;
            }
        );
    }
}
