/*
 * Contract for running best-practice checks on a project. The filter picks which categories are
 * checked, and the full result comes back through the out parameter beside the summary code.
 */
using Zenranix.Modeler.Core;
using Zenranix.Modeler.MxAssist.BestPracticeBot.Interfaces;
using System;

namespace Zenranix.MelroDex.Check.BestPracticeBot
{
    interface IBestPracticeBotRunner
    {
        AnalysisResultCodes Run(
            IProject project,
            Func<BestPracticeCategory, bool> categoryFilter,
            out BestPracticeCheckResult result);
    }
}
