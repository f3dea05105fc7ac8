// Stand-in for Zenranix Studio Pro's modeler: add-on (protected) modules (Zenranix.Modeler.ProtectedModules).
// The importer loads every modules/*.mxmodule of an app, a module package, and adds its module read-only to the
// project's ProtectedModules as ApiModule, contents and all; the unlocker runs an action with those contents open.
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Packages.Export;
using Zenranix.Modeler.Packages.Metadata;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.ProtectedModules
{
    public interface IProtectedModulesImporter
    {
        void ImportProtectedModules(string projectDir, Project project, SynchronizeMode mode);
    }

    [Service]
    public class ProtectedModulesImporter(IPackageImporter packageImporter, IModelerPackageImporter modelerPackageImporter) : IProtectedModulesImporter
    {
        public void ImportProtectedModules(string projectDir, Project project, SynchronizeMode mode)
        {
            var folder = Path.Combine(projectDir, ProtectedModuleExportItem.ModulesFolder);
            var files = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*" + ProtectedModuleExportItem.Extension).Order(StringComparer.Ordinal)
                : Enumerable.Empty<string>();
            foreach (var file in files)
            {
                using var zipFile = packageImporter.ReadZipFile(file);
                var package = modelerPackageImporter.ReadPackageXml(zipFile, PackageType.Mpk);
                var module = modelerPackageImporter.LoadProject(zipFile, package.ProjectFilePath).GetModules()
                                 .SingleOrDefault(m => m.Name == package.ModuleName)
                             ?? throw new InvalidDataException($"The add-on module package '{file}' holds no module '{package.ModuleName}'.");
                project.ProtectedModules.RemoveAll(m => m.FilePath == file);
                project.ProtectedModules.Add(new ProtectedModule(file, module));
            }
        }
    }

    public interface IProtectedModulesUnlocker
    {
        T Do<T>(bool unlock, Func<T> action);
    }

    /// <summary>Runs an action with the protected modules' contents open: the stand-in loads them open (ApiModule holds the whole module), so there is nothing to unlock.</summary>
    [Service]
    public class ProtectedModulesUnlocker : IProtectedModulesUnlocker
    {
        public T Do<T>(bool unlock, Func<T> action) => action();
    }
}
