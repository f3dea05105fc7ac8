using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenranix.Modeler.Storage;

namespace Zenranix.MelroDex.Tests;

public class DiffMergeTests
{
    /// <summary>A new app whose MyFirstModule holds the folder Sales, the microflows ACT_Gone and ACT_Moved, and the entity Customer (attribute Nick).</summary>
    private static TestApp App()
    {
        var app = TestApp.Create();
        var module = TestApp.Id(app.Unit("Projects$Module", "MyFirstModule"));
        Add(app.Mpr, "Projects$Folder", module, "Folders", "Sales");
        Add(app.Mpr, "Microflows$Microflow", module, "Documents", "ACT_Gone");
        Add(app.Mpr, "Microflows$Microflow", module, "Documents", "ACT_Moved");
        var domainModel = app.Unit("DomainModels$DomainModel");
        domainModel["Entities"] = new JArray(Obj("DomainModels$Entity", "Customer", new JProperty("Attributes", new JArray(Obj("DomainModels$Attribute", "Nick")))));
        app.Save(domainModel);
        return app;
    }

    private static JObject Obj(string type, string name, params JProperty[] more) =>
        new JObject(more.Prepend(new JProperty("Name", name)).Prepend(new JProperty("$Type", type)).Prepend(new JProperty("$ID", Guid.NewGuid().ToString())));

    private static Guid Add(string mpr, string type, Guid container, string containment, string name)
    {
        var contents = Obj(type, name);
        MprFile.SaveUnits(mpr, new[] { new UnitRecord { UnitID = TestApp.Id(contents), ContainerID = container, ContainmentName = containment, Contents = contents } });
        return TestApp.Id(contents);
    }

    private static UnitRecord Unit(string mpr, string type, string name = null) =>
        MprFile.ReadUnits(mpr).Single(u => (string)u.Contents["$Type"] == type && (name == null || (string)u.Contents["Name"] == name));

