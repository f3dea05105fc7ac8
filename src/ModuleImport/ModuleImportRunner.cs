/*
 * Imports a module package (.mpk) into a project file. It first loads the module from the package,
 * then loads the project. Only after both succeed does it check for a name clash, extract the
 * package files into the project's folder, add the module and save the project back to the same
 * path. All loaded objects are held in a ModuleImportContext that is disposed when Run returns.
 * Input problems return a code built from InputValidationError, the parameter position and a
 * specific reason. Later failures use ExecutionError or OutputError.
 */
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
            using var importContext = new ModuleImportContext();
            var fullPathToMpk = Path.GetFullPath(moduleImportOptions.FilePathToMpk);
            var mpkAttempt = TryExtractModule(fullPathToMpk, importContext);

            // The helpers return 0 on success and a positive reason code otherwise. A module
            // problem is tagged FirstParameter and a project problem SecondParameter, so the
            // module is validated before the project is touched.
            if (mpkAttempt > 0) //exit if mpk can't be loaded
                return MxExitCodes.Get(MxExitCodes.InputValidationError, MxExitCodes.FirstParameter, mpkAttempt);

            var fullMprPath = Path.GetFullPath(moduleImportOptions.FilePathToMpr);
            var mprAttempt = TryExtractProject(fullMprPath, importContext);

            if (mprAttempt > 0)
                return MxExitCodes.Get(MxExitCodes.InputValidationError, MxExitCodes.SecondParameter, mprAttempt);

            // Reached only after both inputs have loaded, and before any file is written into the
            // project folder.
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
                    return MxExitCodes.Get(MxExitCodes.ExecutionError, ModuleImportExitCodes.ProjectContainsThisModuleName);
                }

                var projectDir = Path.GetDirectoryName(fullMprPath); //e.g. C:\MyStudioProApp
                Console.WriteLine($"Extracting module files into {projectDir}");

                // Extraction runs before AddModule and the save, so a failed extraction returns
                // before the project is changed or saved.
                var extractMpkResult = packageExtractor.Extract(importContext.ZipFile,
                    importContext.ModulePackage.FilePaths, projectDir);

                if (extractMpkResult.Failed)
                {
                    return MxExitCodes.Get(MxExitCodes.ExecutionError, ModuleImportExitCodes.ImportFailed);
                }

                Console.WriteLine(
                    $"Adding module {importContext.Module.Name} into  project {importContext.Project.Name}");
                importContext.Project.AddModule(importContext.Module);

                Console.WriteLine($"Saving project {importContext.Project.Name} as {fullMprPath}");
                // The project is saved over the same path it was loaded from.
                mprHandler.SaveMpr(importContext.Project, fullMprPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return MxExitCodes.Get(MxExitCodes.OutputError, ModuleImportExitCodes.ImportFailed);
            }

            return 0;
        }

        /// <summary>
        /// Fills ZipFile, ModulePackage and Module in the context. It returns 0 only when the file
        /// exists and has the .mpk extension, its package XML and project load, exactly one user
        /// module matches the package's module name, and that module is not a theme module.
        /// </summary>
        private int TryExtractModule(string fullPathToMpk, ModuleImportContext moduleImportContext)
        {
            if (!File.Exists(fullPathToMpk))
            {
                Console.WriteLine($"Module: \"{fullPathToMpk}\" does not exist.");
                return ModuleImportExitCodes.FileDoesNotExist;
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
                // The match ignores case. SingleOrDefault throws when more than one module
                // matches, and the catch below turns that into ModuleLoadFailed. When none
                // matches, the result is null.
                moduleImportContext.Module = packageProject.GetModules(ModuleTypeFilter.UserOnly,
                        AppStoreModuleFilter.IncludeAppStoreModules)
                    .SingleOrDefault(m =>
                        m.Name.Equals(moduleImportContext.ModulePackage.ModuleName,
                            StringComparison.InvariantCultureIgnoreCase));

                if (moduleImportContext.Module == null)
                {
                    // no module 
                    return ModuleImportExitCodes.ModuleNotFoundInPackage;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return ModuleImportExitCodes.ModuleLoadFailed; //probably a failure in reading the zip.
            }

            var extractModuleValidation = ValidateModule(moduleImportContext.Module);

            if (extractModuleValidation > 0)
            {
                return extractModuleValidation;
            }

            return 0;
        }

        /// <summary>
        /// Both extensions are compared ignoring case. ".mxmodule" gives ModuleIsProtected. Any
        /// other extension except ".mpk", including none at all, gives the literal code 1.
        /// </summary>
        private int ValidateMpkFileExtension(string fullPathToMpk)
        {
            var extension = Path.GetExtension(fullPathToMpk);

            if (extension.Equals(".mxmodule", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine("Importing protected module is not supported");
                return ModuleImportExitCodes.ModuleIsProtected;
            }

            if (!extension.Equals(".mpk", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine($"Unknown module package extension: {extension}");
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// A theme module is rejected even when it was found in the package.
        /// </summary>
        private int ValidateModule(IModule? module)
        {
            if (module == null)
            {
                Console.WriteLine("Module not found in package.");
                return ModuleImportExitCodes.ModuleNotFoundInPackage;
            }

            if (module.IsThemeModule)
            {
                Console.WriteLine("Importing theme module is not supported");
                return ModuleImportExitCodes.ModuleIsTheme;
            }

            return 0;
        }

        /// <summary>
        /// Checks existence, then the file version, then loads the project. The project is stored
        /// in the context only when all three succeed.
        /// </summary>
        private int TryExtractProject(string fullMprPath, ModuleImportContext moduleImportContext)
        {
            if (!File.Exists(fullMprPath))
            {
                Console.WriteLine($"Project: \"{fullMprPath}\" does not exist.");
                return ModuleImportExitCodes.FileDoesNotExist;
            }

            var projectVersionValidation = ValidateProjectFileVersion(fullMprPath);

            if (projectVersionValidation > 0)
            {
                return projectVersionValidation;
            }

            var projectResult = LoadProject(fullMprPath);

            if (projectResult.Failed)
            {
                // Exception may be null on a failed result, in which case an empty line is
                // printed.
                Console.WriteLine(projectResult.Exception?.Message);
                return ModuleImportExitCodes.ProjectLoadFailed;
            }

            moduleImportContext.Project = projectResult.Value;
            return 0;
        }

        /// <summary>
        /// Any exception from the version check maps to ProjectVersionNotSupported, whatever its
        /// cause.
        /// </summary>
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
                return ModuleImportExitCodes.ProjectVersionNotSupported;
            }
        }

        /// <summary>
        /// Both a failed result and a thrown exception become a failed Result. On success,
        /// RaiseStructureChanged is called on the loaded project before the result is returned.
        /// </summary>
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
