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

    public (int ExitCode, string Out, string Err) Mx(params string[] args) => Tests.Mx.Run(Dir, args);

    public List<UnitRecord> Units() => MprFile.ReadUnits(Mpr);

    /// <summary>The contents of the unit of the type (and name, when given).</summary>
    public JObject Unit(string type, string name = null) =>
        Units().Select(u => u.Contents).Single(c => (string)c["$Type"] == type && (name == null || (string)c["Name"] == name));

    /// <summary>Writes changed contents back into their unit.</summary>
    public void Save(JObject contents)
    {
        var unit = Units().Single(u => u.UnitID == Guid.Parse((string)contents["$ID"]));
        unit.Contents = contents;
        MprFile.SaveUnits(Mpr, new[] { unit });
    }

    /// <summary>Adds a unit of the type with the properties; returns its contents.</summary>
    public JObject Add(string type, Guid containerId, string containmentName, JObject properties)
    {
        var contents = new JObject { ["$ID"] = Guid.NewGuid().ToString(), ["$Type"] = type };
        contents.Merge(properties);
        MprFile.SaveUnits(Mpr, new[] { new UnitRecord { UnitID = Guid.Parse((string)contents["$ID"]), ContainerID = containerId, ContainmentName = containmentName, Contents = contents } });
        return contents;
    }

    public static Guid Id(JObject contents) => Guid.Parse((string)contents["$ID"]);

    public void Dispose() => Directory.Delete(Dir, true);
}
