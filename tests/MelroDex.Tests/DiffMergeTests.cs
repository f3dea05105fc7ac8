/*
 * Drives mx diff, merge and git-merge against copies of one small app, then inspects the resulting
 * JSON or the changed mine app. App builds the common base, and Copy gives independent mine and
 * theirs apps. Changes go in either through TestApp or directly through MprFile before mx runs.
 * The merge tests read mine afterwards because merge writes its result there. The last test lets
 * git call mx as the merge driver for .mpr files.
 */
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
        app.Add("Projects$Folder", TestApp.Id(app.Unit("Projects$Module", "MyFirstModule")), "Folders", new JObject { ["Name"] = "Sales" });
        app.AddDocument("Microflows$Microflow", "ACT_Gone");
        app.AddDocument("Microflows$Microflow", "ACT_Moved");
        var domainModel = app.Unit("DomainModels$DomainModel");
        domainModel["Entities"] = new JArray(TestApp.Obj("DomainModels$Entity", new JObject
        {
            ["Name"] = "Customer", ["Attributes"] = new JArray(TestApp.Obj("DomainModels$Attribute", new JObject { ["Name"] = "Nick" }))
        }));
        app.Save(domainModel);
        return app;
    }

    /// <summary>
    /// Renames the first entity, Customer in the base, so that one side differs from the base in a
    /// single property.
    /// </summary>
    private static void RenameEntity(TestApp app, string name)
    {
        var domainModel = app.Unit("DomainModels$DomainModel");
        domainModel["Entities"]![0]!["Name"] = name;
        app.Save(domainModel);
    }

    [Fact]
    public void DiffListsAddedDeletedMovedAndChangedUnits()
    {
        using var app = App();
        using var mine = app.Copy();
        // Read before the move: in the base, the moved unit's container is this module, and the
        // Moved entry must report it as baseContainerId.
        var module = TestApp.Id(mine.Unit("Projects$Module"));
        mine.AddDocument("Microflows$Microflow", "ACT_New");
        // Deletes and saves go directly through MprFile, so mine gets exactly one change of each
        // kind.
        MprFile.DeleteUnits(mine.Mpr, new[] { TestApp.Id(mine.Unit("Microflows$Microflow", "ACT_Gone")) });
        var moved = mine.Record("Microflows$Microflow", "ACT_Moved");
        // Only the container changes, so the unit appears as Moved rather than Modified.
        moved.ContainerID = TestApp.Id(mine.Unit("Projects$Folder"));
        MprFile.SaveUnits(mine.Mpr, new[] { moved });
        var domainModel = mine.Unit("DomainModels$DomainModel");
        domainModel["Entities"]![0]!["Attributes"]![0]!["Name"] = "Nickname";
        mine.Save(domainModel);

        // The first app is the base and the second is mine. The JSON file is written into the base
        // app's directory, where mx runs.
        var result = app.Mx("diff", app.Mpr, mine.Mpr, "diff.json");

        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        var diffs = JObject.Parse(File.ReadAllText(Path.Combine(app.Dir, "diff.json")))["unitDifferences"]!;
        // Sorting makes the check independent of the order in which units are listed; exactly one
        // entry per kind is expected.
        Assert.Equal(new[] { "Added", "Deleted", "Modified", "Moved" }, diffs.Select(d => (string)d["change"]).OrderBy(c => c));
        Assert.Equal(module.ToString(), (string)diffs.Single(d => (string)d["change"] == "Moved")["baseContainerId"]);
        // Modified details nest twice: the unit's changeDetails hold the changed entity, and the
        // entity's own changeDetails hold the single property change of its attribute.
        var property = diffs.Single(d => (string)d["change"] == "Modified")["changeDetails"]!.Single()["changeDetails"]!.Single();
        Assert.Equal(("Name", "Nick", "Nickname"), ((string)property["property"], (string)property["baseValue"], (string)property["mineValue"]));
        // Without an output file the JSON goes to standard output, and comparing an app with
        // itself gives an empty list.
        Assert.Contains("\"unitDifferences\":[]", app.Mx("diff", app.Mpr, app.Mpr).Out);
    }

    [Fact]
    public void DiffConvertsAnOlderAppOnlyWithLooseVersionCheck()
    {
        using var app = App();
        using var mine = app.Copy();
        // Gives mine an older product version than the base.
        MprFile.SetProductVersion(mine.Mpr, "9.24.0");

        var refused = app.Mx("diff", app.Mpr, mine.Mpr);
        var diffed = app.Mx("diff", app.Mpr, mine.Mpr, "-l");

        // Without -l the older side is refused with exit code 4. With -l it is converted first,
        // and the final assertion shows that the conversion rewrote mine's file to the base
        // version.
        Assert.True(refused.ExitCode == 4 && refused.Out.Contains("needs conversion"), refused.Out + refused.Err);
        Assert.True(diffed.ExitCode == 0, diffed.Out + diffed.Err);
        Assert.Equal(MprFile.ReadMetadata(app.Mpr).ProductVersion, MprFile.ReadMetadata(mine.Mpr).ProductVersion);
    }

    [Fact]
    public void MergeTakesChangesFromBothSides()
    {
        using var app = App();
        using var mine = app.Copy();
        using var theirs = app.Copy();
        RenameEntity(mine, "Client");
        theirs.AddDocument("Microflows$Microflow", "ACT_Theirs");
        // An older version on theirs makes the first merge refuse with exit code 4 and name that
        // version. Restoring the base version lets the second merge run.
        MprFile.SetProductVersion(theirs.Mpr, "8.0.0");

        var refused = app.Mx("merge", app.Mpr, mine.Mpr, theirs.Mpr);
        MprFile.SetProductVersion(theirs.Mpr, MprFile.ReadMetadata(app.Mpr).ProductVersion);
        var result = app.Mx("merge", app.Mpr, mine.Mpr, theirs.Mpr);

        Assert.True(refused.ExitCode == 4 && refused.Out.Contains("8.0.0"), refused.Out + refused.Err);
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        // Mine holds the merge result: its own rename, plus the new microflow from theirs, which
        // the following lookup finds.
        Assert.Equal("Client", (string)mine.Unit("DomainModels$DomainModel")["Entities"]![0]!["Name"]);
        mine.Unit("Microflows$Microflow", "ACT_Theirs");
    }

    [Fact]
    public void MergeKeepsMineAndReportsConflicts()
    {
        using var app = App();
        using var mine = app.Copy();
        using var theirs = app.Copy();
        RenameEntity(mine, "Client");
        RenameEntity(theirs, "Buyer");

        // Both sides renamed the same entity to different names; -v makes the conflict kind appear
        // in the output.
        var result = app.Mx("merge", app.Mpr, mine.Mpr, theirs.Mpr, "-v");

        // Exit code 2 signals conflicts left for manual resolution.
        Assert.True(result.ExitCode == 2 && result.Out.Contains("ManualResolutionRequired"), result.Out + result.Err);
        var domainModel = mine.Record("DomainModels$DomainModel");
        Assert.Equal("Client", (string)domainModel.Contents["Entities"]![0]!["Name"]);
        // The value stays mine's. The conflict is recorded on the unit as the element's $ID
        // followed by the property name.
        Assert.Equal(domainModel.Contents["Entities"]![0]!["$ID"] + ".Name", domainModel.ContentsConflicts.Single());
        // A .mergemarker file in mine's directory marks the unresolved merge.
        Assert.True(File.Exists(Path.Combine(mine.Dir, ".mergemarker")));
    }

    [Fact]
    public void GitMergeDriverMergesAppsOnTwoBranches()
    {
        using var app = App();
        // Routes .mpr files through the mx driver. The binary attribute keeps git from diffing or
        // text-merging the .mxunit files.
        File.WriteAllText(Path.Combine(app.Dir, ".gitattributes"), "*.mpr merge=mx\n*.mxunit binary\n");
        Git(app, "init", "-q", "-b", "main");
        Git(app, "add", "-A");
        Git(app, "commit", "-q", "-m", "base");
        Git(app, "checkout", "-q", "-b", "theirs");
        app.AddDocument("Microflows$Microflow", "ACT_Theirs");
        Git(app, "add", "-A");
        Git(app, "commit", "-q", "-m", "theirs");
        Git(app, "checkout", "-q", "main");
        // Main renames the entity while the theirs branch adds a microflow, so each branch changes
        // a different unit.
        RenameEntity(app, "Client");
        Git(app, "commit", "-q", "-am", "mine");
        // git before 2.44 has no %S %X %Y (the commit labels) for merge drivers: the commits are given as git would.
        Git(app, "config", "merge.mx.driver", $"{Mx.Command} git-merge %O %A %B {Git(app, "merge-base", "main", "theirs").Trim()} HEAD theirs");

        // Git calls the driver with the base, current and other versions, and the result must end
        // up in %A. The assertions expect the merge to commit cleanly and leave no extra worktree
        // behind.
        Git(app, "merge", "-q", "-m", "merge", "theirs");

        Assert.Equal("Client", (string)app.Unit("DomainModels$DomainModel")["Entities"]![0]!["Name"]);
        app.Unit("Microflows$Microflow", "ACT_Theirs");
        Assert.Single(Git(app, "worktree", "list").Trim().Split('\n'));
        Assert.Equal("", Git(app, "status", "--porcelain"));
    }

    private static string Git(TestApp app, params string[] args)
    {
        // The -c settings give each git call an identity, so commits succeed without any user
        // configuration.
        var (exitCode, output, error) = Mx.Start(new ProcessStartInfo("git") { WorkingDirectory = app.Dir }, new[] { "-c", "user.name=t", "-c", "user.email=t@t" }.Concat(args));
        // Any failing git command fails the test and reports the command with its output.
        Assert.True(exitCode == 0, $"git {string.Join(" ", args)}: {output}{error}");
        return output;
    }
}