    /// <summary>Copies the app (without other copies) into the subfolder.</summary>
    private static string Copy(TestApp app, string name)
    {
        foreach (var file in Directory.GetFiles(app.Dir, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(app.Dir, file);
            if (relative.Split(Path.DirectorySeparatorChar)[0] is "mine" or "theirs" or ".git")
                continue;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(app.Dir, name, relative))!);
            File.Copy(file, Path.Combine(app.Dir, name, relative));
        }
        return Path.Combine(app.Dir, name, Path.GetFileName(app.Mpr));
    }

    private static void RenameEntity(string mpr, string name)
    {
        var unit = Unit(mpr, "DomainModels$DomainModel");
        unit.Contents["Entities"]![0]!["Name"] = name;
        MprFile.SaveUnits(mpr, new[] { unit });
    }

    [Fact]
    public void DiffListsAddedDeletedMovedAndChangedUnits()
    {
        using var app = App();
        var mine = Copy(app, "mine");
        var module = Unit(mine, "Projects$Module").UnitID;
        Add(mine, "Microflows$Microflow", module, "Documents", "ACT_New");
        MprFile.DeleteUnits(mine, new[] { Unit(mine, "Microflows$Microflow", "ACT_Gone").UnitID });
        var moved = Unit(mine, "Microflows$Microflow", "ACT_Moved");
        moved.ContainerID = Unit(mine, "Projects$Folder").UnitID;
        var domainModel = Unit(mine, "DomainModels$DomainModel");
        domainModel.Contents["Entities"]![0]!["Attributes"]![0]!["Name"] = "Nickname";
        MprFile.SaveUnits(mine, new[] { moved, domainModel });

        var result = app.Mx("diff", app.Mpr, mine, "diff.json");

        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        var diffs = JObject.Parse(File.ReadAllText(Path.Combine(app.Dir, "diff.json")))["unitDifferences"]!;
        Assert.Equal(new[] { "Added", "Deleted", "Modified", "Moved" }, diffs.Select(d => (string)d["change"]).OrderBy(c => c));
        Assert.Equal(module.ToString(), (string)diffs.Single(d => (string)d["change"] == "Moved")["baseContainerId"]);
        var property = diffs.Single(d => (string)d["change"] == "Modified")["changeDetails"]!.Single()["changeDetails"]!.Single();
        Assert.Equal(("Name", "Nick", "Nickname"), ((string)property["property"], (string)property["baseValue"], (string)property["mineValue"]));
        Assert.Contains("\"unitDifferences\":[]", app.Mx("diff", app.Mpr, app.Mpr).Out);
    }

    [Fact]
    public void DiffConvertsAnOlderAppOnlyWithLooseVersionCheck()
    {
        using var app = App();
        var mine = Copy(app, "mine");
        MprFile.SetProductVersion(mine, "9.24.0");

        var refused = app.Mx("diff", app.Mpr, mine);
        var diffed = app.Mx("diff", app.Mpr, mine, "-l");

        Assert.True(refused.ExitCode == 4 && refused.Out.Contains("needs conversion"), refused.Out + refused.Err);
        Assert.True(diffed.ExitCode == 0, diffed.Out + diffed.Err);
        Assert.Equal(MprFile.ReadMetadata(app.Mpr).ProductVersion, MprFile.ReadMetadata(mine).ProductVersion);
    }

    [Fact]
    public void MergeTakesChangesFromBothSides()
    {
        using var app = App();
        var (mine, theirs) = (Copy(app, "mine"), Copy(app, "theirs"));
        RenameEntity(mine, "Client");
        Add(theirs, "Microflows$Microflow", Unit(theirs, "Projects$Module").UnitID, "Documents", "ACT_Theirs");
        MprFile.SetProductVersion(theirs, "8.0.0");

        var refused = app.Mx("merge", app.Mpr, mine, theirs);
        MprFile.SetProductVersion(theirs, MprFile.ReadMetadata(app.Mpr).ProductVersion);
        var result = app.Mx("merge", app.Mpr, mine, theirs);

        Assert.True(refused.ExitCode == 4 && refused.Out.Contains("8.0.0"), refused.Out + refused.Err);
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        Assert.Equal("Client", (string)Unit(mine, "DomainModels$DomainModel").Contents["Entities"]![0]!["Name"]);
        Unit(mine, "Microflows$Microflow", "ACT_Theirs");
    }

    [Fact]
    public void MergeKeepsMineAndReportsConflicts()
    {
        using var app = App();
        var (mine, theirs) = (Copy(app, "mine"), Copy(app, "theirs"));
        RenameEntity(mine, "Client");
        RenameEntity(theirs, "Buyer");

        var result = app.Mx("merge", app.Mpr, mine, theirs, "-v");

        Assert.True(result.ExitCode == 2 && result.Out.Contains("ManualResolutionRequired"), result.Out + result.Err);
        var domainModel = Unit(mine, "DomainModels$DomainModel");
        Assert.Equal("Client", (string)domainModel.Contents["Entities"]![0]!["Name"]);
        Assert.Equal(domainModel.Contents["Entities"]![0]!["$ID"] + ".Name", domainModel.ContentsConflicts.Single());
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(mine)!, ".mergemarker")));
    }

    [Fact]
    public void GitMergeDriverMergesAppsOnTwoBranches()
    {
        using var app = App();
        var mx = $"\"{Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet"}\" \"{Path.Combine(AppContext.BaseDirectory, "mx.dll")}\"";
        File.WriteAllText(Path.Combine(app.Dir, ".gitattributes"), "*.mpr merge=mx\n");
        Git(app, "init", "-q", "-b", "main");
        Git(app, "add", "-A");
        Git(app, "commit", "-q", "-m", "base");
        Git(app, "checkout", "-q", "-b", "theirs");
        Add(app.Mpr, "Microflows$Microflow", TestApp.Id(app.Unit("Projects$Module")), "Documents", "ACT_Theirs");
        Git(app, "add", "-A");
        Git(app, "commit", "-q", "-m", "theirs");
        Git(app, "checkout", "-q", "main");
        RenameEntity(app.Mpr, "Client");
        Git(app, "commit", "-q", "-am", "mine");
        // git before 2.44 has no %S %X %Y (the commit labels) for merge drivers: the commits are given as git would.
        Git(app, "config", "merge.mx.driver", $"{mx} git-merge %O %A %B {Git(app, "merge-base", "main", "theirs").Trim()} HEAD theirs");

        Git(app, "merge", "-q", "-m", "merge", "theirs");

        Assert.Equal("Client", (string)app.Unit("DomainModels$DomainModel")["Entities"]![0]!["Name"]);
        app.Unit("Microflows$Microflow", "ACT_Theirs");
        Assert.Single(Git(app, "worktree", "list").Trim().Split('\n'));
        Assert.Equal("", Git(app, "status", "--porcelain"));
    }

    private static string Git(TestApp app, params string[] args)
    {
        var start = new ProcessStartInfo("git") { WorkingDirectory = app.Dir, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { "-c", "user.name=t", "-c", "user.email=t@t" }.Concat(args))
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var err = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"git {string.Join(" ", args)}: {output}{err.Result}");
        return output;
    }
}
