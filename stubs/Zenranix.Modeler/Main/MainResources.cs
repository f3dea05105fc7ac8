// Stand-in for Zenranix Studio Pro's modeler: its built-in resources (Zenranix.Modeler.Main). NewProject is the
// "Blank" app template, built in code: an app package whose MPR holds the project, its settings (language en_US,
// Java 21, not distributable), project security (Prototype) and one module MyFirstModule.
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Packages;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Versioning;

namespace Zenranix.Modeler.Main
{
    public static class MainResources
    {
        private const string TemplateName = "Blank";

        public static byte[] NewProject
        {
            get
            {
                var path = Path.Combine(Path.GetTempPath(), "mx-template-" + Path.GetRandomFileName() + ".mpk");
                try
                {
                    DIContainer.ServiceLocator.ObsoleteResolve<IPackager>().WritePackage(path, PackageManifest.ForProject(TemplateName), Path.GetTempPath(),
                        new Metadata { ProductVersion = ModelerVersion.Current.ToString(), FormatVersion = DatabaseFormat.V1 }, BlankUnits());
                    return File.ReadAllBytes(path);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        private static List<UnitRecord> BlankUnits()
        {
            var units = new List<UnitRecord>();
            UnitRecord Add(Guid containerId, string containment, JObject contents)
            {
                var unit = new UnitRecord { UnitID = Guid.Parse((string)contents["$ID"]), ContainerID = containerId, ContainmentName = containment, Contents = contents };
                units.Add(unit);
                return unit;
            }

            var project = Obj("Projects$Project");
            var projectId = Guid.Parse((string)project["$ID"]);
            Add(projectId, "", project);
            Add(projectId, "ProjectDocuments", Obj("Settings$ProjectSettings",
                ("Parts", new JArray(
                    Obj("Settings$LanguageSettings", ("DefaultLanguageCode", "en_US"), ("Languages", new JArray(Obj("Texts$Language", ("Code", "en_US"))))),
                    Obj("Settings$RuntimeSettings", ("JavaVersion", "Java21")),
                    Obj("Settings$DistributionSettings", ("IsDistributable", false), ("Version", "1.0.0"), ("BasedOnVersion", ""))))));
            Add(projectId, "ProjectDocuments", Obj("Security$ProjectSecurity", ("SecurityLevel", "Prototype"),
                ("UserRoles", new JArray(Obj("Security$UserRole", ("Name", "Administrator"), ("ModuleRoles", new JArray("MyFirstModule.User")))))));
            var moduleId = Add(projectId, "Modules", Obj("Projects$Module", ("Name", "MyFirstModule"), ("FromAppStore", false), ("IsThemeModule", false))).UnitID;
            Add(moduleId, "ModuleSettings", Obj("Projects$ModuleSettings", ("Version", "1.0.0"), ("ExportLevel", "Source"), ("JarDependencies", new JArray())));
            Add(moduleId, "DomainModel", Obj("DomainModels$DomainModel", ("Entities", new JArray())));
            Add(moduleId, "ModuleSecurity", Obj("Security$ModuleSecurity", ("ModuleRoles", new JArray(Obj("Security$ModuleRole", ("Name", "User"))))));
            return units;
        }

        private static JObject Obj(string type, params (string Name, JToken Value)[] properties)
        {
            var obj = new JObject { ["$ID"] = Guid.NewGuid().ToString(), ["$Type"] = type };
            foreach (var (name, value) in properties)
            {
                obj[name] = value;
            }
            return obj;
        }
    }
}
