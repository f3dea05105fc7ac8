using System.IO.Compression;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;
using Zenranix.Modeler.Storage;

namespace Zenranix.MelroDex.Tests;

public class WidgetsTests
{
    private static JObject Obj(string type, JObject props)
    {
        var obj = new JObject { ["$ID"] = Guid.NewGuid().ToString(), ["$Type"] = type };
        obj.Merge(props);
        return obj;
    }

    private static JArray List(string type, string name, params string[] values) =>
        new(values.Select(v => Obj(type, new JObject { [name] = v })));

    private static Guid Module(TestApp app, string name = "MyFirstModule") => TestApp.Id(app.Unit("Projects$Module", name));

    private static JObject Document(TestApp app, string type, string name, JObject props, string module = "MyFirstModule")
    {
        props["Name"] = name;
        return app.Add(type, Module(app, module), "Documents", props);
    }

    private static JObject Widget(string id, params string[] keys) => Obj("CustomWidgets$CustomWidget", new JObject
    {
        ["Name"] = "w1", ["WidgetId"] = id,
        ["Properties"] = new JArray(keys.Select(k => Obj("CustomWidgets$WidgetProperty", new JObject { ["Key"] = k, ["Value"] = "1" })))
    });

    private static void Package(TestApp app, string name, string[] keys, params string[] deps)
    {
        Directory.CreateDirectory(Path.Combine(app.Dir, "widgets"));
        using var zip = ZipFile.Open(Path.Combine(app.Dir, "widgets", name + ".mpk"), ZipArchiveMode.Create);
        void Write(string path, string text)
        {
            using var writer = new StreamWriter(zip.CreateEntry(path).Open());
            writer.Write(text);
        }
        Write("package.xml", $"<package><clientModule name=\"{name}\" version=\"1.0.0\"><widgetFiles><widgetFile path=\"{name}.xml\"/></widgetFiles></clientModule></package>");
        Write(name + ".xml", $"<widget id=\"com.example.{name}\"><properties>"
            + string.Concat(keys.Select(k => $"<property key=\"{k}\" type=\"integer\" defaultValue=\"7\"/>")) + "</properties><nativeDependencies>"
            + string.Concat(deps.Select(d => $"<nativeDependency name=\"{d.Split('@')[0]}\" version=\"{d.Split('@')[1]}\"/>")) + "</nativeDependencies></widget>");
    }

