namespace Zenranix.MelroDex.ModuleImport
{
    // ReSharper disable once InconsistentNaming
    public static class ModuleImportExitCodes
    {
        // cannot import a protected module
        public const int ModuleIsProtected = 1;
        // cannot import a theme module
        public const int ModuleIsTheme = 2;
        public const int ProjectContainsThisModuleName = 3;
        public const int ModuleNotFoundInPackage = 4;
        public const int ProjectVersionNotSupported = 5;
        public const int ProjectLoadFailed = 6;
        public const int ModuleLoadFailed = 7;
        public const int ImportFailed = 8;
        public const int FileDoesNotExist = 9;
    }
}
