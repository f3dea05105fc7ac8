/*
 * Tests update-widgets, collect-native-deps, rename-design-properties and export-security-overview
 * on apps built through TestApp. The widget tests add a page whose custom widget has stored
 * properties that differ from the definition in a package written by TestApp.WidgetPackage. They
 * then check what check and collect-native-deps report, and how update-widgets aligns the
 * properties. SecureApp builds a Production-level security model: one user role, two module roles,
 * an entity with one access rule, two restricted documents, and a module marked FromAppStore with
 * its own role. The security-overview tests read this model back as JSON or as a workbook.
 */
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;
using Zenranix.Modeler.Storage;

namespace Zenranix.MelroDex.Tests;

public class WidgetsTests
{
    /// <summary>
    /// Makes one object per value, each with a single property; for example "User" and "Admin" with
    /// "Name" give two roles.
    /// </summary>
    private static JArray List(string type, string name, params string[] values) =>
        new(values.Select(v => TestApp.Obj(type, new JObject { [name] = v })));

    [Fact]
    public void UpdateWidgetsBringsAnOutOfDateWidgetInLine()
    {
        using var app = TestApp.Create();
        // The widget stores the keys min and old, each with value 1.
        app.AddDocument("Pages$Page", "Home", new JObject { ["AllowedModuleRoles"] = new JArray("MyFirstModule.User"), ["Widgets"] = new JArray(TestApp.Widget("w1", "com.example.Slider", "min", "old")) });
        // The package defines min and max, with default 7, and needs react-native-slider 2.0.0, so
        // the stored widget is out of date.
        app.WidgetPackage("Slider", new[] { "min", "max" }, "react-native-slider@2.0.0");
        var dependencies = new JArray(TestApp.Obj("JavaScriptActions$NativeDependency", new JObject { ["Name"] = "react-native-geo", ["Version"] = "1.0.0" }));
        // A JavaScript action adds a second native dependency that comes from outside any widget.
        app.AddDocument("JavaScriptActions$JavaScriptAction", "Locate", new JObject { ["NativeDependencies"] = dependencies });
        Assert.Contains("[CE0463]", app.Mx("check", "App.mpr").Out);
        var (stale, _, staleErr) = app.Mx("collect-native-deps", "App.mpr");
        // While the widget is out of date, collect-native-deps refuses to run, with exit code 3.
        Assert.Equal(3, stale);
        Assert.Contains("changed widget definition", staleErr);

        Assert.Equal(0, app.Mx("update-widgets", "App.mpr").ExitCode);

        var properties = app.Unit("Pages$Page", "Home")["Widgets"]![0]!["Properties"]!;
        // old is dropped, min keeps its value 1, and max is added with the package default 7, in
        // the package's order.
        Assert.Equal(new[] { "min:1", "max:7" }, properties.Select(p => $"{p["Key"]}:{p["Value"]}"));
        Assert.Equal(0, app.Mx("check", "App.mpr").ExitCode);
        var (exitCode, output, _) = app.Mx("collect-native-deps", "App.mpr");
        Assert.Equal(0, exitCode);
        // Both dependencies must be collected: one from the widget package and one from the
        // JavaScript action.
        Assert.Equal("{\"react-native-geo\":\"1.0.0\",\"react-native-slider\":\"2.0.0\"}", JObject.Parse(output).ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public void FileAndVersionChecksFail()
    {
        using var app = TestApp.Create();
        // A missing .mpr fails with exit code 2 before any other check.
        Assert.Equal(2, app.Mx("update-widgets", "Missing.mpr").ExitCode);
        MprFile.SetProductVersion(app.Mpr, "10.20.0.1");

        var (exitCode, _, error) = app.Mx("collect-native-deps", "App.mpr");

        // The changed product version makes collect-native-deps fail with 4 and print the version.
        Assert.Equal(4, exitCode);
        Assert.Contains("Project is in different Zenranix version - 10.20.0.1", error);
        // On the same file, update-widgets with -l still succeeds.
        Assert.Equal(0, app.Mx("update-widgets", "App.mpr", "-l").ExitCode);
    }

    [Fact]
    public void CollectNativeDepsReportsConflictingVersions()
    {
        using var app = TestApp.Create();
        app.AddDocument("Pages$Page", "Home", new JObject { ["Widgets"] = new JArray(TestApp.Widget("w1", "com.example.Map", "zoom"), TestApp.Widget("w1", "com.example.Camera")) });
        app.WidgetPackage("Map", new[] { "zoom" }, "react-native-svg@1.2.0");
        // Camera has no properties but asks for a different version of the same dependency as Map.
        app.WidgetPackage("Camera", new string[0], "react-native-svg@1.3.0");

        var (exitCode, _, error) = app.Mx("collect-native-deps", "App.mpr");

        // Conflicting versions give exit code 5, and each package is named with the version it
        // requires.
        Assert.Equal(5, exitCode);
        Assert.Contains("Widget package 'Map.mpk' requires 'react-native-svg' version 1.2.0", error);
        Assert.Contains("Widget package 'Camera.mpk' requires 'react-native-svg' version 1.3.0", error);
    }

    [Fact]
    public void RenameDesignPropertiesRenamesOldNames()
    {
        using var app = TestApp.Create();
        var appearance = TestApp.Obj("Forms$Appearance", new JObject { ["DesignProperties"] = List("Forms$DesignPropertyValue", "Key", "Spacing old", "Other") });
        app.AddDocument("Pages$Page", "Home", new JObject { ["Widgets"] = new JArray(TestApp.Obj("Forms$DivContainer", new JObject { ["Name"] = "c1", ["Appearance"] = appearance })) });
        var web = Directory.CreateDirectory(Path.Combine(app.Dir, "themesource", "atlas_core", "web")).FullName;
        // The theme file lists DivContainer's Spacing with "Spacing old" as an old name.
        File.WriteAllText(Path.Combine(web, "design-properties.json"), "{\"DivContainer\": [{\"name\": \"Spacing\", \"oldNames\": [\"Spacing old\"]}]}");

        var (exitCode, output, _) = app.Mx("rename-design-properties", "App.mpr");

        Assert.Equal(0, exitCode);
        Assert.Contains("Renamed 1 Design Properties across 1 documents.", output);
        var keys = app.Unit("Pages$Page", "Home")["Widgets"]![0]!["Appearance"]!["DesignProperties"]!.Select(p => (string)p["Key"]);
        // The old key is renamed in place, and "Other", which matches no entry, keeps its key and
        // position.
        Assert.Equal(new[] { "Spacing", "Other" }, keys);
    }

    /// <summary>
    /// level defaults to Production; the test that passes Prototype expects the overview to be
    /// refused.
    /// </summary>
    private static TestApp SecureApp(string level = "Production")
    {
        var app = TestApp.Create();
        var security = app.Unit("Security$ProjectSecurity");
        security["SecurityLevel"] = level;
        // Clerk is linked to MyFirstModule.User only, so Admin has no user role.
        security["UserRoles"] = new JArray(TestApp.Obj("Security$UserRole", new JObject { ["Name"] = "Clerk", ["ModuleRoles"] = new JArray("MyFirstModule.User") }));
        app.Save(security);
        var moduleSecurity = app.Unit("Security$ModuleSecurity");
        moduleSecurity["ModuleRoles"] = List("Security$ModuleRole", "Name", "User", "Admin");
        app.Save(moduleSecurity);
        var domainModel = app.Unit("DomainModels$DomainModel");
        // The only access rule grants MyFirstModule.User create but not delete, with read-write
        // member access by default.
        var rule = TestApp.Obj("DomainModels$AccessRule", new JObject { ["ModuleRoles"] = new JArray("MyFirstModule.User"), ["AllowCreate"] = true, ["AllowDelete"] = false, ["DefaultMemberAccessRights"] = "ReadWrite" });
        domainModel["Entities"] = new JArray(TestApp.Obj("DomainModels$Entity", new JObject
        {
            ["Name"] = "Order", ["Attributes"] = List("DomainModels$Attribute", "Name", "Number"), ["AccessRules"] = new JArray(rule)
        }));
        app.Save(domainModel);
        app.AddDocument("Pages$Page", "Home", new JObject { ["AllowedModuleRoles"] = new JArray("MyFirstModule.User") });
        app.AddDocument("Microflows$Microflow", "ACT_Save", new JObject { ["AllowedModuleRoles"] = new JArray("MyFirstModule.User") });
        var store = app.AddModule("Store", new JObject { ["FromAppStore"] = true });
        // The Store module gets its own ModuleSecurity unit with a Viewer role.
        app.Add("Security$ModuleSecurity", TestApp.Id(store), "ModuleSecurity", new JObject { ["ModuleRoles"] = List("Security$ModuleRole", "Name", "Viewer") });
        return app;
    }

    [Fact]
    public void SecurityOverviewAsJson()
    {
        using var app = SecureApp();

        var (exitCode, output, _) = app.Mx("export-security-overview", "-t", "json", "App.mpr");

        Assert.Equal(0, exitCode);
        var json = JObject.Parse(output);
        // Admin has no access rule but still gets a row with false flags and empty lists, while
        // User's ReadWrite default puts Number in both Read and Write.
        Assert.Equal("[{\"Module\":\"MyFirstModule\",\"Entity\":\"Order\",\"ModuleRole\":\"MyFirstModule.User\",\"Create\":true,\"Delete\":false,\"Read\":[\"Number\"],\"Write\":[\"Number\"]},"
            + "{\"Module\":\"MyFirstModule\",\"Entity\":\"Order\",\"ModuleRole\":\"MyFirstModule.Admin\",\"Create\":false,\"Delete\":false,\"Read\":[],\"Write\":[]}]",
            json["EntityAccess"]!.ToString(Newtonsoft.Json.Formatting.None));
        Assert.Equal(new[] { "Home Page MyFirstModule.User", "ACT_Save Microflow MyFirstModule.User" },
            json["DocumentAccess"]!.Select(d => $"{d["Document"]} {d["Type"]} {string.Join(",", d["AllowedModuleRoles"]!)}"));
        // Each module role is listed with its user roles, including Store.Viewer, which has none.
        Assert.Equal(new[] { "MyFirstModule.User:Clerk", "MyFirstModule.Admin:", "Store.Viewer:" },
            json["ModuleRoles"]!.Select(r => $"{r["ModuleRole"]}:{string.Join(",", r["UserRoles"]!)}"));
        Assert.Equal(0, app.Mx("export-security-overview", "-t", "json", "-e", "-o", "out.json", "App.mpr").ExitCode);
        // With -e the written file leaves out the Store module.
        Assert.DoesNotContain("Store", File.ReadAllText(Path.Combine(app.Dir, "out.json")));
    }

    [Fact]
    public void SecurityOverviewAsWorkbook()
    {
        using var app = SecureApp();
        // An xlsx export without -o fails with 200.
        Assert.Equal(200, app.Mx("export-security-overview", "-t", "xlsx", "App.mpr").ExitCode);

        Assert.Equal(0, app.Mx("export-security-overview", "-t", "xlsx", "-o", "out.xlsx", "App.mpr").ExitCode);

        using var workbook = new XSSFWorkbook(Path.Combine(app.Dir, "out.xlsx"));
        Assert.Equal(new[] { "EntityAccess", "DocumentAccess", "ModuleRoles" }, Enumerable.Range(0, workbook.NumberOfSheets).Select(workbook.GetSheetName));
        var row = workbook.GetSheet("EntityAccess").GetRow(1);
        // Cells 1 to 6 of the first data row, with the booleans shown as TRUE and FALSE.
        Assert.Equal("Order MyFirstModule.User TRUE FALSE Number Number", string.Join(" ", Enumerable.Range(1, 6).Select(i => row.GetCell(i).ToString())));
        Assert.Equal("Clerk", workbook.GetSheet("ModuleRoles").GetRow(1).GetCell(2).StringCellValue);
    }

    [Fact]
    public void SecurityOverviewNeedsProduction()
    {
        using var app = SecureApp("Prototype");

        var (exitCode, _, error) = app.Mx("export-security-overview", "-t", "json", "App.mpr");

        // Below Production security level, the export is refused with 200.
        Assert.Equal(200, exitCode);
        Assert.Contains("security level set to 'Production'", error);
    }
}
