// Stand-in for Zenranix Studio Pro's modeler: the project, its modules and module settings (Zenranix.Modeler.Projects).
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects.Conversions;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility.Versioning;

namespace Zenranix.Modeler.Projects
{
    public enum ModuleTypeFilter
    {
        Regular,
        Project,
        UserOnly,
        UserAndMarketplace,
        CustomModules,
        Both
    }

    public enum AppStoreModuleFilter
    {
        IncludeAllModules,
        IncludeAppStoreModules,
        IncludeMarketplaceModules,
        ExportableTypes,
        OnlyIncludeAuthorRestrictedModules,
        ExcludeMarketplaceModules,
        IncludeOnlyCustomModules
    }

    public enum ModuleExportLevel
    {
        Source,
        Package,
        Protected,
        PublicAPI
    }

    /// <summary>An add-on module loaded read-only from modules/*.mxmodule.</summary>
    public class ProtectedModule
    {
        public ProtectedModule(string filePath, IModule apiModule)
        {
            FilePath = filePath;
            ApiModule = apiModule;
        }

        public string FilePath { get; }
        public IModule ApiModule { get; }
    }

    [StorageType("Projects$Project")]
    public partial class Project : StorageUnit, IProject
    {
        private readonly Dictionary<Guid, StorageUnit> units = new Dictionary<Guid, StorageUnit>();
        private Project systemProject;
        private DatabaseFormat format;

        public List<ProtectedModule> ProtectedModules { get; } = new List<ProtectedModule>();

        public string FilePath { get; private set; }
        public string ProjectDir => Path.GetDirectoryName(FilePath);
        public string Name => Path.GetFileNameWithoutExtension(FilePath);

        /// <summary>The Zenranix version the project was last saved with.</summary>
        public string ProductVersion { get; private set; }

        /// <summary>The metadata the project is written with: its (converted) version and the storage format it was read in.</summary>
        public Metadata Metadata => new Metadata { ProductVersion = ProductVersion, FormatVersion = format };

        public IEnumerable<StorageUnit> Units => units.Values;

        public ProjectSettings Settings => ContainedUnits.OfType<ProjectSettings>().FirstOrDefault();

        public static Project FromUnits(string filePath, Metadata metadata, IEnumerable<StorageUnit> units)
        {
            var all = units.ToList();
            var project = all.OfType<Project>().SingleOrDefault(u => u.ContainerID == u.ID)
                          ?? throw new InvalidDataException($"'{filePath}' holds no project.");
            project.FilePath = Path.GetFullPath(filePath);
            project.ProductVersion = metadata.ProductVersion;
            project.format = metadata.FormatVersion;
            foreach (var unit in all)
            {
                project.AddUnit(unit);
            }
            return project;
        }

        public StorageUnit GetUnit(Guid id) => units.GetValueOrDefault(id);

        public IEnumerable<StorageUnit> GetContainedUnits(Guid containerId) =>
            units.Values.Where(u => u.ContainerID == containerId && u.ID != containerId);

        /// <summary>Adds a unit (and nothing it contains) to the project.</summary>
        public void AddUnit(StorageUnit unit)
        {
            unit.Project = this;
            units[unit.ID] = unit;
        }

        public void AddUnit(StorageUnit unit, StorageObject container, string containmentName)
        {
            unit.ContainerID = container.ID;
            unit.ContainmentName = containmentName;
            AddUnit(unit);
        }

        public IEnumerable<IModule> GetModules(ModuleTypeFilter includeModuleType = ModuleTypeFilter.Regular, AppStoreModuleFilter appStoreFilter = AppStoreModuleFilter.IncludeAllModules)
        {
            var modules = ContainedUnits.OfType<Module>();
            if (appStoreFilter is AppStoreModuleFilter.ExcludeMarketplaceModules or AppStoreModuleFilter.IncludeOnlyCustomModules)
            {
                modules = modules.Where(m => !m.FromAppStore);
            }
            return modules.ToList();
        }