    [Fact]
    public void UpdateWidgetsBringsAnOutOfDateWidgetInLine()
    {
        using var app = TestApp.Create();
        Document(app, "Pages$Page", "Home", new JObject { ["AllowedModuleRoles"] = new JArray("MyFirstModule.User"), ["Widgets"] = new JArray(Widget("com.example.Slider", "min", "old")) });
        Package(app, "Slider", new[] { "min", "max" }, "react-native-slider@2.0.0");
        var dependencies = new JArray(Obj("JavaScriptActions$NativeDependency", new JObject { ["Name"] = "react-native-geo", ["Version"] = "1.0.0" }));
        Document(app, "JavaScriptActions$JavaScriptAction", "Locate", new JObject { ["NativeDependencies"] = dependencies });
        Assert.Contains("[CE0463]", app.Mx("check", "App.mpr").Out);
        var (stale, _, staleErr) = app.Mx("collect-native-deps", "App.mpr");
        Assert.Equal(3, stale);
        Assert.Contains("changed widget definition", staleErr);

        Assert.Equal(0, app.Mx("update-widgets", "App.mpr").ExitCode);

        var properties = app.Unit("Pages$Page", "Home")["Widgets"]![0]!["Properties"]!;
        Assert.Equal(new[] { "min:1", "max:7" }, properties.Select(p => $"{p["Key"]}:{p["Value"]}"));
        Assert.Equal(0, app.Mx("check", "App.mpr").ExitCode);
        var (exitCode, output, _) = app.Mx("collect-native-deps", "App.mpr");
        Assert.Equal(0, exitCode);
        Assert.Equal("{\"react-native-geo\":\"1.0.0\",\"react-native-slider\":\"2.0.0\"}", JObject.Parse(output).ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public void FileAndVersionChecksFail()
    {
        using var app = TestApp.Create();
        Assert.Equal(2, app.Mx("update-widgets", "Missing.mpr").ExitCode);
        MprFile.SetProductVersion(app.Mpr, "10.20.0.1");

        var (exitCode, _, error) = app.Mx("collect-native-deps", "App.mpr");

        Assert.Equal(4, exitCode);
        Assert.Contains("Project is in different Zenranix version - 10.20.0.1", error);
        Assert.Equal(0, app.Mx("update-widgets", "App.mpr", "-l").ExitCode);
    }

    [Fact]
    public void CollectNativeDepsReportsConflictingVersions()
    {
        using var app = TestApp.Create();
        Document(app, "Pages$Page", "Home", new JObject { ["Widgets"] = new JArray(Widget("com.example.Map", "zoom"), Widget("com.example.Camera")) });
        Package(app, "Map", new[] { "zoom" }, "react-native-svg@1.2.0");
        Package(app, "Camera", new string[0], "react-native-svg@1.3.0");

        var (exitCode, _, error) = app.Mx("collect-native-deps", "App.mpr");

        Assert.Equal(5, exitCode);
        Assert.Contains("Widget package 'Map.mpk' requires 'react-native-svg' version 1.2.0", error);
        Assert.Contains("Widget package 'Camera.mpk' requires 'react-native-svg' version 1.3.0", error);
    }

    [Fact]
    public void RenameDesignPropertiesRenamesOldNames()
    {
        using var app = TestApp.Create();
        var appearance = Obj("Forms$Appearance", new JObject { ["DesignProperties"] = List("Forms$DesignPropertyValue", "Key", "Spacing old", "Other") });
        Document(app, "Pages$Page", "Home", new JObject { ["Widgets"] = new JArray(Obj("Forms$DivContainer", new JObject { ["Name"] = "c1", ["Appearance"] = appearance })) });
        var web = Directory.CreateDirectory(Path.Combine(app.Dir, "themesource", "atlas_core", "web")).FullName;
        File.WriteAllText(Path.Combine(web, "design-properties.json"), "{\"DivContainer\": [{\"name\": \"Spacing\", \"oldNames\": [\"Spacing old\"]}]}");

        var (exitCode, output, _) = app.Mx("rename-design-properties", "App.mpr");

        Assert.Equal(0, exitCode);
        Assert.Contains("Renamed 1 Design Properties across 1 documents.", output);
        var keys = app.Unit("Pages$Page", "Home")["Widgets"]![0]!["Appearance"]!["DesignProperties"]!.Select(p => (string)p["Key"]);
        Assert.Equal(new[] { "Spacing", "Other" }, keys);
    }

    private static TestApp SecureApp(string level = "Production")
    {
        var app = TestApp.Create();
        var security = app.Unit("Security$ProjectSecurity");
        security["SecurityLevel"] = level;
        security["UserRoles"] = new JArray(Obj("Security$UserRole", new JObject { ["Name"] = "Clerk", ["ModuleRoles"] = new JArray("MyFirstModule.User") }));
        app.Save(security);
        var moduleSecurity = app.Unit("Security$ModuleSecurity");
        moduleSecurity["ModuleRoles"] = List("Security$ModuleRole", "Name", "User", "Admin");
        app.Save(moduleSecurity);
        var domainModel = app.Unit("DomainModels$DomainModel");
        var rule = Obj("DomainModels$AccessRule", new JObject { ["ModuleRoles"] = new JArray("MyFirstModule.User"), ["AllowCreate"] = true, ["AllowDelete"] = false, ["DefaultMemberAccessRights"] = "ReadWrite" });
        domainModel["Entities"] = new JArray(Obj("DomainModels$Entity", new JObject
        {
            ["Name"] = "Order", ["Attributes"] = List("DomainModels$Attribute", "Name", "Number"), ["AccessRules"] = new JArray(rule)
        }));
        app.Save(domainModel);
        Document(app, "Pages$Page", "Home", new JObject { ["AllowedModuleRoles"] = new JArray("MyFirstModule.User") });
        Document(app, "Microflows$Microflow", "ACT_Save", new JObject { ["AllowedModuleRoles"] = new JArray("MyFirstModule.User") });
        var store = app.Add("Projects$Module", TestApp.Id(app.Unit("Projects$Project")), "Modules", new JObject { ["Name"] = "Store", ["FromAppStore"] = true });
        app.Add("Security$ModuleSecurity", TestApp.Id(store), "ModuleSecurity", new JObject { ["ModuleRoles"] = List("Security$ModuleRole", "Name", "Viewer") });
        return app;
    }

    [Fact]
    public void SecurityOverviewAsJson()
    {
        using var app = SecureApp();

        var (exitCode, output, _) = app.Mx("export-security-overview", "-t", "json", "App.mpr");

        Assert.Equal(0, exitCode);
        var json = JObject.Parse(output[output.IndexOf('{')..]);
        Assert.Equal("[{\"Module\":\"MyFirstModule\",\"Entity\":\"Order\",\"ModuleRole\":\"MyFirstModule.User\",\"Create\":true,\"Delete\":false,\"Read\":[\"Number\"],\"Write\":[\"Number\"]},"
            + "{\"Module\":\"MyFirstModule\",\"Entity\":\"Order\",\"ModuleRole\":\"MyFirstModule.Admin\",\"Create\":false,\"Delete\":false,\"Read\":[],\"Write\":[]}]",
            json["EntityAccess"]!.ToString(Newtonsoft.Json.Formatting.None));
        Assert.Equal(new[] { "Home Page MyFirstModule.User", "ACT_Save Microflow MyFirstModule.User" },
            json["DocumentAccess"]!.Select(d => $"{d["Document"]} {d["Type"]} {string.Join(",", d["AllowedModuleRoles"]!)}"));
        Assert.Equal(new[] { "MyFirstModule.User:Clerk", "MyFirstModule.Admin:", "Store.Viewer:" },
            json["ModuleRoles"]!.Select(r => $"{r["ModuleRole"]}:{string.Join(",", r["UserRoles"]!)}"));
        Assert.Equal(0, app.Mx("export-security-overview", "-t", "json", "-e", "-o", "out.json", "App.mpr").ExitCode);
        Assert.DoesNotContain("Store", File.ReadAllText(Path.Combine(app.Dir, "out.json")));
    }

    [Fact]
    public void SecurityOverviewAsWorkbook()
    {
        using var app = SecureApp();
        Assert.Equal(200, app.Mx("export-security-overview", "-t", "xlsx", "App.mpr").ExitCode);

        Assert.Equal(0, app.Mx("export-security-overview", "-t", "xlsx", "-o", "out.xlsx", "App.mpr").ExitCode);

        using var workbook = new XSSFWorkbook(Path.Combine(app.Dir, "out.xlsx"));
        Assert.Equal(new[] { "EntityAccess", "DocumentAccess", "ModuleRoles" }, Enumerable.Range(0, workbook.NumberOfSheets).Select(workbook.GetSheetName));
        var row = workbook.GetSheet("EntityAccess").GetRow(1);
        Assert.Equal("Order MyFirstModule.User TRUE FALSE Number Number", string.Join(" ", Enumerable.Range(1, 6).Select(i => row.GetCell(i).ToString())));
        Assert.Equal("Clerk", workbook.GetSheet("ModuleRoles").GetRow(1).GetCell(2).StringCellValue);
    }

    [Fact]
    public void SecurityOverviewNeedsProduction()
    {
        using var app = SecureApp("Prototype");

        var (exitCode, _, error) = app.Mx("export-security-overview", "-t", "json", "App.mpr");

        Assert.Equal(200, exitCode);
        Assert.Contains("security level set to 'Production'", error);
    }
}
