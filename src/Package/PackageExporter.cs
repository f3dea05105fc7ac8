/*
 * Runs the steps that every package export shares: load the project, resolve the output folder,
 * then pass both to a caller-supplied callback that builds the package. Each failure before the
 * callback maps to a code in PackageExporterResultCodes. Any exception, including one thrown by
 * the callback, becomes UNKNOWN_EXPORT_ERROR.
 */
using System;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Package;

[Service]
internal class PackageExporter : IPackageExporter
{
    public int Export<T>(T options, Func<IProject, string, int> createPackage) where T : IPackageOptions
    {
        try
        {
            // The type pattern rejects both a null result and any IProject that is not the
            // concrete Project class, and both give code 1.
            if (ProjectUtils.LoadProject(options.TargetFile) is not Modeler.Projects.Project project)
            {
                return PackageExporterResultCodes.WRONG_PROJECT_FILE;
            }

            var outputDir = ProjectUtils.GetOutputFolder(options.PackageDir, project);
            if (outputDir == null)
            {
                return PackageExporterResultCodes.OUTPUT_FOLDER_NOT_DETERMINED;
            }

            // The callback's code is returned unchanged; only 0 prints the success message.
            var result = createPackage(project, outputDir);

            if(result == 0)
            {
                Console.WriteLine("Export successful.");
            }

            return result;
        }
        catch (Exception)
        {
            return PackageExporterResultCodes.UNKNOWN_EXPORT_ERROR;
        }
    }
}

/// <summary>
/// These are numeric exit codes for package export; 0 is not among them, because Export treats a
/// callback result of 0 as success.
/// </summary>
public static class PackageExporterResultCodes
{
    public static int WRONG_PROJECT_FILE = 1;
    public static int OUTPUT_FOLDER_NOT_DETERMINED = 2;
    public static int INVALID_MODULE_NAME = 3;
    public static int UNKNOWN_EXPORT_ERROR = 4;
}
