namespace Zenranix.MelroDex.Check.BestPracticeBot
{
    /// <summary>
    /// Summary codes of a best-practice analysis, plus a reporter contract for the full result. The
    /// numbers are set explicitly, so reordering members keeps each code's value.
    /// </summary>
    public enum AnalysisResultCodes
    {
        NO_RECOMMENDATIONS = 0,
        ERROR_ANALYZING = 10,
        RECOMMENDATIONS_FOUND = 11
    }

    interface IAnalysisResultReporter
    {
        void Report(BestPracticeCheckResult result);
    }
}
