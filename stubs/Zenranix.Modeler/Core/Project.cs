// Stand-in for Zenranix Studio Pro's modeler: the project and module interfaces (Zenranix.Modeler.Core).
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.Core
{
    public interface IProject : IStorageUnit
    {
        new Guid ID { get; set; }
        string Name { get; }
        string FilePath { get; }
        string ProjectDir { get; }
        ProjectSettings Settings { get; }
        IEnumerable<IModule> GetModules(ModuleTypeFilter includeModuleType = ModuleTypeFilter.Regular, AppStoreModuleFilter appStoreFilter = AppStoreModuleFilter.IncludeAllModules);
        IModule GetSystemModule();
        IEnumerable<ProtectedModule> GetProtectedModules(bool includeSystemModules);
        void AddModule(IModule module);
        IList<string> ModuleDependencies();
        string ToAbsolutePath(string relativePath);
        bool ConversionNeeded();
        void RaiseStructureChanged(object changedObject = null);
    }

    public interface IModule : IStorageUnit
    {
        string Name { get; }
        bool FromAppStore { get; }
        bool IsThemeModule { get; }
        ModuleSettings ModuleSettings { get; }
        IProject GetProject();
    }

    public interface IProjectManager
    {
        IProject Project { get; set; }
        void RaiseProjectOpened(bool isNewProject);
    }

    [Service]
    public class ProjectManager : IProjectManager
    {
        public IProject Project { get; set; }

        /// <summary>Nothing in the stand-in follows a project being opened, so there is no one to tell.</summary>
        public void RaiseProjectOpened(bool isNewProject)
        {
        }
    }
}
