/*
 * Implements the module-package export command. Run passes a local callback to the package
 * exporter. That callback receives a project and an export folder, finds the named regular module
 * and builds the package path. It then asks the module package creator to write the package, while
 * both folders are temporarily registered as allowed paths on the file system. Failures are
 * reported on the terminal and turned into non-zero exit codes, and 0 is returned after a
 * successful export.
 */
using System;
using System.IO;
using System.Linq;
using CommandLine;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Package.Module
{
    [Service]
    public class CreateModulePackageRunner : ICreateModulePackageRunner
    {
        private readonly IPackageExporter packageExporter;
        private readonly IModulePackageCreator modulePackageCreator;
        private readonly IFileSystem fileSystem;
        private readonly ITerminal terminal;

        public CreateModulePackageRunner(IPackageExporter packageExporter, IModulePackageCreator modulePackageCreator, IFileSystem fileSystem, ITerminal terminal)
        {
            this.packageExporter = packageExporter;
            this.modulePackageCreator = modulePackageCreator;
            this.fileSystem = fileSystem;
            this.terminal = terminal;
        }

        public int Run(CreateModulePackageOptions options)
        {
            // The callback captures options; its return value is the command's result, which Run
            // passes back from packageExporter.Export.
            int Export(Modeler.Core.IProject project, string exportFolder)
            {
                // Only Regular modules are searched, so a module outside that filter is reported
                // as an invalid name.
                var module = project.GetModules(includeModuleType: Modeler.Projects.ModuleTypeFilter.Regular)
                    .FirstOrDefault(m => m.Name == options.ModuleName);
                if (module == null)
                {
                    terminal.WriteLine("Invalid module name specified '" + options.ModuleName + "'.");
                    return PackageExporterResultCodes.INVALID_MODULE_NAME;
                }
                
                // The export level chooses the file type. For a module Foo exported to folder out,
                // PublicAPI gives out/Foo.mxmodule, and any other level gives out/Foo.mpk.
                string extension = module.ModuleSettings.ExportLevel == Modeler.Projects.ModuleExportLevel.PublicAPI
                    ? ".mxmodule"
                    : ".mpk";
                var packageFilePath = Path.Combine(exportFolder, options.ModuleName + extension);
                terminal.WriteLine("Exporting module package to '" + packageFilePath + "'...");
                try
                {
                    // Both paths must be allowed before CreateDirectory and Create touch them; the
                    // finally block below removes them again.
                    fileSystem.AddAllowedPath(project.ProjectDir);
                    fileSystem.AddAllowedPath(exportFolder);
                    fileSystem.CreateDirectory(exportFolder);

                    // A false result means the creator refused to export, for example because of
                    // module errors it has already printed; the callback returns 1 without
                    // printing "Done.".
                    if (!modulePackageCreator.Create(module, packageFilePath, options))
                    {
                        return 1;
                    }
                }
                catch (Modeler.Core.Jdm.DependencySynchronizationException e)
                {
                    terminal.WriteLine("Exception occurred during dependency synchronization: " + e.Message);
                    terminal.WriteLine("Use the 'exclude-managed-dependencies' flag if you want to disable the synchronization. Please note that if you do, then the module package cannot be used if Gradle synchronization is disabled in Studio Pro.");
                    return 1;
                }
                catch (Exception e)
                {
                    terminal.WriteLine("Exception occurred: " + e.Message);
                    return 1;
                }
                finally
                {
                    // This runs on every path, including the early return 1 and caught exceptions,
                    // so the allowed paths never stay registered after the callback returns.
                    fileSystem.RemoveAllowedPath(project.ProjectDir);
                    fileSystem.RemoveAllowedPath(exportFolder);
                }

                terminal.WriteLine("Done.");
                return 0;
            }

            return packageExporter.Export<CreateModulePackageOptions>(options, Export);
        }
    }
}
