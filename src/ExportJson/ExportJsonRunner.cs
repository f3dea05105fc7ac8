/*
 * Exports a project's storage units as one JSON document to standard output or to a file. Run
 * checks the MPR's product version and loads the project. It builds a deferred sequence of units
 * from the project, the system module and protected modules, narrows it by module names and unit
 * types, and hands it to WriteOutput with an SdkWriter. Each outcome maps to a
 * JsonExporterResultCodes value, and any exception becomes UNKNOWN_EXPORT_ERROR.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.ProtectedModules;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Versioning;
using Zenranix.Modeler.WebEditors.Model;
using Zenranix.Modeler.WebEditors.SdkEditors;

namespace Zenranix.MelroDex.ExportJson
{
    [Modeler.Utility.Service]
    public class ExportJsonRunner : IExportJsonRunner
    {
        private readonly ITerminal terminal;
        private readonly Convert.IMprHandler mprHandler;
        private readonly IModelerVersionProvider versionProvider;
        private readonly IFileSystem fileSystem;
        private readonly IProtectedModulesImporter protectedModulesImporter;

        public ExportJsonRunner(ITerminal terminal,
            Convert.IMprHandler mprHandler,
            IModelerVersionProvider versionProvider,
            IFileSystem fileSystem,
            IProtectedModulesImporter protectedModulesImporter)
        {
            this.terminal = terminal;
            this.mprHandler = mprHandler;
            this.versionProvider = versionProvider;
            this.fileSystem = fileSystem;
            this.protectedModulesImporter = protectedModulesImporter;
        }

        public int Run(ExportJsonOptions options)
        {
            try
            {
                // Set before any output so console text is UTF-8, matching the UTF-8 writer used
                // for file output.
                Console.OutputEncoding = Encoding.UTF8;
                var mprVersion = mprHandler.GetMprMetadata(options.TargetFile).ProductVersion;
                // A version mismatch is only checked when the provider does not report a
                // development version.
                if (!versionProvider.IsDevelopmentVersion())
                {
                    if (versionProvider.CheckProjectVersion(mprVersion).Failed)
                    {
                        this.terminal.WriteLine("Project is in different Zenranix version - " + mprVersion, StdStream.Error);
                        return JsonExporterResultCodes.UNSUPPORTED_VERSION;
                    }
                }

                var project = ProjectUtils.LoadProject(options.TargetFile);
                if (project == null)
                {
                    this.terminal.WriteLine("Wrong project file provided", StdStream.Error);
                    return JsonExporterResultCodes.WRONG_PROJECT_FILE;
                }

                // storageUnits stays a deferred query; each Concat and Where below only extends
                // it, and nothing is enumerated until WriteOutput calls ToList.
                var storageUnits = project.GetAllStorageObjects<IStorageUnit>();
                if (!options.ExcludeSystemModule)
                {
                    var systemModuleUnits = project.GetSystemModule().GetAllStorageObjects<IStorageUnit>();
                    storageUnits = storageUnits.Concat(systemModuleUnits);
                }
                if (!options.ExcludeProtectedModules)
                {
                    // Protected modules are imported into the project while the project directory
                    // is allowed on the file system, before their API module units are read.
                    fileSystem.WithAllowedPath(project.ProjectDir, () => protectedModulesImporter.ImportProtectedModules(project.ProjectDir, project, Modeler.Main.FileSystems.SynchronizeMode.ImportBinaryOnly));
                    var protectedModulesUnits = project.GetProtectedModules(false).SelectMany(m => m.ApiModule.GetAllStorageObjects<IStorageUnit>());
                    storageUnits = storageUnits.Concat(protectedModulesUnits);
                }

                // Empty or whitespace entries are dropped, e.g. 'A,,B' yields {A, B}; entries are
                // not trimmed, so 'A, B' yields {A, ' B'}.
                var moduleNames = options.ModuleNames?
                    .Split(",")
                    .Where(moduleName => !string.IsNullOrWhiteSpace(moduleName))
                    .ToHashSet();
                if (moduleNames?.Any() ?? false)
                {
                    // Units whose module is null never match, since null and blank entries were
                    // filtered out of the set.
                    storageUnits = storageUnits.Where(unit => moduleNames.Contains(unit.GetModule()?.Name));
                }

                var unitTypes = options.UnitTypes?
                    .Split(",")
                    .Where(unitType => !string.IsNullOrWhiteSpace(unitType))
                    .ToList();
                if (unitTypes != null && unitTypes.Any())
                {
                    // Each cached type is paired with its qualified name so the requested names
                    // can be validated and then mapped back to runtime types.
                    var cachedTypeVmNames = Database.TypeCache.GetAllTypes()
                        .Select(t => (t.Type, t.QualifiedName))
                        .ToList();
                    
                    // Validation happens before any filtering: one unknown name fails the whole
                    // export, and the message lists every unknown name.
                    var invalidUnitTypes = unitTypes.Except(cachedTypeVmNames.Select(t => t.QualifiedName)).ToList();
                    if (invalidUnitTypes.Any())
                    {
                        this.terminal.WriteLine(string.Concat("Invalid unit type(s) '", string.Join(", ", invalidUnitTypes), "'"), StdStream.Error);
                        return JsonExporterResultCodes.INVALID_UNIT_TYPES;
                    }
                    
                    var sdkUnitTypes = new HashSet<string>(unitTypes);
                    var filterUnitTypes = new HashSet<Type>(
                        cachedTypeVmNames
                            .Where(t => sdkUnitTypes.Contains(t.QualifiedName))
                            .Select(t => t.Type)
                    );
                    // Matching is on the exact runtime type, so a unit whose type only derives
                    // from a requested type is left out.
                    storageUnits = storageUnits.Where(unit => filterUnitTypes.Contains(unit.GetType()));
                }
                

                // These writer options put qualified names in the output and flatten unit contents
                // into each unit object.
                var sdkWriter = new SdkWriter(Database.TypeCache, new SdkWriterOptions {IncludeQualifiedName = true, UseSpecialPropertyNamesForContainerInfo = true, FlattenUnitContentsIntoUnitObject = true});

                var outputJsonFilePath = options.OutputFilePath;
                if (string.IsNullOrEmpty(outputJsonFilePath))
                {
                    WriteOutput(storageUnits, sdkWriter, str =>
                    {
                        this.terminal.Write(str, StdStream.Out);
                    });
                }
                else
                {
                    try 
                    {
                        // The output path is allowed only while the file is written; the finally
                        // block removes it even when writing throws.
                        fileSystem.AddAllowedPath(outputJsonFilePath);
                        using (var fileStream = fileSystem.OpenNewFileForWriting(outputJsonFilePath))
                        using (var writer = new StreamWriter(fileStream, Encoding.UTF8))
                        {
                            WriteOutput(storageUnits, sdkWriter, str =>
                            {
                                writer.Write(str);
                            });
                        }
                    }
                    finally
                    {
                        fileSystem.RemoveAllowedPath(outputJsonFilePath);
                    }
                }

                return 0;
            }
            catch (Exception e)
            {
                // Only the exception message is reported, and every such failure gets the same
                // exit code.
                terminal.WriteLine("Exception during exporting the model to JSON:", StdStream.Error);
                terminal.WriteLine(e.Message, StdStream.Error);
                return JsonExporterResultCodes.UNKNOWN_EXPORT_ERROR;
            }
        }

        /// <summary>
        /// Writes {"units":[...]} through the given callback, serialising one unit at a time; e.g.
        /// two units give {"units":[u1,u2]} and no units give {"units":[]}.
        /// </summary>
        private static void WriteOutput(IEnumerable<IStorageUnit> units, SdkWriter sdkWriter, Action<string> Write)
        {
            Write("{\"units\":[");
            var firstRun = true;
            foreach (var unit in units.ToList())
            {
                using var writer = new StringWriter();
                writer.Write(sdkWriter.Write(ModelDependency.Full(unit)));
                var unitJson = writer.ToString();
                // The comma goes before every unit except the first, so no trailing separator is
                // produced.
                var sep = firstRun ? "" : ",";
                Write(sep + unitJson);
                firstRun = false;
            }
            Write("]}");
        }
    }
}
