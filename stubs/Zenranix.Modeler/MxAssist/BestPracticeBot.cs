// Stand-in for Zenranix Studio Pro's modeler: the Best Practice Recommender (Zenranix.Modeler.MxAssist.BestPracticeBot).
// It analyzes the app's own modules: MXP001 (Performance) for a calculated attribute, MXM001 (Maintainability) for a
// microflow whose name has no known prefix, auto-fixable by adding the prefix ACT_. Rules of project-settings.user.json's
// SuppressionRules that name a recommendation's code suppress it.
using Newtonsoft.Json.Linq;
using Zenranix.Common;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.DomainModels;
using Zenranix.Modeler.Microflows;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.ProjectUserSettings;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Suppressions;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.MxAssist.BestPracticeBot.Interfaces
{
    public enum BestPracticeCategory
    {
        Performance,
        Maintainability
    }

    public enum BestPracticeBotRunKind
    {
        All
    }

    public class BestPracticeBotProgressInfo : IProgressInfo
    {
        private readonly IProgressInfo progressInfo;

        public BestPracticeBotProgressInfo(IProgressInfo progressInfo)
        {
            this.progressInfo = progressInfo;
        }

        public bool Cancelled
        {
            get => progressInfo.Cancelled;
            set => progressInfo.Cancelled = value;
        }

        public void ReportMessage(string message) => progressInfo.ReportMessage(message);
    }

    public interface IBestPracticeBotModuleProvider
    {
        IEnumerable<IModule> GetModules(IProject project);
    }

    /// <summary>The modules the recommender analyzes: the app's own, not those from the Marketplace.</summary>
    [Service]
    public class BestPracticeBotModuleProvider : IBestPracticeBotModuleProvider
    {
        public IEnumerable<IModule> GetModules(IProject project) =>
            project.GetModules(ModuleTypeFilter.Regular, AppStoreModuleFilter.ExcludeMarketplaceModules);
    }

    public interface IBestPracticeSuppressionController
    {
        bool IsSuppressed(IProject project, BestPracticeBotRecommendation recommendation);
    }

    [Service]
    public class BestPracticeSuppressionController : IBestPracticeSuppressionController
    {
        private readonly IProjectUserSettingsManager settingsManager;

        public BestPracticeSuppressionController(IProjectUserSettingsManager settingsManager)
        {
            this.settingsManager = settingsManager;
        }

        public bool IsSuppressed(IProject project, BestPracticeBotRecommendation recommendation) =>
            settingsManager.GetPart<SuppressionRules>(project).Any(r => r.Suppresses(recommendation.Code, new[] { recommendation.CauseLocation }));
    }

    /// <summary>What one analysis looks at: the objects of the modules to analyze.</summary>
    public class BestPracticeBotContext
    {
        private BestPracticeBotContext(IProject project, IReadOnlyList<StorageObject> objects, IBestPracticeSuppressionController suppressionController)
        {
            Project = project;
            Objects = objects;
            SuppressionController = suppressionController;
        }

        public IProject Project { get; }
        public IReadOnlyList<StorageObject> Objects { get; }
        public IBestPracticeSuppressionController SuppressionController { get; }

        public static BestPracticeBotContext CreateAndCollectUsages(IProject project, BestPracticeBotProgressInfo progressInfo, BestPracticeBotRunKind runKind,
            IBestPracticeBotModuleProvider moduleProvider, IBestPracticeSuppressionController suppressionController)
        {
            var modules = moduleProvider.GetModules(project).ToList();
            var objects = modules.SelectMany(m => m.GetAllStorageObjects<StorageObject>()).ToList();
            progressInfo.ReportMessage($"Collected {objects.Count} objects in {modules.Count} modules.");
            return new BestPracticeBotContext(project, objects, suppressionController);
        }
    }

    public abstract class BestPracticeFixer
    {
        public abstract bool CanFix(BestPracticeBotRecommendation recommendation);
    }

    /// <summary>Can fix MXM001 (by putting ACT_ before the microflow's name; mx only reports that it can).</summary>
    public class MicroflowPrefixFixer : BestPracticeFixer
    {
        public override bool CanFix(BestPracticeBotRecommendation recommendation) =>
            recommendation.Code == "MXM001" && recommendation.CauseLocation.Object is ModuleDocument;
    }

    public class BestPracticeAnalyticsLocation
    {
        public BestPracticeAnalyticsLocation(DocumentLocation causeLocation)
        {
            CauseLocation = causeLocation;
        }

        public DocumentLocation CauseLocation { get; }
    }

    public class BestPracticeBotRecommendation
    {
        private readonly IReadOnlyList<BestPracticeFixer> fixers;

        public BestPracticeBotRecommendation(string code, BestPracticeCategory category, string shortDescription, DocumentLocation causeLocation, params BestPracticeFixer[] fixers)
        {
            Code = code;
            Category = category;
            ShortDescriptionForL1 = shortDescription;
            CauseLocation = causeLocation;
            this.fixers = fixers;
        }

        public string Code { get; }
        public BestPracticeCategory Category { get; }
        public string ShortDescriptionForL1 { get; }
        public DocumentLocation CauseLocation { get; }
        public BestPracticeAnalyticsLocation AnalyticsCauseLocation => new BestPracticeAnalyticsLocation(CauseLocation);

        public Option<BestPracticeFixer> GetFixerThatCanFix() => fixers.FirstOrDefault(f => f.CanFix(this)) is { } fixer ? fixer : Option.None;

        public bool HasFixerThatCanFix => GetFixerThatCanFix().HasValue;
    }

    public class BestPracticeBotResult
    {
        public BestPracticeBotResult(IReadOnlyList<BestPracticeBotRecommendation> recommendations)
        {
            Recommendations = recommendations;
        }

        public IReadOnlyList<BestPracticeBotRecommendation> Recommendations { get; }
    }

    public interface ICodeDescriptionsHolder
    {
        IReadOnlyDictionary<string, string> CodeDescriptions { get; }
    }

    [Service]
    public class CodeDescriptionsHolder : ICodeDescriptionsHolder
    {
        public IReadOnlyDictionary<string, string> CodeDescriptions { get; } = new Dictionary<string, string>
        {
            ["MXP001"] = "Avoid calculated attributes",
            ["MXM001"] = "Prefix microflow names by their use"
        };
    }

    public interface IBestPracticeBotController
    {
        BestPracticeBotResult PerformNewAnalysis(BestPracticeBotContext context);
    }

    [Service]
    public class BestPracticeBotController : IBestPracticeBotController
    {
        private static readonly string[] MicroflowPrefixes = { "ACT_", "SUB_", "DS_", "VAL_", "BCO_", "ACO_", "BDE_", "ADE_", "OCH_", "WS_", "IVK_" };

        public BestPracticeBotResult PerformNewAnalysis(BestPracticeBotContext context) =>
            new BestPracticeBotResult(CalculatedAttributes(context).Concat(UnprefixedMicroflows(context))
                .Where(r => !context.SuppressionController.IsSuppressed(context.Project, r))
                .ToList());

        private static IEnumerable<BestPracticeBotRecommendation> CalculatedAttributes(BestPracticeBotContext context) =>
            context.Objects.Where(o => o.Data["Value"] is JValue { Value: "Calculated" } && o.Unit is DomainModel)
                .Select(a => new BestPracticeBotRecommendation("MXP001", BestPracticeCategory.Performance,
                    $"Attribute '{a.Container.Get<string>("Name")}.{a.Get<string>("Name")}' is calculated each time its object is retrieved.", new DocumentLocation(a)));

        private static IEnumerable<BestPracticeBotRecommendation> UnprefixedMicroflows(BestPracticeBotContext context) =>
            context.Objects.OfType<StorageUnit>()
                .Where(u => u is Microflow && u.ContainmentName == "Documents")
                .Select(u => new ModuleDocument(u))
                .Where(m => !MicroflowPrefixes.Any(p => m.Name?.StartsWith(p) ?? false))
                .Select(m => new BestPracticeBotRecommendation("MXM001", BestPracticeCategory.Maintainability,
                    $"Microflow '{m.Name}' has no prefix that tells its use, such as ACT_ or SUB_.", new DocumentLocation(m), new MicroflowPrefixFixer()));
    }
}
