/*
 * Builds a module package file. The creator collects candidate files for the module and optionally
 * filters them by required-lib markers and an exclusion filter. Unless excluded, it also adds
 * resolved managed dependencies under vendorlib. It then checks the module for errors, regenerates
 * missing generated sources, warns about usages of other modules and exports. The jar resolver is
 * cleaned up after every attempt.
 */
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Dependencies;
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.Packages.Export;
using Zenranix.Modeler.CodeActions;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Projects.Checks;
using Zenranix.Modeler.Projects.Postprocessing;
using Zenranix.Modeler.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Zenranix.Modeler.Deployment.Jdm;
using MoreLinq;
using ModelerPackage = Zenranix.Modeler.Packages.ModelerPackage;

namespace Zenranix.MelroDex.Package.Module
{
    [Service]
    public class ModulePackageCreator : IModulePackageCreator
    {
        private readonly IProjectChecker projectChecker;
        private readonly IModulePackageExporter packageExporter;
        private readonly IFileSystemPluginRegistry fileSystemPluginRegistry;
        private readonly IActionsWithMissingFilesFinder actionsWithMissingFilesFinder;
        private readonly IEnumerable<ICodeFilesManager> codeFilesManagers;
        private readonly IDependencyCandidateFinder dependencyCandidateFinder;
        private readonly IUsagesProvider usagesProvider;
        private readonly IModuleJarResolver jarResolver;

        public ModulePackageCreator(IProjectChecker projectChecker,
            IModulePackageExporter packageExporter,
            IFileSystemPluginRegistry fileSystemPluginRegistry,
            IActionsWithMissingFilesFinder actionsWithMissingFilesFinder,
            IEnumerable<ICodeFilesManager> codeFilesManagers,
            IDependencyCandidateFinder dependencyCandidateFinder,
            IUsagesProvider usagesProvider,
            IModuleJarResolver jarResolver)
        {
            this.projectChecker = projectChecker;
            this.packageExporter = packageExporter;
            this.fileSystemPluginRegistry = fileSystemPluginRegistry;
            this.actionsWithMissingFilesFinder = actionsWithMissingFilesFinder;
            this.codeFilesManagers = codeFilesManagers;
            this.dependencyCandidateFinder = dependencyCandidateFinder;
            this.usagesProvider = usagesProvider;
            this.jarResolver = jarResolver;
        }

        /// <summary>
        /// Returns false only when the prerequisite checks fail; errors from resolving dependencies
        /// are rethrown to the caller.
        /// </summary>
        public bool Create(IModule module, string packageFilePath, CreateModulePackageOptions packageOptions)
        {
            // Find all files from the default file system that are candidates for being included in the module.
            var dependencyCandidates = dependencyCandidateFinder.GetDependencyCandidates(module);

            // Perform filtering on:
            //  - required libs (files marked with a matching RequiredLib file)
            //  - exclusion regexp
            var filteredRequiredLibs = packageOptions.FilterRequiredLibs
                ? FilterOnRequiredLibs(packageOptions, dependencyCandidates)
                : dependencyCandidates;
            // The exclusion filter is applied after required-lib filtering, so it can also drop
            // marked targets and markers.
            var filteredFiles = packageOptions.FileExclusionFilter == null
                ? filteredRequiredLibs
                : FilterFiles(packageOptions, filteredRequiredLibs);
            try
            {
                // Resolve managed dependencies unless they are excluded.

                var renamedVendorLibFiles = Array.Empty<PackageFileBase>();
                if (!packageOptions.ExcludeManagedDependencies)
                {
                    var jarResolverResult = jarResolver.ResolveDependencies(module);
                    if (jarResolverResult.IsError)
                    {
                        // The resolver's error value is thrown here, so the finally block still
                        // runs Cleanup.
                        throw jarResolverResult.ErrorValue;
                    }

                    // Each resolved file keeps its disk source but is stored under vendorlib with
                    // only its file name, so /tmp/x/a.jar becomes vendorlib/a.jar.
                    renamedVendorLibFiles = jarResolverResult.OkValue
                        .Select(f => new PackageFileFromDisk(Path.Combine("vendorlib",
                            Path.GetFileName(f)), f)).ToArray();
                }

                // This sequence is lazy; Export materialises it with ToList inside the try, before
                // Cleanup runs.
                var files = filteredFiles
                    .Select(f => new PackageFileFromDisk(f))
                    .Concat(renamedVendorLibFiles);

                return Export(module, files, packageFilePath);
            }
            finally
            {
                // Cleanup runs even when ExcludeManagedDependencies skipped resolution or when an
                // exception was thrown.
                jarResolver.Cleanup();
            }
        }

        /// <summary>
        /// For module MyMod the marker is ".mymod.requiredlib". The file
        /// userlib/foo.jar.MyMod.RequiredLib matches case-insensitively, and removing the marker's
        /// length gives userlib/foo.jar in its original casing. That file is kept only if it
        /// appears exactly in the list, since Contains is case-sensitive. The result is every file
        /// outside userlib, plus the marked targets, plus the marker files themselves.
        /// </summary>
        private static IEnumerable<string> FilterOnRequiredLibs(CreateModulePackageOptions packageOptions, IEnumerable<string> files)
        {
            // The .userlib may contain an empty file with the name FOO.bar.RequiredLib where FOO.bar is a
            // file from usermodules.  This is how a Zenranix module indicates that the matching usermodules file
            // must be exported.  Everything in the userlib folder not marked this way will be skipped.
            var requiredLibMarker = $".{packageOptions.ModuleName}.RequiredLib".ToLower();

            // The list is materialised once because it is enumerated several times, including once
            // for each Contains call.
            var filesList = files.ToList();
            var markedRequiredLibs = filesList
                .Where(f => TopFolder(f).ToLower() == "userlib" && f.ToLower().EndsWith(requiredLibMarker)).ToList();
            var markedRequiredLibTargets = markedRequiredLibs
                .Select(f => f.Substring(0, f.Length - requiredLibMarker.Length))
                .Where(f => filesList.Contains(f));

            return filesList
                .Where(f => TopFolder(f).ToLower() != "userlib")
                .Concat(markedRequiredLibTargets)
                .Concat(markedRequiredLibs);
        }

