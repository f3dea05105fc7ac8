/*
 * Converts the best-practice bot's output into check types that can be serialized.
 * BestPracticeCheckResult keeps only the recommendations that pass a category filter and wraps
 * each one as a BestPracticeCheckRecommendation with a single cause location and an auto-fix flag.
 * The JSON attributes keep the original bot recommendation and the code-description map out of the
 * serialized output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenranix.Modeler.MxAssist.BestPracticeBot.Interfaces;
using Newtonsoft.Json;

namespace Zenranix.MelroDex.Check.BestPracticeBot
{

    public class BestPracticeCheckRecommendation : CheckProblem
    {
        /// <summary>
        /// The constructor is protected, so instances come from From, and the location list always
        /// holds exactly one entry.
        /// </summary>
        protected BestPracticeCheckRecommendation(string code, string message, CheckProblemLocation causeLocation) : base(code, message, new List<CheckProblemLocation>() { causeLocation})
        {
        }

        [JsonProperty("can-be-auto-fixed")]
        public bool CanBeAutoFixed { get; private set; }

        [JsonIgnore]
        public BestPracticeBotRecommendation Source { get; private set; }

        /// <summary>
        /// CanBeAutoFixed is captured once, from HasFixerThatCanFix, at conversion time. Source
        /// keeps the bot object so the console reporter can read its location and ask for a fixer
        /// again.
        /// </summary>
        public static BestPracticeCheckRecommendation From(BestPracticeBotRecommendation recommendation)
        {
            return new BestPracticeCheckRecommendation(recommendation.Code, recommendation.ShortDescriptionForL1,
                    CheckProblemLocation.From(recommendation.CauseLocation))
                { CanBeAutoFixed = recommendation.HasFixerThatCanFix, Source = recommendation};
        }
    }

    public class BestPracticeCheckResult
    {
        [JsonProperty("recommendations")]
        public List<BestPracticeCheckRecommendation> Recommendations { get; private set; }

        [JsonIgnore]
        public IReadOnlyDictionary<string, string> CodeToCodeDescriptionMap { get; private set; }

        /// <summary>
        /// The filter runs before conversion and keeps the source order. A filter that rejects
        /// every category yields an empty list, and the report then shows zero recommendations.
        /// </summary>
        public static BestPracticeCheckResult From(BestPracticeBotResult result,
            IReadOnlyDictionary<string, string> codeToCodeDescriptionMap, Func<BestPracticeCategory, bool> categoryFilter)
        {
            return new BestPracticeCheckResult()
            {
                CodeToCodeDescriptionMap = codeToCodeDescriptionMap,
                Recommendations = result.Recommendations
                    .Where(r => categoryFilter(r.Category))
                    .Select(BestPracticeCheckRecommendation.From).ToList()
            };
        }
    }
}
