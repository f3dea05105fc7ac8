// Stand-in for Zenranix Studio Pro's modeler: suppressed warnings (Zenranix.Modeler.Suppressions). A rule
// { "ErrorCode": "CW0001", "DocumentId": "<guid>" } suppresses the warnings of that code (in that document, when given).
using Newtonsoft.Json;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.Suppressions
{
    public class SuppressionRule
    {
        public string ErrorCode { get; set; }
        public Guid? DocumentId { get; set; }

        /// <summary>Whether the rule suppresses a problem of the code at the locations: it names no document, or one of theirs.</summary>
        public bool Suppresses(string errorCode, IEnumerable<DocumentLocation> locations) =>
            ErrorCode == errorCode && (DocumentId == null || locations.Any(l => l.DocumentId == DocumentId));
    }

    /// <summary>The rules, as project-settings.user.json keeps them under "SuppressionRules" and as they are exported.</summary>
    public class SuppressionRules : List<SuppressionRule>
    {
    }

    public interface ISuppressionChecker
    {
        bool IsSuppressed(IProblemInfo problem);
    }

    public interface ISuppressionCheckerFactory
    {
        ISuppressionChecker Create(SuppressionRules rules);
    }

    public interface ISuppressionRulesExporter
    {
        Result<SuppressionRules> Import(string filePath);
    }

    public class SuppressionChecker : ISuppressionChecker
    {
        private readonly SuppressionRules rules;

        public SuppressionChecker(SuppressionRules rules)
        {
            this.rules = rules;
        }

        public bool IsSuppressed(IProblemInfo problem) =>
            problem.Severity == ProblemSeverity.Warning && rules.Any(r => r.Suppresses(problem.ErrorCode, problem.Locations.OfType<DocumentLocation>()));
    }

    [Service]
    public class SuppressionCheckerFactory : ISuppressionCheckerFactory
    {
        public ISuppressionChecker Create(SuppressionRules rules) => new SuppressionChecker(rules);
    }

    [Service]
    public class SuppressionRulesExporter : ISuppressionRulesExporter
    {
        private readonly IFileSystem fileSystem;

        public SuppressionRulesExporter(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public Result<SuppressionRules> Import(string filePath)
        {
            if (!fileSystem.FileExists(filePath))
            {
                return Result.Failure<SuppressionRules>($"The suppression rules file '{filePath}' does not exist.");
            }
            try
            {
                using var reader = new StreamReader(fileSystem.OpenFileForReading(filePath));
                return JsonConvert.DeserializeObject<SuppressionRules>(reader.ReadToEnd()) ?? new SuppressionRules();
            }
            catch (JsonException e)
            {
                return Result.Failure<SuppressionRules>($"The suppression rules file '{filePath}' could not be read: {e.Message}");
            }
        }
    }
}
