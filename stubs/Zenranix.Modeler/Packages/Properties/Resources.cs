// Stand-in for Zenranix Studio Pro's modeler: the texts of the package exporters (Zenranix.Modeler.Packages.Properties).
namespace Zenranix.Modeler.Packages.Properties
{
    public static class Resources
    {
        public static string ExportSolutionPackageTitle => "Export solution package";
        public static string SolutionPackageExporter_PreparingFilesystem => "Preparing the file system";
        public static string SolutionPackageExporter_Finalizing => "Finalizing";
        public static string SolutionPackageExporter_SynchronizingFileSystem => "Synchronizing with the file system";
        public static string SolutionPackageExporter_CheckingActions => "Checking actions";
        public static string SolutionPackageExporter_ExportingProtectedModules => "Exporting protected modules";
        public static string SolutionPackageExporter_CreatingThePackage => "Creating the package";
        public static string SolutionPackageExporter_MissingSourceFilesModules =>
            "Some Java or JavaScript actions of the app's modules are missing their source files. Generate them (deploy the app once) before exporting.";
        public static string SolutionPackageExporter_FilesystemSynchronizationFailed => "Synchronizing the app with the file system failed.";
    }
}
