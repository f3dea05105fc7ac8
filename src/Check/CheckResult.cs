/*
 * Holds the unsuppressed problems from one check run and exposes them split by severity. These
 * lists feed CheckRunner's exit-code logic and the JSON output, which is shaped by the Newtonsoft
 * attributes. The best-practice fields are not derived from the problem list; CheckRunner sets
 * them after construction.
 */
using System.Collections.Generic;
using System.Linq;
using Zenranix.Common;
using Zenranix.MelroDex.Check.BestPracticeBot;
using Zenranix.Modeler.Common;
using Newtonsoft.Json;

namespace Zenranix.MelroDex.Check
{
    public class CheckResult
    {
        [JsonProperty("serialization_version")]
        public const int CURRENT_SERIALIZATION_VERSION = 1;

        /// <summary>
        /// Already filtered by severity and with suppressed entries removed. The list is sorted
        /// only for console display, so this copy stays in its original order.
        /// </summary>
        private readonly IReadOnlyList<IProblemInfo> unsuppressedProblems;

        public CheckResult(IReadOnlyList<IProblemInfo> unsuppressedProblems)
        {
            this.unsuppressedProblems = unsuppressedProblems;
        }

        /// <summary>
        /// Filters and projects again on every call. Each read of Errors, HasErrors or
        /// TotalProblems therefore builds a new list through CheckProblem.From.
        /// </summary>
        private IReadOnlyList<CheckProblem> ToCheckProblems(ProblemSeverity severity)
        {
            return unsuppressedProblems.Where(p => p.Severity == severity).Select(CheckProblem.From).ToList();
        }

        [JsonProperty("errors")]
        public IReadOnlyList<CheckProblem> Errors => ToCheckProblems(ProblemSeverity.Error);

        [JsonProperty("warnings")]
        public IReadOnlyList<CheckProblem> Warnings => ToCheckProblems(ProblemSeverity.Warning);

        [JsonProperty("deprecations")]
        public IReadOnlyList<CheckProblem> Deprecations => ToCheckProblems(ProblemSeverity.Deprecation);

        [JsonIgnore]
        public bool HasErrors => Errors.Any();

        [JsonIgnore]
        public bool HasWarnings => Warnings.Any();

        [JsonIgnore]
        public bool HasDeprecations => Deprecations.Any();

        /// <summary>
        /// Stays false unless CheckRunner sets it after a best-practice run. It is excluded from
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public bool HasBestPracticeRecommendations { get; set; }
        
        [JsonProperty("performance")]
        public BestPracticeCheckResult BestPracticeResult { get; set; }

        /// <summary>
        /// A null BestPracticeResult counts as zero. For example, 2 errors, 1 warning and no
        /// best-practice run give a total of 3.
        /// </summary>
        [JsonProperty("total-problems")]
        public int TotalProblems => Errors.Count + Warnings.Count + Deprecations.Count + (BestPracticeResult?.Recommendations.Count ?? 0);
    }
}
