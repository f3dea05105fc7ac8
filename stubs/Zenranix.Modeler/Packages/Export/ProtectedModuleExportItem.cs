// Stand-in for Zenranix Studio Pro's modeler: a Protected module that a solution package carries as an add-on
// module package, modules/<Module>.mxmodule, in place of its files (Zenranix.Modeler.Packages.Export).
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Dependencies;
using Zenranix.Modeler.Main.FileSystems;

namespace Zenranix.Modeler.Packages.Export
{
    public interface IProtectedModuleExportItem
    {
        IModule Module { get; }

        /// <summary>The module's files, which go into its package.</summary>
        IList<PackageFileBase> AdditionalFiles { get; }

        /// <summary>The module's own folders (relative to the app folder), left out of the solution's files.</summary>
        IEnumerable<string> ModuleDirectories { get; }

        /// <summary>Where the module package is written, relative to the app folder and absolute.</summary>
        string RelativeExportPath { get; }
        string AbsoluteExportPath { get; }

        /// <summary>The module package's path in the solution package.</summary>
        string RelativeSolutionPath { get; }
    }

    public class ProtectedModuleExportItem : IProtectedModuleExportItem
    {
        public const string ModulesFolder = "modules";
        public const string Extension = ".mxmodule";

        private ProtectedModuleExportItem(IModule module, IList<PackageFileBase> additionalFiles, IEnumerable<string> moduleDirectories, string relativeExportPath)
        {
            Module = module;
            AdditionalFiles = additionalFiles;
            ModuleDirectories = moduleDirectories;
            RelativeExportPath = relativeExportPath;
        }

        public IModule Module { get; }
        public IList<PackageFileBase> AdditionalFiles { get; }
        public IEnumerable<string> ModuleDirectories { get; }
        public string RelativeExportPath { get; }
        public string AbsoluteExportPath => Module.GetProject().ToAbsolutePath(RelativeExportPath);
        public string RelativeSolutionPath => $"{ModulesFolder}/{Module.Name}{Extension}";

        public static IProtectedModuleExportItem Create(IFileSystemPluginRegistry fileSystemPluginRegistry,
            IDependencyCandidateFinder dependencyCandidateFinder, IModule module, string relativeExportBasePath)
        {
            var files = dependencyCandidateFinder.GetDependencyCandidates(module)
                .Select(f => (PackageFileBase)new PackageFileFromDisk(f)).ToList();
            var directories = fileSystemPluginRegistry.Plugins.Where(p => p.IsPerModule)
                .Select(p => $"{p.Folder}/{module.Name}").ToList();
            return new ProtectedModuleExportItem(module, files, directories, Path.Combine(relativeExportBasePath, module.Name + Extension));
        }
    }
}
