// Stand-in for Zenranix Studio Pro's modeler: the project checker (Zenranix.Modeler.Projects.Checks).
// It applies the rules of the stand-in to the model: CE0001 (two documents of one module share a name), CE0463 (a custom
// widget whose properties differ from its widget definition), CW0001 (a page or microflow no module role may open while
// security is on) and CD0001 (the app runs on Java 11).
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects.Security;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets;
using Zenranix.Modeler.WebUI.WidgetPackages;

namespace Zenranix.Modeler.Projects.Checks
{
    public interface IProjectChecker
    {
        ProblemList Check(IProject project, CancellationToken cancellationToken);
    }

    public class ProblemList
    {
        private readonly List<IProblemInfo> problems;

        public ProblemList(IEnumerable<IProblemInfo> problems)
        {
            this.problems = problems.ToList();
        }

        public IReadOnlyList<IProblemInfo> GetAllProblems() => problems;
    }

    [Service]
    public class ProjectChecker : IProjectChecker
    {
        private static readonly string[] DocumentsToOpen = { "Pages$Page", "Microflows$Microflow" };

        private readonly IWidgetPackageManager widgetPackageManager;

        public ProjectChecker(IWidgetPackageManager widgetPackageManager)
        {
            this.widgetPackageManager = widgetPackageManager;
        }

        public ProblemList Check(IProject project, CancellationToken cancellationToken)
        {
            var documents = project.GetModules().SelectMany(m => m.GetDocuments(true, false)).Select(d => new ModuleDocument(d.Unit)).ToList();
            return new ProblemList(DuplicateNames(documents)
                .Concat(OutOfDateWidgets(project, documents))
                .Concat(DocumentsNoRoleMayOpen(project, documents))
                .Concat(DeprecatedJavaVersion(project)));
        }

        private static IEnumerable<IProblemInfo> DuplicateNames(IEnumerable<ModuleDocument> documents) =>
            documents.Where(d => d.Name != null).GroupBy(d => (Module: d.Unit.GetModule().Name, d.Name))
                .Where(g => g.Count() > 1)
                .Select(g => new ProblemInfo(ProblemSeverity.Error, "CE0001",
                    $"The name '{g.Key.Name}' is used by {g.Count()} documents in module '{g.Key.Module}'.",
                    g.Select(d => new DocumentLocation(d)).ToArray()));

        private IEnumerable<IProblemInfo> OutOfDateWidgets(IProject project, IEnumerable<ModuleDocument> documents)
        {
            widgetPackageManager.RefreshPackages(project);
            return documents.SelectMany(d => d.Unit.GetAllStorageObjects<CustomWidget>())
                .Select(w => (Widget: w, Type: widgetPackageManager.FindWidgetType(w.Type.WidgetId)))
                .Where(w => w.Type != null && !w.Widget.IsWidgetUpToDate(w.Type))
                .Select(w => new ProblemInfo(ProblemSeverity.Error, "CE0463",
                    $"The definition of widget '{w.Type.WidgetId}' has changed: update the widget to match its definition in '{w.Type.Package.FileName}'.",
                    new DocumentLocation(w.Widget)));
        }

        private static IEnumerable<IProblemInfo> DocumentsNoRoleMayOpen(IProject project, IEnumerable<ModuleDocument> documents)
        {
            if (project.Security?.SecurityLevel is null or SecurityLevel.CheckNothing)
            {
                return Enumerable.Empty<IProblemInfo>();
            }
            return documents
                .Where(d => DocumentsToOpen.Contains(d.Unit.TypeName) && !(d.Unit.Get<List<string>>("AllowedModuleRoles")?.Any() ?? false))
                .Select(d => new ProblemInfo(ProblemSeverity.Warning, "CW0001",
                    $"No module role is allowed to open {d.Unit.TypeName.Split('$').Last().ToLowerInvariant()} '{d.Name}'.", new DocumentLocation(d)));
        }

        private static IEnumerable<IProblemInfo> DeprecatedJavaVersion(IProject project)
        {
            var runtimeSettings = project.Settings?.RuntimeSettings;
            if (runtimeSettings?.JavaVersion == JavaVersion.Java11)
            {
                yield return new ProblemInfo(ProblemSeverity.Deprecation, "CD0001",
                    "Java 11 is deprecated. Select Java 17 or Java 21 in the app's runtime settings.", new DocumentLocation(runtimeSettings));
            }
        }
    }
}
