/*
 * Runs the create-solution-package command. The shared package exporter drives the work and calls
 * back with each project and its output folder. The callback writes <ProjectName>.mxsolution
 * through the solution package exporter while the project directory is temporarily allowed. The
 * include-snapshot flag selects the existing project snapshot or none. A failure prints the
 * exporter's combined error message and returns an unknown-export-error code, and success prints
 * Done and returns 0.
 */
using System.Diagnostics.CodeAnalysis;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Package.Solution;

[SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Instantiated by DI")]
[SuppressMessage(
    "ReSharper",
    "UnusedType.Global",
    Justification = "Injected into the RunnerFactory"
)]
[Service]
public class CreateSolutionPackageRunner(
    IPackageExporter packageExporter,
    ISolutionPackageExporter solutionPackageExporter,
    IFileSystem fileSystem,
    ITerminal terminal
) : ICreateSolutionPackageRunner
{
    public int Run(CreateSolutionPackageOptions options)
    {
        return packageExporter.Export(
            options,
            (project, outputFolder) =>
            {
                // For example, project 'Shop' with output folder 'out' gives
                // 'out/Shop.mxsolution'.
                var filename = project.Name + ".mxsolution";
                var packageFilePath = Path.Combine(outputFolder, filename);
                terminal.WriteLine($"Exporting solution package to '{packageFilePath}'...");

                var dataSnapshotType = options.IncludeSnapshot
                    ? DataSnapshotType.ProjectSnapshot
                    : DataSnapshotType.NoSnapshot;

                var result = fileSystem.WithAllowedPath(
                    project.ProjectDir,
                    () =>
                        solutionPackageExporter.Export(
                            project,
                            packageFilePath,
                            dataSnapshotType,
                            isHeadless: true
                        )
                );
                if (result.Failed)
                {
                    // The message may hold several step errors, one per line, as joined by the
                    // exporter.
                    terminal.WriteLine(result.ErrorMessage);
                    return PackageExporterResultCodes.UNKNOWN_EXPORT_ERROR;
                }

                terminal.WriteLine("Done.");
                return 0;
            }
        );
    }
}
