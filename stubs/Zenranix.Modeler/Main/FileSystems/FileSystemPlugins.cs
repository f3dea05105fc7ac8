// Stand-in for Zenranix Studio Pro's modeler: the file-system plugins (Zenranix.Modeler.Main.FileSystems).
// Each plugin owns one folder of the app; it lists the files there that packages carry. Synchronizing makes
// the disk follow the model: every module of the app gets its folder in the per-module plugin folders.
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.Main.FileSystems
{
    [Flags]
    public enum SynchronizeMode
    {
        Auto = 1,
        Cached = 2,
        Export = 4,
        Modal = 8,
        ImportOverwrite = 16,
        UpdateTargetWhenModified = 32,
        ImportBinaryOnly = 64
    }

    public interface IFileSystemPlugin
    {
        /// <summary>The folder of the app the plugin owns, e.g. "javasource".</summary>
        string Folder { get; }

        /// <summary>Whether the folder holds one subfolder per module.</summary>
        bool IsPerModule { get; }

        /// <summary>The files in the folder, relative to the app folder, with '/' separators.</summary>
        IEnumerable<string> GetProjectFiles(IProject project);
    }

    public interface IFileSystemPluginRegistry
    {
        IEnumerable<IFileSystemPlugin> Plugins { get; }

        bool Synchronize(IProject project, SynchronizeMode mode);

        void AddSynchronizeStep(IProcess process, Func<IProject> getProject, SynchronizeMode mode);
    }

    public class FolderPlugin(string folder, bool isPerModule) : IFileSystemPlugin
    {
        public string Folder { get; } = folder;
        public bool IsPerModule { get; } = isPerModule;

        public IEnumerable<string> GetProjectFiles(IProject project)
        {
            var directory = Path.Combine(project.ProjectDir, Folder);
            return Directory.Exists(directory)
                ? Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
                    .Select(f => PathUtil.ToUnixStyle(Path.GetRelativePath(project.ProjectDir, f))).Order(StringComparer.Ordinal).ToList()
                : Enumerable.Empty<string>();
        }
    }

    [Service]
    public class FileSystemPluginRegistry : IFileSystemPluginRegistry
    {
        private readonly IFileSystem fileSystem;

        public FileSystemPluginRegistry(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public IEnumerable<IFileSystemPlugin> Plugins { get; } = new IFileSystemPlugin[]
        {
            new FolderPlugin("javasource", true),
            new FolderPlugin("javascriptsource", true),
            new FolderPlugin("themesource", true),
            new FolderPlugin("theme", false),
            new FolderPlugin("userlib", false),
            new FolderPlugin("widgets", false),
            new FolderPlugin("modules", false),
            new FolderPlugin("resources", false)
        };

        public bool Synchronize(IProject project, SynchronizeMode mode)
        {
            if ((mode & (SynchronizeMode.Export | SynchronizeMode.Auto | SynchronizeMode.Modal)) == 0)
            {
                return Directory.Exists(project.ProjectDir);
            }
            try
            {
                var modules = project.GetModules();
                foreach (var plugin in Plugins.Where(p => p.IsPerModule))
                {
                    foreach (var module in modules)
                    {
                        fileSystem.CreateDirectory(Path.Combine(project.ProjectDir, plugin.Folder, module.Name));
                    }
                }
                return true;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void AddSynchronizeStep(IProcess process, Func<IProject> getProject, SynchronizeMode mode) =>
            process.AddStep(Localizations.NotI18n("Synchronize with the file system"), false, info =>
            {
                if (!Synchronize(getProject(), mode))
                {
                    info.RequestCancellation();
                }
            });
    }
}
