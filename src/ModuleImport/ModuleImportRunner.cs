using System.Linq;
using Zenranix.MelroDex.Convert;
using Zenranix.MelroDex.ExitCodes;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Packages.Metadata;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.ModuleImport
{
    [Service]
    internal class ModuleImportRunner : IModuleImportRunner
    {
        private readonly IMprHandler mprHandler;
        private readonly IModelerPackageImporter modelerPackageImporter;
        private readonly IPackageImporter packageImporter;
        private readonly IPackageExtractor packageExtractor;

        public ModuleImportRunner(
            IMprHandler mprHandler,
            IModelerPackageImporter modelerPackageImporter,
            IPackageImporter packageImporter,
            IPackageExtractor packageExtractor)
        {
            this.mprHandler = mprHandler;
            this.modelerPackageImporter = modelerPackageImporter;
            this.packageImporter = packageImporter;
            this.packageExtractor = packageExtractor;
        }

        public int Run(ModuleImportOptions moduleImportOptions)
        {
            var importContext = new ModuleImportContext();
            var fullPathToMpk = Path.GetFullPath(moduleImportOptions.FilePathToMpk);
            var mpkAttempt = TryExtractModule(fullPathToMpk, importContext);

            if (mpkAttempt > 0) //exit if mpk can't be loaded
                return MxExitCodes.Get(100, 10, mpkAttempt);

            var fullMprPath = Path.GetFullPath(moduleImportOptions.FilePathToMpr);
            var mprAttempt = TryExtractProject(fullMprPath, importContext);

            if (mprAttempt > 0)
                return MxExitCodes.Get(100, 20, mprAttempt);

            ProjectUtils.AddProjectDirAsAllowedPath(fullMprPath);

            Console.WriteLine($"Importing module {importContext.Module.Name} into project {importContext.Project.Name}");
            try
            {
                // check if module with same name exists
                if (importContext.Project.GetModules(ModuleTypeFilter.UserAndMarketplace,
                        AppStoreModuleFilter.IncludeAppStoreModules).Count(mod => mod.Name == importContext.Module.Name) >
                    0)
                {
                    Console.WriteLine($"Module '{importContext.Module.Name}' already exist in the app.");
                    return MxExitCodes.Get(300, 3);
                }

                var projectDir = Path.GetDirectoryName(fullMprPath); //e.g. C:\MyStudioProApp
                Console.WriteLine($"Extracting module files into {projectDir}");

                var extractMpkResult = packageExtractor.Extract(importContext.ZipFile,
                    importContext.ModulePackage.FilePaths, projectDir);

                if (extractMpkResult.Failed)
                {
                    return MxExitCodes.Get(300, 8);
                }

                Console.WriteLine(
                    $"Adding module {importContext.Module.Name} into  project {importContext.Project.Name}");
                importContext.Project.AddModule(importContext.Module);

                Console.WriteLine($"Saving project {importContext.Project.Name} as {fullMprPath}");
                mprHandler.SaveMpr(importContext.Project, fullMprPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return MxExitCodes.Get(200, 8);
            }

            return 0;
        }

        private int TryExtractModule(string fullPathToMpk, ModuleImportContext moduleImportContext)
        {
            if (!File.Exists(fullPathToMpk))
            {
                Console.WriteLine($"Module: \"{fullPathToMpk}\" does not exist.");
                return 9;
            }

            var validationResult = ValidateMpkFileExtension(fullPathToMpk);

            if (validationResult > 0)
            {
                return validationResult;
            }

            try
            {
                moduleImportContext.ZipFile = packageImporter.ReadZipFile(fullPathToMpk);
                moduleImportContext.ModulePackage =
                    modelerPackageImporter.ReadPackageXml(moduleImportContext.ZipFile, PackageType.Mpk);
                var packageProject = modelerPackageImporter.LoadProject(moduleImportContext.ZipFile,
                    moduleImportContext.ModulePackage.ProjectFilePath);
                moduleImportContext.Module = packageProject.GetModules(ModuleTypeFilter.UserOnly,
                        AppStoreModuleFilter.IncludeAppStoreModules)
                    .SingleOrDefault(m =>
                        m.Name.Equals(moduleImportContext.ModulePackage.ModuleName,
                            StringComparison.InvariantCultureIgnoreCase));

                if (moduleImportContext.Module == null)
                {
                    // no module 
                    return 4;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 7; //probably a failure in reading the zip.
            }

            var extractModuleValidation = ValidateModule(moduleImportContext.Module);

            if (extractModuleValidation > 0)
            {
                return extractModuleValidation;
            }

            return 0;
        }

        private int ValidateMpkFileExtension(string fullPathToMpk)
        {
            var extension = Path.GetExtension(fullPathToMpk);

            if (extension.Equals(".mxmodule", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine("Importing protected module is not supported");
                return 1;
            }

            if (!extension.Equals(".mpk", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine($"Unknown module package extension: {extension}");
                return 1;
            }

            return 0;
        }

        private int ValidateModule(IModule? module)
        {
            if (module == null)
            {
                Console.WriteLine("Module not found in package.");
                return 4;
            }

            if (module.IsThemeModule)
            {
                Console.WriteLine("Importing theme module is not supported");
                return 2;
            }

            return 0;
        }

        private int TryExtractProject(string fullMprPath, ModuleImportContext moduleImportContext)
        {
            if (!File.Exists(fullMprPath))
            {
                Console.WriteLine($"Project: \"{fullMprPath}\" does not exist.");
                return 9;
            }

            var projectVersionValidation = ValidateProjectFileVersion(fullMprPath);

            if (projectVersionValidation > 0)
            {
                return projectVersionValidation;
            }

            var projectResult = LoadProject(fullMprPath);

            if (projectResult.Failed)
            {
                Console.WriteLine(projectResult.Exception?.Message);
                return 6;
            }

            moduleImportContext.Project = projectResult.Value;
            return 0;
        }

        private int ValidateProjectFileVersion(string fullPathToMpr)
        {
            try
            {
                var mprVersion = mprHandler.CheckMprVersion(fullPathToMpr);
                Console.WriteLine("The mpr file version is '{0}'.", mprVersion);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 5;
            }
        }

        private Result<IProject> LoadProject(string mprFilePath)
        {
            try
            {
                var result = mprHandler.TryLoadMpr(mprFilePath, true);
                if (result.Failed)
                {
                    return result;
                }

                result.Value.RaiseStructureChanged();
                return result;
            }
            catch (Exception e)
            {
                return Result.Failure<IProject>(e);
            }
        }
    }
}
