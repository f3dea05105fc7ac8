using System.IO.Compression;
using Xunit;
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Storage;

namespace Zenranix.MelroDex.Tests;

/// <summary>A new app made with `mx create-project` in a temporary folder, edited through its MPR's units.</summary>
public sealed class TestApp : IDisposable
{
    private TestApp(string dir, string mpr)
    {
        Dir = dir;
        Mpr = mpr;
    }

    public string Dir { get; }
    public string Mpr { get; }

    public static TestApp Create(string name = "App", params string[] createArgs)
    {
        var dir = Directory.CreateTempSubdirectory("mx-test-").FullName;
        var result = Tests.Mx.Run(dir, new[] { "create-project", "--app-name", name, "--output-dir", dir }.Concat(createArgs).ToArray());
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        return new TestApp(dir, Path.Combine(dir, name + ".mpr"));
    }

    /// <summary>A copy of the app's folder in a new temporary folder.</summary>
    public TestApp Copy()
    {
        var dir = Directory.CreateTempSubdirectory("mx-test-").FullName;
        foreach (var file in Directory.GetFiles(Dir, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(dir, Path.GetRelativePath(Dir, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        return new TestApp(dir, Path.Combine(dir, Path.GetFileName(Mpr)));
    }

    public (int ExitCode, string Out, string Err) Mx(params string[] args) => Tests.Mx.Run(Dir, args);

    public List<UnitRecord> Units() => MprFile.ReadUnits(Mpr);

    /// <summary>The unit of the type (and name, when given).</summary>
    public UnitRecord Record(string type, string name = null) =>
        Units().Single(u => (string)u.Contents["$Type"] == type && (name == null || (string)u.Contents["Name"] == name));

    /// <summary>The contents of the unit of the type (and name, when given).</summary>
    public JObject Unit(string type, string name = null) => Record(type, name).Contents;

    /// <summary>Writes changed contents back into their unit.</summary>
    public void Save(JObject contents)
    {
        var unit = Units().Single(u => u.UnitID == Id(contents));
        unit.Contents = contents;
        MprFile.SaveUnits(Mpr, new[] { unit });
    }

    /// <summary>Adds a unit of the type with the properties; returns its contents.</summary>
    public JObject Add(string type, Guid containerId, string containmentName, JObject properties)
    {
        var contents = Obj(type, properties);
        MprFile.SaveUnits(Mpr, new[] { new UnitRecord { UnitID = Id(contents), ContainerID = containerId, ContainmentName = containmentName, Contents = contents } });
        return contents;
    }

    /// <summary>Adds a module of the name (with the other properties) to the project; returns its contents.</summary>
    public JObject AddModule(string name, JObject properties = null) =>
        Add("Projects$Module", Id(Unit("Projects$Project")), "Modules", Named(name, properties));

    /// <summary>Adds a document of the type and name (with the other properties) to the module; returns its contents.</summary>
    public JObject AddDocument(string type, string name, JObject properties = null, string module = "MyFirstModule") =>
        Add(type, Id(Unit("Projects$Module", module)), "Documents", Named(name, properties));

    private static JObject Named(string name, JObject properties)
    {
        var named = new JObject { ["Name"] = name };
        named.Merge(properties);
        return named;
    }

    /// <summary>Edits the part of the type of the project settings and saves them.</summary>
    public void EditSettings(string part, Action<JObject> edit)
    {
        var settings = Unit("Settings$ProjectSettings");
        edit((JObject)settings["Parts"]!.First(p => (string)p["$Type"] == part));
        Save(settings);
    }

    /// <summary>Writes the files (each holding its own path) into the app folder.</summary>
    public void Write(params string[] paths)
    {
        foreach (var path in paths)
        {
            var full = Path.Combine(Dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            File.WriteAllText(full, path);
        }
    }

    /// <summary>Zips widgets/NAME.mpk: one widget com.example.NAME with the integer properties (default 7) and the native dependencies ("name@version").</summary>
    public void WidgetPackage(string name, string[] keys, params string[] dependencies)
    {
        Directory.CreateDirectory(Path.Combine(Dir, "widgets"));
        using var zip = ZipFile.Open(Path.Combine(Dir, "widgets", name + ".mpk"), ZipArchiveMode.Create);
        void Write(string path, string text)
        {
            using var writer = new StreamWriter(zip.CreateEntry(path).Open());
            writer.Write(text);
        }
        Write("package.xml", $"<package><clientModule name=\"{name}\" version=\"1.0.0\"><widgetFiles><widgetFile path=\"{name}.xml\"/></widgetFiles></clientModule></package>");
        Write(name + ".xml", $"<widget id=\"com.example.{name}\"><properties>"
            + string.Concat(keys.Select(k => $"<property key=\"{k}\" type=\"integer\" defaultValue=\"7\"/>")) + "</properties><nativeDependencies>"
            + string.Concat(dependencies.Select(d => $"<nativeDependency name=\"{d.Split('@')[0]}\" version=\"{d.Split('@')[1]}\"/>")) + "</nativeDependencies></widget>");
    }

    /// <summary>A new model object of the type with the properties.</summary>
    public static JObject Obj(string type, JObject properties = null)
    {
        var obj = new JObject { ["$ID"] = Guid.NewGuid().ToString(), ["$Type"] = type };
        obj.Merge(properties);
        return obj;
    }

    /// <summary>A custom widget of the widget id whose properties have the keys (each of value 1).</summary>
    public static JObject Widget(string name, string widgetId, params string[] keys) => Obj("CustomWidgets$CustomWidget", new JObject
    {
        ["Name"] = name, ["WidgetId"] = widgetId,
        ["Properties"] = new JArray(keys.Select(k => Obj("CustomWidgets$WidgetProperty", new JObject { ["Key"] = k, ["Value"] = "1" })))
    });

    public static Guid Id(JObject contents) => Guid.Parse((string)contents["$ID"]);

    public void Dispose() => Directory.Delete(Dir, true);
}