        /// <summary>The System module, which is not stored in the MPR: built in code.</summary>
        public IModule GetSystemModule()
        {
            if (systemProject == null)
            {
                systemProject = Create<Project>();
                systemProject.FilePath = FilePath;
                systemProject.ContainerID = systemProject.ID;
                systemProject.AddUnit(systemProject);
                var module = Create<Module>();
                module.Name = "System";
                systemProject.AddUnit(module, systemProject, "Modules");
                var domainModel = Create<DomainModels.DomainModel>();
                foreach (var entityName in new[] { "User", "FileDocument" })
                {
                    var entity = Create<StorageObject>("DomainModels$Entity");
                    entity.Set("Name", entityName);
                    domainModel.AddToList("Entities", entity);
                }
                systemProject.AddUnit(domainModel, module, "DomainModel");
            }
            return systemProject.GetModules().Single();
        }

        public IEnumerable<ProtectedModule> GetProtectedModules(bool includeSystemModules) => ProtectedModules;

        public void AddModule(IModule module)
        {
            var source = (Module)module;
            foreach (var unit in source.GetAllStorageObjects<StorageUnit>().ToList())
            {
                AddUnit(unit);
            }
            AddUnit(source, this, "Modules");
        }

        public IList<string> ModuleDependencies() =>
            GetModules()
                .SelectMany(m => m.ModuleSettings?.JarDependencies ?? Enumerable.Empty<JarDependency>())
                .Select(d => $"implementation(\"{d.GroupId}:{d.ArtifactId}:{d.Version}\")")
                .ToList();

        public string ToAbsolutePath(string relativePath) => Path.GetFullPath(Path.Combine(ProjectDir, relativePath));

        public bool ConversionNeeded() => Version.Parse(ProductVersion) < ModelerVersion.Current;

        /// <summary>Converts the project to the current modeler version; the version is written when the project is saved.</summary>
        public bool ConvertProject(string filePath, ConversionMode mode)
        {
            if (!Version.TryParse(ProductVersion, out var version) || version < ModelerVersion.OldestSupported || version > ModelerVersion.Current)
            {
                return false;
            }
            ProductVersion = ModelerVersion.Current.ToString();
            return true;
        }

        /// <summary>Nothing in the stand-in caches the project's structure, so there is no one to tell.</summary>
        public void RaiseStructureChanged(object changedObject = null)
        {
        }
    }

    [StorageType("Projects$Module")]
    public partial class Module : StorageUnit, IModule
    {
        public string Name
        {
            get => Get<string>("Name");
            set => Set("Name", value);
        }

        public bool FromAppStore => Get<bool>("FromAppStore");

        public bool IsThemeModule => Get<bool>("IsThemeModule");

        public ModuleSettings ModuleSettings => ContainedUnits.OfType<ModuleSettings>().FirstOrDefault();

        public IProject GetProject() => Project;
    }

    [StorageType("Projects$ModuleSettings")]
    public partial class ModuleSettings : StorageUnit
    {
        public string Version
        {
            get => Get<string>("Version");
            set => Set("Version", value);
        }

        public ModuleExportLevel ExportLevel => Get<ModuleExportLevel>("ExportLevel");

        public IEnumerable<JarDependency> JarDependencies => GetList<JarDependency>("JarDependencies");
    }

    [StorageType("Projects$JarDependency")]
    public class JarDependency : StorageObject
    {
        public string GroupId => Get<string>("GroupId");
        public string ArtifactId => Get<string>("ArtifactId");
        public string Version => Get<string>("Version");
    }

    [StorageType("Projects$Folder")]
    public class Folder : StorageUnit
    {
    }
}

namespace Zenranix.Modeler.Projects.Conversions
{
    public enum ConversionMode
    {
        ToLatest,
        ShowConversionErrors
    }
}

namespace Zenranix.Modeler.Projects.Postprocessing
{
    public static class Postprocessor
    {
        /// <summary>Finishes loading: lets the parts that follow the project's structure see it.</summary>
        public static void PostprocessProjectStatic(IProject project) => project.RaiseStructureChanged();
    }
}
