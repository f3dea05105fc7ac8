// Stand-in for Zenranix Studio Pro's modeler: the native (mobile) dependencies of an app
// (Zenranix.Modeler.WebUI.Export.Native, Zenranix.Modeler.WebUI.DependencyManagement): those of the widget packages its
// custom widgets use (<nativeDependency name version/> in the widget XML) and of its JavaScript actions
// (JavaScriptActions$JavaScriptAction NativeDependencies [{Name, Version}]), with what keeps them from being collected.
using Zenranix.Modeler.Core;
using Zenranix.Modeler.JavaScriptActions;
using Zenranix.Modeler.JavaScriptActions.CallActions;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.WebUI.DependencyManagement;
using Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets;
using Zenranix.Modeler.WebUI.WidgetPackages;

namespace Zenranix.Modeler.JavaScriptActions.CallActions
{
    [StorageType("Microflows$JavaScriptActionCallAction")]
    public class JavaScriptActionCallAction : StorageObject
    {
        /// <summary>The called action, "Module.Action".</summary>
        public string ActionId => Get<string>("ActionId");
    }
}

namespace Zenranix.Modeler.WebUI.DependencyManagement
{
    /// <summary>Something that asks for native dependencies: a widget package or a JavaScript action.</summary>
    public class DependencySource
    {
        public DependencySource(string name, IReadOnlyList<NativeDependency> dependencies, string errorDescription)
        {
            Name = name;
            Dependencies = dependencies;
            ErrorDescription = errorDescription;
        }

        public string Name { get; }
        public IReadOnlyList<NativeDependency> Dependencies { get; }

        /// <summary>Why its dependency list cannot be read; null when it can.</summary>
        public string ErrorDescription { get; }

        public string Description => $"{Name} requires {string.Join(", ", Dependencies.Select(d => $"'{d.Name}' version {d.Version}"))}";
    }
}

namespace Zenranix.Modeler.WebUI.Export.Native
{
    public class NativeDependenciesResult
    {
        public CustomWidget[] MissingWidgets { get; init; }
        public JavaScriptActionCallAction[] MissingActions { get; init; }
        public CustomWidget[] OutOfDateWidgets { get; init; }
        public DependencySource[] BrokenDependencySources { get; init; }

        /// <summary>Each source of a dependency that two sources ask for at different versions.</summary>
        public (NativeDependency, DependencySource)[] Conflicting { get; init; }

        /// <summary>The merged dependencies: name → version.</summary>
        public SortedDictionary<string, string> Dependencies { get; init; }
    }

    public static class NativeDependenciesCollector
    {
        /// <summary>Collects with the widget packages of the last IWidgetPackageManager.RefreshPackages (the caller refreshes them).</summary>
        public static NativeDependenciesResult Collect(IProject project)
        {
            var packageManager = DIContainer.ServiceLocator.ObsoleteResolve<IWidgetPackageManager>();
            var units = ((StorageUnit)project).GetAllStorageObjects<StorageUnit>()
                .Concat(project.GetProtectedModules(false).SelectMany(m => m.ApiModule.GetAllStorageObjects<StorageUnit>()))
                .Distinct()
                .ToList();

            var widgets = units.SelectMany(u => u.GetChildObjects().SelectMany(c => c.GetAllStorageObjects<CustomWidget>()))
                .Select(w => (Widget: w, Type: packageManager.FindWidgetType(w.Type.WidgetId)))
                .ToList();
            var actions = units.OfType<JavaScriptAction>().ToList();
            var actionIds = actions.Select(a => $"{a.GetModule()?.Name}.{a.Get<string>("Name")}").ToHashSet();
            var calls = units.SelectMany(u => u.GetChildObjects().SelectMany(c => c.GetAllStorageObjects<JavaScriptActionCallAction>()));

            var sources = widgets.Where(w => w.Type != null).Select(w => w.Type.Package).Distinct()
                .Select(p => new DependencySource($"Widget package '{p.FileName}'", p.NativeDependencies, p.DependencyError))
                .Concat(actions.Select(ActionSource).Where(s => s.Dependencies.Any() || s.ErrorDescription != null))
                .ToList();
            var readable = sources.Where(s => s.ErrorDescription == null).ToList();
            var versions = readable.SelectMany(s => s.Dependencies).GroupBy(d => d.Name).ToDictionary(g => g.Key, g => g.Select(d => d.Version).Distinct().ToList());

            return new NativeDependenciesResult
            {
                MissingWidgets = widgets.Where(w => w.Type == null).Select(w => w.Widget).ToArray(),
                MissingActions = calls.Where(c => !actionIds.Contains(c.ActionId)).ToArray(),
                OutOfDateWidgets = widgets.Where(w => !w.Widget.IsWidgetUpToDate(w.Type)).Select(w => w.Widget).ToArray(),
                BrokenDependencySources = sources.Where(s => s.ErrorDescription != null).ToArray(),
                Conflicting = readable.SelectMany(s => s.Dependencies.Where(d => versions[d.Name].Count > 1).Select(d => (d, s))).ToArray(),
                Dependencies = new SortedDictionary<string, string>(versions.Where(v => v.Value.Count == 1).ToDictionary(v => v.Key, v => v.Value[0]))
            };
        }

        private static DependencySource ActionSource(StorageUnit action)
        {
            var name = $"JavaScript action '{action.GetModule()?.Name}.{action.Get<string>("Name")}'";
            var entries = action.GetList<StorageObject>("NativeDependencies").Select(d => new NativeDependency(d.Get<string>("Name"), d.Get<string>("Version"))).ToList();
            var error = entries.Any(d => string.IsNullOrEmpty(d.Name) || string.IsNullOrEmpty(d.Version))
                ? $"{name}: a native dependency lacks a name or version."
                : null;
            return new DependencySource(name, entries, error);
        }
    }
}
