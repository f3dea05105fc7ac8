// Stand-in for Zenranix Studio Pro's modeler: the files a module takes along when exported (Zenranix.Modeler.Dependencies):
// its folders in the per-module file-system plugin folders (javasource/<module>/, javascriptsource/<module>/,
// themesource/<module>/) and everything in userlib/. Paths are relative to the app folder, with '/' separators.
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.Dependencies
{
    public interface IDependencyCandidateFinder
    {
        IEnumerable<string> GetDependencyCandidates(IModule module);
    }

    [Service]
    public class DependencyCandidateFinder(IFileSystemPluginRegistry fileSystemPluginRegistry) : IDependencyCandidateFinder
    {
        private const string UserLibFolder = "userlib";

        public IEnumerable<string> GetDependencyCandidates(IModule module)
        {
            var project = module.GetProject();
            return fileSystemPluginRegistry.Plugins
                .Where(p => p.IsPerModule || p.Folder == UserLibFolder)
                .SelectMany(p => p.GetProjectFiles(project)
                    .Where(f => !p.IsPerModule || f.StartsWith($"{p.Folder}/{module.Name}/", StringComparison.Ordinal)))
                .ToList();
        }
    }
}
