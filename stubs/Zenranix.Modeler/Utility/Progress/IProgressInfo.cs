// Stand-in for Zenranix Studio Pro's modeler: the progress reporting of long operations (Zenranix.Modeler.Utility.Progress).
namespace Zenranix.Modeler.Utility.Progress
{
    public interface IProgressInfo
    {
        bool Cancelled { get; set; }

        void ReportMessage(string message);
    }

    public static class ProgressInfoExtensions
    {
        public static void RequestCancellation(this IProgressInfo progressInfo)
        {
            progressInfo.Cancelled = true;
        }
    }
}
