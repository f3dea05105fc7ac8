// Stand-in for Zenranix Studio Pro's modeler: the handler asked when opening a project fails
// (Zenranix.Modeler.ProjectHandling.ErrorHandlers).
namespace Zenranix.Modeler.ProjectHandling.ErrorHandlers
{
    public interface IOpenProjectErrorHandler
    {
        /// <summary>Handles an error while loading; true when handled (then tryAgain says whether to load again).</summary>
        bool TryProcessLoadProjectErrors(Exception exception, string projectFilePath, out bool tryAgain);

        /// <summary>Handles an unsupported or unreadable project version; true when handled.</summary>
        bool TryProcessCheckProjectVersionErrors(Exception exception, string projectFilePath, out bool tryAgain);
    }
}
