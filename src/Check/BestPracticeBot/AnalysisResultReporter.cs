/*
 * Prints a best-practice check result to the console. First comes one line per recommendation,
 * with its code, location and an auto-fix marker. Then comes a fixed-width table grouped by code,
 * showing the count, the description and the auto-fixable percentage, and finally a total line.
 * Report drives the flow, and the private helpers format locations, column widths and percentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Humanizer;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.MxAssist.BestPracticeBot.Interfaces;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Check.BestPracticeBot
{
    [Service]
    internal class AnalysisResultReporter: IAnalysisResultReporter
    {
        public void Report(BestPracticeCheckResult result)
        {
            var recommendations = result.Recommendations;

            Console.WriteLine($"Found {recommendations.Count()} recommendations to follow Best Practices.");

            // Each line reads "Best Practice <code> at <location> <marker>". When no fixer
            // applies, the marker is an empty string, which leaves a trailing space.
            foreach (var recommendationReport in recommendations.Select(p => $"Best Practice {p.Code} at {ReportLocation(p.Source.AnalyticsCauseLocation.CauseLocation)} {GetFixableText(p.Source)}"))
            {
                Console.WriteLine(recommendationReport);
            }

            Console.WriteLine("");
            ReportSummary(result.CodeToCodeDescriptionMap, recommendations);
        }

        private string ReportLocation(DocumentLocation location)
        {
            // Module documents print just the location. Any other object also gets its document
            // text and module text in brackets.
            if (location.Object is ModuleDocument)
            {
                return $"{location}";
            }
            return $"{location} [{location.GetDocumentText()}][{location.GetModuleText()}]";
        }

        private void ReportSummary(IReadOnlyDictionary<string, string> codeToCodeDescriptionMap,
            IEnumerable<BestPracticeCheckRecommendation> nonSuppressedRecommendations)
        {
            // Recommendations are grouped by code and sorted by code. CanAutofixCount counts the
            // members whose source has a fixer: for example, three recommendations with code A,
            // two of them fixable, give (A, 3, 2).
            var summaryPerCode = nonSuppressedRecommendations.GroupBy(p => p.Code)
                .Select(g => (Code: g.Key, Count: g.Count(), CanAutofixCount: g.Select(p => p.Source.GetFixerThatCanFix().HasValue ? 1 : 0).Sum()))
                .OrderBy(g => g.Code)
                .ToList();

            ReportSummaryLine("[Code]", "[Count]", "[Description]", "[% Auto Fixable]");
            int totalAutoFix = 0;
            foreach (var (code, count, autoFix) in summaryPerCode)
            {
                // The description is looked up with the indexer, so a code that is missing from
                // the map throws KeyNotFoundException.
                ReportSummaryLine(code, count.ToString(), codeToCodeDescriptionMap[code], GetPercentage(autoFix, count));
                totalAutoFix += autoFix;
            }

            // The sequence is enumerated again here, separately from the grouping above.
            int totalCount = nonSuppressedRecommendations.Count();

            Console.WriteLine("");
            Console.WriteLine($"Total {totalCount} recommendations, of which {GetPercentage(totalAutoFix, totalCount)} are auto-fixable");
        }

        private void ReportSummaryLine(string code, string count, string description, string autoFixable)
        {
            Console.WriteLine($"{FixWidth(code, 10)}  {FixWidth(count, 7)}  {FixWidth(description, 40)}  {FixWidth(autoFixable, 16)}");
        }

        /// <summary>
        /// Text shorter than the width is padded with spaces, and longer text is shortened to the
        /// width with Humanizer's Truncate, so the columns stay aligned.
        /// </summary>
        private string FixWidth(string text, int width)
        {
            if (text.Length > width)
            {
                return text.Truncate(width);
            }

            return text.PadRight(width, ' ');
        }

        private string GetPercentage(int autoFixableCount, int count)
        {
            // With no recommendations this returns "-" instead of dividing by zero, which with
            // doubles would yield NaN.
            if (count == 0)
            {
                return "-";
            }
            // Math.Round rounds halves to even: 2 of 3 gives 66.67, which prints "67%", and 1 of 8
            // gives 12.5, which prints "12%".
            var autoFixNumber = Math.Round(autoFixableCount * 100d / count);
            return $"{autoFixNumber}%";
        }

        private string GetFixableText(BestPracticeBotRecommendation recommendation)
        {
            var canBeAutoFixed = recommendation.GetFixerThatCanFix().HasValue;

            if (!canBeAutoFixed)
            {
                return "";
            }

            return "[can auto fix]";
        }
    }
}