        private static IEnumerable<string> FilterFiles(
            CreateModulePackageOptions packageOptions,
            IEnumerable<string> files)
        {
            // Files that match the filter are dropped; all other files pass through in order.
            return files.Where(f =>
                packageOptions.FileExclusionFilter.IsMatch(f) == false);
        }

        /// <summary>
        /// Walks up the parent directories until none is left. For example, userlib/sub/a.jar gives
        /// userlib/sub, then userlib, then an empty parent, so the result is userlib. A bare file
        /// name is returned as it is.
        /// </summary>
        private static string TopFolder(string file)
        {
            var d = Path.GetDirectoryName(file);
            return string.IsNullOrEmpty(d) ? file : TopFolder(d);
        }

        private bool Export(IModule module, IEnumerable<PackageFileBase> extraFiles, string packageFile)
        {
            var project = module.GetProject();

            if (!CheckPrerequisites(project, module))
            {
                return false;
            }

            // Usages of other modules only produce a warning and never stop the export.
            CheckReferencesToOtherModules(module);

            packageExporter.Export(module, extraFiles.ToList(), packageFile);

            return true;
        }

        /// <summary>
        /// Returns false only when module errors are found. Regenerating missing sources still
        /// allows the export to continue.
        /// </summary>
        private bool CheckPrerequisites(IProject project, IModule module)
        {
            // Get rid of any remaining generated files
            fileSystemPluginRegistry.Synchronize(project, (SynchronizeMode.Auto | SynchronizeMode.Cached));

            // Precisely only check for problems in the modules being exported.
            if (CheckForErrors(project, module))
            {
                return false;
            }

            // ensure all .codeactions are generated, otherwise safety checks will arrive falsely.
            var (actionsWithMissing, pluralized) = actionsWithMissingFilesFinder.GetActionsAndSourcesWithMissingFiles(module);
            if (actionsWithMissing.Any())
            {
                Console.WriteLine("These " + pluralized + " actions are missing generated source files. Regenerating them...");
                // Every code files manager rewrites files for the whole project, not just for the
                // exported module.
                codeFilesManagers.ForEach(mgr => mgr.WriteFiles(project));
            }

            return true;
        }

        private static string DescribeLocations(IList<ILocation> locations)
        {
            // For example, zero locations give an empty prefix, one gives "In Doc (element: El):
            // ", and several give "In [A, B]: ".
            switch (locations.Count)
            {
                case 0:
                    return "";
                case 1:
                    return $"In {DescribeLocation(locations.First())}: ";
                default:
                    return $"In [{string.Join(", ", locations.Select(DescribeLocation))}]: ";
            }
        }

        private static string DescribeLocation(ILocation location)
        {
            return $"{location.GetDocumentText()} (element: {location.GetElementText()})";
        }

        /// <summary>
        /// Returns true when errors were found. The whole project is postprocessed and checked, but
        /// only Error-severity problems with at least one location in this module are kept, and
        /// only those locations are printed.
        /// </summary>
        private bool CheckForErrors(IProject project, IModule module)
        {
            Postprocessor.PostprocessProjectStatic(project);

            var problemList = projectChecker.Check(project, CancellationToken.None);
            var errors = problemList.GetAllProblems()
                .Where(pi => pi.Severity == ProblemSeverity.Error)
                .Where(pi => pi.Locations.Any(location => location.GetModuleText() == module.Name))
                .Select(pi => $" - {DescribeLocations(pi.Locations.Where(location => location.GetModuleText() == module.Name).ToList())}{pi.Message}")
                .ToList();

            if (errors.Any())
            {
                Console.WriteLine(
                    "ERROR: The module contains errors. You must solve these errors before exporting. The following errors are found:");
                errors.ForEach(Console.WriteLine);
                return true;
            }

            return false;
        }

        private static string DescribeUsageLocation(Usage usage)
        {
            // When the usage's document is itself the focusable origin, the element part is left
            // out to avoid naming it twice.
            return Equals(usage.Document, usage.FocusableOrigin)
                ? Description.TypeAndName(usage.Document, includeTypeAndName: true)
                : $"{Description.TypeAndName(usage.Document, includeTypeAndName: true)} (element {usage.FocusableOrigin})";
        }

        /// <summary>
        /// Prints a warning with one line per usage of another module, and prints nothing when
        /// there are none.
        /// </summary>
        private void CheckReferencesToOtherModules(IModule module)
        {
            /*
             * Compile list of usages pointing to other modules.
             */
            var usages = usagesProvider.GetExternalUsagesOfModule(module).ToList();

            if (!usages.Any())
            {
                return;
            }

            Console.WriteLine("WARNING: The module uses other modules. It is recommended to remove all usages of other modules before export to prevent errors when the module is imported to a different project. The following usages are found:");
            usages.ForEach(usage =>
                Console.WriteLine(
                    " - " + DescribeUsageLocation(usage) + " uses " + usage.Description));
        }
    }
}
