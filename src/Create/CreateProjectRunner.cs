/*
 * Creates a new project on disk from a template package, either a given template file or a blank
 * package embedded in the resources. Both sources are opened as a zip and passed to one shared
 * path that reads the package metadata and builds a two-step process. The first step extracts the
 * package files and the project file into the project directory. The second checks the version,
 * loads the project, gives it a new ID and saves it in the requested format. The project directory
 * is registered with the file system as an allowed path only while the process runner runs.
 */
using System;
using System.IO;
using Ionic.Zip;
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.Common;
using Zenranix.Modeler.Main;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Packages.Metadata;
using Zenranix.Modeler.ProjectHandling.Creators;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.MelroDex.Create
{
    [Service]
    public class CreateProjectRunner : ICreateProjectRunner
    {
        public CreateProjectRunner(IProjectFileInitializer projectFileInitializer,
            IPackageImporter packageImporter, IModelerPackageImporter modelerPackageImporter, IFileSystem fileSystem,
            IPackageExtractor packageExtractor, IProcessRunnerFactory processRunnerFactory, ITerminal terminal)
        {
            this.projectFileInitializer = projectFileInitializer;
            this.packageImporter = packageImporter;
            this.modelerPackageImporter = modelerPackageImporter;
            this.fileSystem = fileSystem;
            this.packageExtractor = packageExtractor;
            this.processRunnerFactory = processRunnerFactory;
            this.terminal = terminal;
        }

        /// <summary>
        /// The return value is whatever the process runner reports for the extract-and-convert
        /// process.
        /// </summary>
        public bool Create(string projectName, string outputFolder, Option<string> templateMpkFile, Option<string> languageCode, Option<string> sprintrProjectID, DatabaseFormat format)
        {
            var config = new CreateProjectConfig(projectName, outputFolder);
            // A template path chooses CreateProjectFromTemplate; with no path, the lambda in
            // ValueOrElse runs and the embedded blank package is used instead.
            return templateMpkFile.Select(filepath => CreateProjectFromTemplate(filepath, config, languageCode, sprintrProjectID, format))
                .ValueOrElse(() => CreateEmptyProject(config, languageCode, sprintrProjectID, format));
        }

        private bool CreateEmptyProject(CreateProjectConfig config, Option<string> languageCode, Option<string> sprintrProjectID, DatabaseFormat format)
        {
            this.terminal.WriteLine("Creating project from the 'Blank' template...");

            // The blank package is read from an in-memory byte array, so no template file is
            // needed on disk.
            using (var stream = new MemoryStream(MainResources.NewProject))
            using (var zipFile = this.packageImporter.ReadZipFile(stream))
            {
                return this.CreateProject(zipFile, config, languageCode, sprintrProjectID, format);
            }
        }

        private bool CreateProjectFromTemplate(string filepath, CreateProjectConfig config, Option<string> languageCode, Option<string> sprintrProjectID, DatabaseFormat format)
        {
            this.terminal.WriteLine("Creating project from template '" + filepath + "'...");
            // The zip stays open for the whole process run and is disposed only after
            // CreateProject returns, because both steps read from it.
            using (ZipFile zipFile = this.packageImporter.ReadZipFile(filepath))
            {
                return this.CreateProject(zipFile, config, languageCode, sprintrProjectID, format);
            }
        }

        /// <summary>
        /// Steps are only registered here; nothing is extracted or converted until runner.Run
        /// executes them in the order they were added.
        /// </summary>
        private bool CreateProject(ZipFile zipFile, CreateProjectConfig config, Option<string> languageCode, Option<string> sprintrProjectID, DatabaseFormat format)
        {
            var process = new Process("Create new app");
            ModelerPackage package = this.modelerPackageImporter.ReadPackageXml(zipFile, PackageType.App);
            this.AddExtractPackageStep(config, zipFile, package, process);
            this.AddConvertProjectStep(process, config.ProjectFilePath, languageCode, sprintrProjectID, format);

            IProcessRunner runner = this.processRunnerFactory.Create(process);
            // The finally block removes the allowed path even when Run throws, so the permission
            // lasts only for this run.
            this.fileSystem.AddAllowedPath(config.ProjectDirectory);
            try
            {
                return runner.Run();
            }
            finally
            {
                this.fileSystem.RemoveAllowedPath(config.ProjectDirectory);
            }
        }

        private void AddExtractPackageStep(CreateProjectConfig config, ZipFile zipFile, ModelerPackage package, Process process)
        {
            // This step is registered with false for the flag that the convert step sets to true
            // through its cancelable argument.
            process.AddStep("Extract package", false, info =>
            {
                info.ReportMessage("Extracting package...");
                this.fileSystem.CreateDirectory(config.ProjectDirectory);

                var result = this.packageExtractor.Extract(zipFile, package.FilePaths,
                    config.ProjectDirectory, fp =>
                    {
                        // Where the separator is '/', each package path is first normalized with
                        // PathUtil.ToUnixStyle and then combined under the project directory.
                        if (Path.DirectorySeparatorChar == '/')
                        {
                            fp = PathUtil.ToUnixStyle(fp);
                        }

                        return Path.Combine(config.ProjectDirectory, fp);
                    }, null);
                // A failed extraction requests cancellation and returns early, so the project file
                // is not extracted.
                if (result.Failed)
                {
                    info.RequestCancellation();
                    return;
                }

                // The project file is extracted separately to config.ProjectFilePath, which the
                // convert step later opens.
                var extraction = this.packageExtractor.ExtractProjectFile(zipFile,
                    package.ProjectFilePath, config.ProjectFilePath);
                // Only this failure writes details to the terminal: the error message, plus the
                // exception when there is one.
                if (extraction.Failed)
                {
                    this.terminal.WriteLine(extraction.ErrorMessage);
                    if (extraction.Exception != null)
                    {
                        this.terminal.WriteLine($"{extraction.Exception}");
                    }

                    info.RequestCancellation();
                }
            });
        }

        private void AddConvertProjectStep(IProcess process, string projectFilePath, Option<string> languageCode, Option<string> sprintrProjectID, DatabaseFormat format)
        {
            // Each check stops the step with a cancellation request as soon as it does not
            // succeed, so a project that fails the version check is never loaded.
            process.AddStep("Convert project", cancelable: true, info =>
            {
                info.ReportMessage("Checking project version...");

                if (this.projectFileInitializer.CheckProjectVersion(projectFilePath, updateNotifications: true, out var metadata) !=
                    ProcessProjectStatus.Success)
                {
                    info.RequestCancellation();
                    return;
                }

                info.ReportMessage("Loading project...");

                if (this.projectFileInitializer.LoadProject(projectFilePath, info, out var loadResult) !=
                    ProcessProjectStatus.Success)
                {
                    this.terminal.WriteLine($"Failed to load project {projectFilePath}. {loadResult.Exception}");
                    info.RequestCancellation();
                    return;
                }

                var project = loadResult.Project;
                // The loaded project gets a new GUID, so each created project has its own ID
                // instead of the one stored in the template.
                project.ID = Guid.NewGuid();

                info.ReportMessage("Saving project...");

                // The language code, app ID and storage format are applied here, during the save,
                // rather than earlier in the step.
                if (!this.projectFileInitializer.ConvertAndSaveProject(info, project, projectFilePath, format,
                        languageCode, sprintrProjectID))
                {
                    info.RequestCancellation();
                }
            });
        }

        private readonly IProjectFileInitializer projectFileInitializer;
        private readonly IPackageImporter packageImporter;
        private readonly IModelerPackageImporter modelerPackageImporter;
        private readonly IFileSystem fileSystem;
        private readonly IPackageExtractor packageExtractor;
        private readonly IProcessRunnerFactory processRunnerFactory;
        private readonly ITerminal terminal;
    }
}
