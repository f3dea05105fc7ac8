// Stand-in for Zenranix Studio Pro's modeler: custom (pluggable) widgets and their definitions
// (Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets). A CustomWidgets$CustomWidget in a page stores its
// WidgetId and Properties [{Key, Value}]; its definition comes from a widget package (widgets/*.mpk).
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.WebUI.WidgetPackages;

namespace Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets
{
    /// <summary>A widget definition from a widget package: its id and the properties it declares.</summary>
    public class CustomWidgetType
    {
        public CustomWidgetType(string widgetId, WidgetPackage package, List<CustomWidgetPropertyType> properties)
        {
            WidgetId = widgetId;
            Package = package;
            Properties = properties;
        }

        public string WidgetId { get; }
        public WidgetPackage Package { get; }
        public List<CustomWidgetPropertyType> Properties { get; }
    }

    public record CustomWidgetPropertyType(string Key, string DefaultValue);

    /// <summary>The type a custom widget refers to.</summary>
    public record CustomWidgetTypeReference(string WidgetId);

    [StorageType("CustomWidgets$CustomWidget")]
    public class CustomWidget : StorageObject
    {
        public CustomWidgetTypeReference Type => new CustomWidgetTypeReference(Get<string>("WidgetId"));

        public IEnumerable<StorageObject> Properties => GetList<StorageObject>("Properties");

        /// <summary>True when the widget has exactly the properties its definition declares (or there is no definition to compare with).</summary>
        public bool IsWidgetUpToDate(CustomWidgetType widgetType) =>
            widgetType == null || Properties.Select(p => p.Get<string>("Key")).ToHashSet().SetEquals(widgetType.Properties.Select(p => p.Key));
    }

    public interface IWidgetUpdater
    {
        /// <summary>Brings the widget in line with its definition: adds missing properties with their default value, drops the ones it no longer has.</summary>
        void UpdateWidget(CustomWidget widget, CustomWidgetType widgetType);
    }

    [Service]
    public class WidgetUpdater : IWidgetUpdater
    {
        public void UpdateWidget(CustomWidget widget, CustomWidgetType widgetType)
        {
            var keys = widgetType.Properties.Select(p => p.Key).ToHashSet();
            foreach (var property in widget.Properties.Where(p => !keys.Contains(p.Get<string>("Key"))).ToList())
            {
                widget.RemoveFromList("Properties", property);
            }
            var present = widget.Properties.Select(p => p.Get<string>("Key")).ToHashSet();
            foreach (var propertyType in widgetType.Properties.Where(p => !present.Contains(p.Key)))
            {
                var property = StorageObject.Create<StorageObject>("CustomWidgets$WidgetProperty");
                property.Set("Key", propertyType.Key);
                property.Set("Value", propertyType.DefaultValue);
                widget.AddToList("Properties", property);
            }
        }
    }
}

namespace Zenranix.Modeler.WebUI.DependencyManagement
{
    /// <summary>A native (mobile) dependency: an npm package name and version.</summary>
    public record NativeDependency(string Name, string Version);
}
