/*
 * Console-based answers for project file initialization: messages and exceptions go to standard
 * output. Every decision returns a fixed value. Debug logging and continuing after load failures
 * are declined, and restore always fails.
 */
namespace Zenranix.MelroDex.Create;

using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.ProjectHandling.Creators;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using System;

[Service]
internal class ProjectFileInitializerConsoleStrategy : IProjectFileInitializerStrategy
{
    public void ReportError(string message, Exception? exception = null)
    {
        Console.WriteLine(message);
        if (exception != null)
        {
            Console.WriteLine(exception);
        }
    }

    public void ReportInfo(string message)
    {
        Console.WriteLine(message);
    }

    public bool GetDebugLogEnabled()
    {
        return false;
    }

    /// <summary>
    /// Returning false means a load exception is not continued past.
    /// </summary>
    public bool ContinueAfterLoadException()
    {
        return false;
    }

    public bool WarnAboutDevelopmentVersions(Metadata metadata)
    {
        return true;
    }

    public Result TryRestoreProjectFile(string? projectFilePath)
    {
        return Result.Failure(Localizations.NotI18n("Could not restore project file"));
    }

    /// <summary>
    /// Reports success without writing any backup.
    /// </summary>
    public bool TryBackupProjectFile(string? projectFilePath)
    {
        return true;
    }
}
