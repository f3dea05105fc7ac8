// Stand-in for Zenranix Studio Pro's modeler: the app's widget packages (Zenranix.Modeler.WebUI.WidgetPackages).
// A widget package is widgets/*.mpk beside the .mpr: a zip with package.xml
// (<clientModule name version><widgetFiles><widgetFile path/></widgetFiles></clientModule>) and the widget XML files it lists.
using System.IO.Compression;
using System.Xml.Linq;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.WebUI.DependencyManagement;
using Zenranix.Modeler.WebUI.Forms.Widgets.CustomWidgets;

namespace Zenranix.Modeler.WebUI.WidgetPackages
{
    public class WidgetPackage
    {
        public string FileName { get; private set; }
        public List<CustomWidgetType> Widgets { get; } = new List<CustomWidgetType>();
        public List<NativeDependency> NativeDependencies { get; } = new List<NativeDependency>();

        /// <summary>Why the package's native dependency list cannot be read; null when it can.</summary>
        public string DependencyError { get; private set; }

        /// <summary>Reads a package; throws InvalidDataException when it is no readable widget package.</summary>
        public static WidgetPackage Read(string filePath)
        {
            try
            {
                using var zip = ZipFile.OpenRead(filePath);
                XDocument ReadXml(string path) =>
                    XDocument.Load((zip.GetEntry(path.Replace('\\', '/')) ?? throw new InvalidDataException($"it lacks '{path}'")).Open());
                var clientModule = Named(ReadXml("package.xml").Root, "clientModule").FirstOrDefault()
                                   ?? throw new InvalidDataException("package.xml has no clientModule");
                var package = new WidgetPackage { FileName = Path.GetFileName(filePath) };
                foreach (var widgetFile in Named(clientModule, "widgetFile"))
                {
                    var widget = ReadXml((string)widgetFile.Attribute("path")).Root;
                    package.Widgets.Add(new CustomWidgetType(
                        (string)widget.Attribute("id") ?? throw new InvalidDataException($"a widget in '{widgetFile.Attribute("path")}' has no id"),
                        package,
                        Named(widget, "property").Select(p => new CustomWidgetPropertyType((string)p.Attribute("key"), (string)p.Attribute("defaultValue"))).ToList()));
                    foreach (var dependency in Named(widget, "nativeDependency"))
                    {
                        var name = (string)dependency.Attribute("name");
                        var version = (string)dependency.Attribute("version");
                        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(version))
                            package.DependencyError ??= $"Widget package '{package.FileName}': a native dependency of widget '{(string)widget.Attribute("id")}' lacks a name or version.";
                        else
                            package.NativeDependencies.Add(new NativeDependency(name, version));
                    }
                }
                return package;
            }
            catch (Exception e) when (e is IOException or System.Xml.XmlException or InvalidDataException or FormatException)
            {
                throw new InvalidDataException($"'{filePath}' is not a readable widget package: {e.Message}", e);
            }
        }

        private static IEnumerable<XElement> Named(XElement element, string localName) =>
            element.Descendants().Where(e => e.Name.LocalName == localName);
    }

    public interface IWidgetPackageManager
    {
        /// <summary>Reads the project's widgets/*.mpk.</summary>
        void RefreshPackages(IProject project);

        /// <summary>The widget definition with this id in the packages of the last refresh; null when none has it.</summary>
        CustomWidgetType FindWidgetType(string widgetId);
    }

    [Service]
    public class WidgetPackageManager : IWidgetPackageManager
    {
        /// <summary>The packages read by the last refresh (unreadable ones are left out).</summary>
        private List<WidgetPackage> packages = new List<WidgetPackage>();

        public void RefreshPackages(IProject project)
        {
            var folder = Path.Combine(project.ProjectDir, "widgets");
            var read = new List<WidgetPackage>();
            foreach (var file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.mpk").Order() : Enumerable.Empty<string>())
            {
                try
                {
                    read.Add(WidgetPackage.Read(file));
                }
                catch (InvalidDataException)
                {
                    // An unreadable package provides no widgets: the widgets that use it count as missing.
                }
            }
            packages = read;
        }

        public CustomWidgetType FindWidgetType(string widgetId) =>
            packages.SelectMany(p => p.Widgets).FirstOrDefault(w => w.WidgetId == widgetId);
    }
}
