// Stand-in for Zenranix Studio Pro's modeler: widgets' design properties and the theme's settings for them
// (Zenranix.Modeler.WebUI.Forms.Widgets, Zenranix.Modeler.WebUI.Atlas.DesignProperties). A widget's Appearance
// (Forms$Appearance) holds DesignProperties [{Key, Value}]; themesource/<module>/web/design-properties.json declares,
// per widget type, the design properties with their current "name" and former "oldNames".
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.WebUI.Atlas.DesignProperties;
using Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets;

namespace Zenranix.Modeler.WebUI.Forms.Widgets
{
    [StorageType("Forms$Appearance")]
    public class Appearance : StorageObject
    {
        public IEnumerable<DesignPropertyValue> DesignProperties => GetList<DesignPropertyValue>("DesignProperties");

        /// <summary>The widget whose appearance this is.</summary>
        public StorageObject Widget => Container;
    }

    [StorageType("Forms$DesignPropertyValue")]
    public class DesignPropertyValue : StorageObject
    {
        public string Key
        {
            get => Get<string>("Key");
            set => Set("Key", value);
        }
    }

    /// <summary>A stored design property whose key is an old name of the theme's design property <c>NewName</c>.</summary>
    public record DesignPropertyRenamer(DesignPropertyValue Value, string NewName);

    public interface IDesignPropertiesRenamer
    {
        IEnumerable<DesignPropertyRenamer> GetStoredDesignPropertyRenamers(Appearance appearance);
        void UpdateAllRenamedDesignProperties(IEnumerable<DesignPropertyRenamer> renamers);
    }

    [Service]
    public class DesignPropertiesRenamer : IDesignPropertiesRenamer
    {
        private readonly IThemeSettingsManagerInternal themeSettingsManager;

        public DesignPropertiesRenamer(IThemeSettingsManagerInternal themeSettingsManager)
        {
            this.themeSettingsManager = themeSettingsManager;
        }

        public IEnumerable<DesignPropertyRenamer> GetStoredDesignPropertyRenamers(Appearance appearance)
        {
            var definitions = themeSettingsManager.GetDesignProperties(appearance.Widget).ToList();
            var keys = appearance.DesignProperties.Select(p => p.Key).ToHashSet();
            foreach (var value in appearance.DesignProperties)
            {
                var definition = definitions.FirstOrDefault(d => d.OldNames.Contains(value.Key) && d.Name != value.Key);
                if (definition != null && !keys.Contains(definition.Name))
                    yield return new DesignPropertyRenamer(value, definition.Name);
            }
        }

        public void UpdateAllRenamedDesignProperties(IEnumerable<DesignPropertyRenamer> renamers)
        {
            foreach (var renamer in renamers)
            {
                renamer.Value.Key = renamer.NewName;
            }
        }
    }
}

namespace Zenranix.Modeler.WebUI.Atlas.DesignProperties
{
    public record DesignPropertyDefinition(string Name, IReadOnlyList<string> OldNames);

    public interface IThemeSettingsManagerInternal
    {
        /// <summary>Reads the design properties of every themesource/*/web/design-properties.json of the project.</summary>
        void Reload(IProject project);

        /// <summary>The design properties the theme declares for the widget's type (its $Type without prefix, or a custom widget's id) and for all widgets ("Widget").</summary>
        IEnumerable<DesignPropertyDefinition> GetDesignProperties(StorageObject widget);
    }

    [Service]
    public class ThemeSettingsManager : IThemeSettingsManagerInternal
    {
        private readonly Dictionary<string, List<DesignPropertyDefinition>> byWidgetType = new Dictionary<string, List<DesignPropertyDefinition>>();

        public void Reload(IProject project)
        {
            byWidgetType.Clear();
            var themesource = Path.Combine(project.ProjectDir, "themesource");
            var files = Directory.Exists(themesource)
                ? Directory.GetDirectories(themesource).Order().Select(d => Path.Combine(d, "web", "design-properties.json")).Where(File.Exists)
                : Enumerable.Empty<string>();
            foreach (var file in files)
            {
                foreach (var widgetType in JObject.Parse(File.ReadAllText(file)).Properties())
                {
                    if (!byWidgetType.TryGetValue(widgetType.Name, out var list))
                        byWidgetType[widgetType.Name] = list = new List<DesignPropertyDefinition>();
                    list.AddRange(widgetType.Value.OfType<JObject>().Select(p => new DesignPropertyDefinition(
                        (string)p["name"], (p["oldNames"] as JArray)?.Select(n => (string)n).ToList() ?? new List<string>())));
                }
            }
        }

        public IEnumerable<DesignPropertyDefinition> GetDesignProperties(StorageObject widget)
        {
            var typeNames = new[] { "Widget", widget?.TypeName?.Split('$').Last(), (widget as CustomWidget)?.Type.WidgetId };
            return typeNames.Where(n => n != null && byWidgetType.ContainsKey(n)).SelectMany(n => byWidgetType[n]);
        }
    }
}
