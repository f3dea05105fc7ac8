// Stand-in for Zenranix Studio Pro's modeler: package.xml, the manifest at the root of every package
// (Zenranix.Modeler.Packages). Apps and solutions: <package><modelerProject name version projectFile>;
// modules: <modelerModule name version projectFile>; each with <files><file path="..."/></files>.
using System.Xml.Linq;
using Zenranix.Modeler.Packages.Metadata;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.Packages.Metadata
{
    /// <summary>What a package must hold: an app (or solution) or a module.</summary>
    public enum PackageType
    {
        App,
        Mpk
    }
}

namespace Zenranix.Modeler.Packages
{
    public static class PackageXml
    {
        public const string FileName = "package.xml";
        public const string ProjectElement = "modelerProject";
        public const string ModuleElement = "modelerModule";
    }

    /// <summary>A package's manifest as read from its package.xml.</summary>
    public class ModelerPackage
    {
        public string Kind { get; private init; }
        public string Name { get; private init; }
        public string Version { get; private init; }
        public string ProjectFilePath { get; private init; }
        public IList<string> FilePaths { get; private init; }
        public bool IsModule => Kind == PackageXml.ModuleElement;
        public string ModuleName => IsModule ? Name : null;

        public static ModelerPackage Parse(Stream stream)
        {
            var element = XDocument.Load(stream).Root?.Elements()
                .FirstOrDefault(e => e.Name.LocalName is PackageXml.ProjectElement or PackageXml.ModuleElement)
                ?? throw new InvalidDataException("The package.xml names no project or module.");
            return new ModelerPackage
            {
                Kind = element.Name.LocalName,
                Name = (string)element.Attribute("name"),
                Version = (string)element.Attribute("version"),
                ProjectFilePath = (string)element.Attribute("projectFile"),
                FilePaths = element.Element("files")?.Elements("file").Select(f => (string)f.Attribute("path")).ToList() ?? new List<string>()
            };
        }

        public bool IsOfType(PackageType type) => IsModule == (type == PackageType.Mpk);
    }

    /// <summary>A package to write: what it is and the files it carries (path in the package, source path).</summary>
    public class PackageManifest
    {
        private PackageManifest(string kind, string name, string version)
        {
            Kind = kind;
            Name = name;
            Version = version;
        }

        public string Kind { get; }
        public string Name { get; }

        /// <summary>The module's version; for apps and solutions null (the packager writes the project's version).</summary>
        public string Version { get; }

        public List<(string PackagePath, string SourcePath)> Files { get; } = new List<(string, string)>();

        public static PackageManifest ForProject(string name) => new PackageManifest(PackageXml.ProjectElement, name, null);

        public static PackageManifest ForModule(string name, string version) => new PackageManifest(PackageXml.ModuleElement, name, version);

        /// <summary>Adds a file by its path relative to the packaged folder; it keeps that path in the package.</summary>
        public void AddFile(string path) => AddFile(path, path);

        public void AddFile(string packagePath, string sourcePath)
        {
            packagePath = PathUtil.ToUnixStyle(packagePath);
            if (Files.All(f => f.PackagePath != packagePath))
            {
                Files.Add((packagePath, sourcePath));
            }
        }

        public void AddFiles(IEnumerable<string> paths)
        {
            foreach (var path in paths)
            {
                AddFile(path);
            }
        }

        public XDocument ToXml(string version, string projectFile) =>
            new XDocument(new XElement("package",
                new XElement(Kind,
                    new XAttribute("name", Name),
                    new XAttribute("version", Version ?? version),
                    new XAttribute("projectFile", projectFile),
                    new XElement("files", Files.Select(f => new XElement("file", new XAttribute("path", f.PackagePath)))))));
    }
}
