/*
 * Static helpers shared by commands: loading a .mpr project, registering a project directory as an
 * allowed path on the file system service, picking an output folder, and showing or setting a
 * module's version. LoadProject validates the path, then loads, converts, registers with the
 * project manager and postprocesses the project while its directory is allowed. SetVersion saves
 * the module settings back through the database manager under the same kind of allowed-path scope.
 * User mistakes print a message and return null or 1, while load or conversion failures throw
 * InvalidOperationException. The file system and database manager are resolved once, when the
 * class initializes.
 */
using System;
using System.IO;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Projects.Conversions;
using Zenranix.Modeler.Projects.Postprocessing;

namespace Zenranix.MelroDex
{
    public static class ProjectUtils
    {
        /// <summary>
        /// Resolved in the static initializer, so the service locator must be set up before any
        /// member of this class is first used.
        /// </summary>
        private static readonly IFileSystem fileSystem = DIContainer.ServiceLocator.ObsoleteResolve<IFileSystem>();
        private static readonly IDatabaseManager databaseManager = DIContainer.ServiceLocator.ObsoleteResolve<IDatabaseManager>();

        public static void AddProjectDirAsAllowedPath(IProject project)
        {
            // A null project passes a null directory on, while a non-null project has its
            // ProjectDir checked by ThrowIfNull.
            string dir = project == null ? null : ObjectUtil.ThrowIfNull(project.ProjectDir);
            fileSystem.AddAllowedPath(dir);
        }

        public static void AddProjectDirAsAllowedPath(string mprFilePath)
        {
            // GetFullPath comes first so that a bare name such as App.mpr yields the current
            // directory instead of an empty string.
            string dir = ObjectUtil.ThrowIfNull(Path.GetDirectoryName(Path.GetFullPath(mprFilePath)));
            fileSystem.AddAllowedPath(dir);
        }

        public static Project LoadProject(string targetFile)
        {
            string projectFilePath = Path.GetFullPath(targetFile);
            if (!fileSystem.FileExists(projectFilePath))
            {
                Console.WriteLine("The specified project file '" + projectFilePath + "' doesn't exist.");
                return null;
            }

            // The extension is lower-cased first, so App.MPR is accepted.
            if (Path.GetExtension(projectFilePath).ToLower() != ".mpr")
            {
                Console.WriteLine("Invalid project file at '" + projectFilePath + "'.");
                return null;
            }

            var projectDir = ObjectUtil.ThrowIfNull(Path.GetDirectoryName(projectFilePath));
            return fileSystem.WithAllowedPath(projectDir, () => LoadAndConvertProject(projectFilePath));
        }

        public static string GetOutputFolder(string packageDir, IProject project)
        {
            // A null or empty packageDir falls back to the project directory.
            string outDir = string.IsNullOrEmpty(packageDir) ? project.ProjectDir : packageDir;

            if (string.IsNullOrEmpty(outDir))
            {
                Console.WriteLine("Unable to determine output folder.");
                return null;
            }

            return outDir;
        }

        public static int SetVersion(IProject project, IModule module, string newVersion)
        {
            // Return values are exit-code style: 1 for a rejected version string or an unversioned
            // module, 0 after saving.
            if (!SemVerUtil.IsSemVerFormat(newVersion))
            {
                Console.WriteLine("Version " + newVersion + " not in the correct format.");
                return 1;
            }

            string originalVersion = module.ModuleSettings.Version;
            if (module.ModuleSettings.ExportLevel == ModuleExportLevel.Package)
            {
                Console.WriteLine($"Setting module '{module.Name}' version to {newVersion}...");
                module.ModuleSettings.Version = newVersion;
            }
            else
            {
                Console.WriteLine("Module '" + module.Name + "' does not have a version.");
                return 1;
            }
            // Writes only the module settings back to the project file.
            SaveModule(project, module);

            Console.WriteLine("Module version changed from " + originalVersion + " to " + newVersion);
            return 0;
        }

        public static int ShowVersion(IModule module)
        {
            if (module.ModuleSettings.ExportLevel == ModuleExportLevel.Package)
            {
                Console.WriteLine(module.ModuleSettings.Version);
                return 0;
            }

            Console.WriteLine("Module '" + module.Name + "' does not have a version.");
            return 1;
        }
        private static void SaveModule(IProject project, IModule module)
        {
            string dir = ObjectUtil.ThrowIfNull(project.ProjectDir);
            fileSystem.WithAllowedPath(dir, () =>
            {
                databaseManager.Do(project.FilePath, db =>
                {
                    db.Save(module.ModuleSettings);
                });
            });
        }

        private static Project LoadAndConvertProject(string projectFilePath)
        {
            // A null load becomes an exception, as does a failed conversion below; the null return
            // of LoadProject is reserved for bad paths.
            Project project = databaseManager.Do(projectFilePath, db => db.Load<Project>());
            if (project == null)
            {
                throw new InvalidOperationException("The project in '" + projectFilePath + "' could not be loaded.");
            }
            if (!project.ConvertProject(projectFilePath, ConversionMode.ShowConversionErrors))
            {
                throw new InvalidOperationException("The project could not be converted.");
            }

            // Allows the resolving of IDs in copied units
            DIContainer.ServiceLocator.ObsoleteResolve<IProjectManager>().Project = project;

            // Runs only after the project has been registered with the project manager above.
            Postprocessor.PostprocessProjectStatic(project);

            return project;
        }
    }
}
