/*
 * Handles project open errors for the console by declining them: both methods return false and set
 * tryAgain to false, so no error is processed and no retry is requested.
 */
using System;
using Zenranix.Modeler.ProjectHandling.ErrorHandlers;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.ErrorHandlers
{
    [Service]
    public class ConsoleOpenProjectErrorHandler : IOpenProjectErrorHandler
    {
        public bool TryProcessLoadProjectErrors(Exception exception, string projectFilePath, out bool tryAgain)
        {
            tryAgain = false;
            return false;
        }

        public bool TryProcessCheckProjectVersionErrors(Exception exception, string projectFilePath, out bool tryAgain)
        {
            tryAgain = false;
            return false;
        }
    }
}
