/*
 * Tests the app, module and Java settings commands, managed Java dependencies, MPR dumps, stored
 * private values and stack-trace dumps. Most tests use a new app from TestApp.Create, change its
 * units through TestApp, call a command through app.Mx or Mx.RunWith, and check the exit code, the
 * output and the units or files left behind. Snapshot and Changed prove that a command wrote only
 * the units it should. Snapshot keeps each unit's contents text by ID, and Changed returns the IDs
 * whose text differs afterwards. AddLib adds a second module with a version, exported as a
 * package, for the module-version, dependency and protected-module tests.
 */
using Newtonsoft.Json.Linq;
using Xunit;
using Zenranix.Modeler.Storage;

namespace Zenranix.MelroDex.Tests;

public class SettingsTests
{
    /// <summary>
    /// Keys on UnitID, so two units sharing an ID would make ToDictionary throw; contents are
    /// compared as their JSON text.
    /// </summary>
    private static Dictionary<Guid, string> Snapshot(TestApp app) => app.Units().ToDictionary(u => u.UnitID, u => u.Contents.ToString());

    /// <summary>
    /// Looks up every current unit in the snapshot, so it only works after commands that add no
    /// units, since a new ID throws KeyNotFoundException. IDs come back in the order app.Units()
    /// returns them.
    /// </summary>
    private static Guid[] Changed(TestApp app, Dictionary<Guid, string> before) =>
        app.Units().Where(u => before[u.UnitID] != u.Contents.ToString()).Select(u => u.UnitID).ToArray();

    // A second module "Lib" exported as a package, version 3.1.0, with the managed dependencies given.
    private static JObject AddLib(TestApp app, params JObject[] jars)
    {
        var module = app.AddModule("Lib");
        // The ModuleSettings unit is contained by the new module under "ModuleSettings"; with no
        // jars given, JarDependencies is an empty array.
        return app.Add("Projects$ModuleSettings", TestApp.Id(module), "ModuleSettings",
            new JObject { ["Version"] = "3.1.0", ["ExportLevel"] = "Package", ["JarDependencies"] = new JArray(jars) });
    }

    [Fact]
    public void SetAppVersionChangesOnlyTheSettings()
    {
        using var app = TestApp.Create();
        // AppVersionErrors shows that a fresh app gets Mx.Code(313) from show-app-version, so the
        // distributable flag must be set before the version can be read or set.
        app.EditSettings("Settings$DistributionSettings", d => d["IsDistributable"] = true);
        Assert.Equal("1.0.0", app.Mx("show-app-version", "App.mpr").Out.Trim());
        var before = Snapshot(app);
        var set = app.Mx("set-app-version", "App.mpr", "2.1.0");
        Assert.Equal(0, set.ExitCode);
        Assert.Contains("Solution Version is set to 2.1.0", set.Out);
        // Exactly one ID may differ: the ProjectSettings unit that holds the distribution part.
        Assert.Equal(new[] { TestApp.Id(app.Unit("Settings$ProjectSettings")) }, Changed(app, before));
        Assert.Equal("2.1.0", app.Mx("show-app-version", "App.mpr").Out.Trim());
    }

    [Fact]
    public void AppVersionErrors()
    {
        using var app = TestApp.Create();
        // The fresh app here is not marked distributable, so both the show and the set command
        // fail with the same code.
        Assert.Equal(Mx.Code(313), app.Mx("show-app-version", "App.mpr").ExitCode);
        Assert.Equal(Mx.Code(313), app.Mx("set-app-version", "App.mpr", "2.0.0").ExitCode);
        // The malformed "2.x" gets its own code, not 313, on this same non-distributable app, so
        // the format error is reported ahead of the distributable one.
        Assert.Equal(Mx.Code(124), app.Mx("set-app-version", "App.mpr", "2.x").ExitCode);
        var missing = app.Mx("show-app-version", "Nope.mpr");
        Assert.Equal(Mx.Code(111), missing.ExitCode);
        Assert.Contains("Nope.mpr doesn't exist", missing.Out);
        // An .mpr that exists but is plain text, so opening it as a database fails.
        File.WriteAllText(Path.Combine(app.Dir, "Bad.mpr"), "no project");
        Assert.Equal(Mx.Code(312), app.Mx("show-app-version", "Bad.mpr").ExitCode);
        var bad = app.Mx("set-app-version", "Bad.mpr", "2.0.0");
        Assert.Equal(Mx.Code(312), bad.ExitCode);
        Assert.Contains("file is not a database", bad.Out);
        // Removes the whole DistributionSettings part from Parts, which gives a different code
        // from the part being present without the flag.
        app.EditSettings("Settings$DistributionSettings", d => d.Remove());
        Assert.Equal(Mx.Code(300), app.Mx("show-app-version", "App.mpr").ExitCode);
    }

    [Fact]
    public void ShowBasedOnVersion()
    {
        using var app = TestApp.Create();
        // With -b the based-on version is shown; a fresh app has none, so the command fails.
        Assert.Equal(Mx.Code(315), app.Mx("show-app-version", "App.mpr", "-b").ExitCode);
        app.EditSettings("Settings$DistributionSettings", d => d["BasedOnVersion"] = "0.9.0");
        var result = app.Mx("show-app-version", "App.mpr", "-b");
        Assert.Equal((0, "0.9.0"), (result.ExitCode, result.Out.Trim()));
    }

    [Fact]
    public void SetModuleVersionChangesOnlyTheModuleSettings()
    {
        using var app = TestApp.Create();
        var lib = AddLib(app);
        // Unlike the app-version tests, this passes the full path app.Mpr rather than the relative
        // "App.mpr".
        Assert.Equal("3.1.0", app.Mx("show-module-version", app.Mpr, "Lib").Out.Trim());
        var before = Snapshot(app);
        Assert.Equal(0, app.Mx("set-module-version", app.Mpr, "Lib", "3.2.0").ExitCode);
        // Only Lib's ModuleSettings unit may change; the project settings stay as they were.
        Assert.Equal(new[] { TestApp.Id(lib) }, Changed(app, before));
        Assert.Equal("3.2.0", app.Mx("show-module-version", app.Mpr, "Lib").Out.Trim());
    }

    [Fact]
    public void ModuleVersionErrors()
    {
        using var app = TestApp.Create();
        AddLib(app);
        // MyFirstModule has no ModuleSettings unit, so both the show and the set command must fail
        // with exit code 1 and the same message.
        foreach (var args in new[] { new[] { "show-module-version", "App.mpr", "MyFirstModule" }, new[] { "set-module-version", "App.mpr", "MyFirstModule", "2.0.0" } })
        {
            var result = app.Mx(args);
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("Module 'MyFirstModule' does not have a version.", result.Out);
        }
        var unknown = app.Mx("show-module-version", "App.mpr", "Nope");
        Assert.Equal(1, unknown.ExitCode);
        Assert.Contains("Module 'Nope' does not exist", unknown.Out);
        // Lib exists and has a version, so only the "3.x" format can cause this failure.
        var bad = app.Mx("set-module-version", "App.mpr", "Lib", "3.x");
        Assert.Equal(1, bad.ExitCode);
        Assert.Contains("Version 3.x not in the correct format.", bad.Out);
    }

    [Fact]
    public void ShowJavaVersion()
    {
        using var app = TestApp.Create();
        // The stored value "Java11" must be printed as the bare number "11".
        app.EditSettings("Settings$RuntimeSettings", r => r["JavaVersion"] = "Java11");
        var result = app.Mx("show-java-version", "App.mpr");
        Assert.Equal((0, "11"), (result.ExitCode, result.Out.Trim()));
    }

    [Fact]
    public void SyncJavaDependencies()
    {
        using var app = TestApp.Create();
        var repo = Path.Combine(app.Dir, "repo");
        // The repo folder does not exist yet; with no JarDependency in any module the command
        // still succeeds.
        var none = Mx.RunWith(app.Dir, "ZENRANIX_MAVEN_REPO", repo, "sync-java-dependencies", "App.mpr");
        Assert.Equal((0, "There are no managed Java dependencies in the project"), (none.ExitCode, none.Out.Trim()));
        // Adds one dependency, org.example:util:1.2, through Lib's ModuleSettings.
        AddLib(app, TestApp.Obj("Projects$JarDependency", new JObject { ["GroupId"] = "org.example", ["ArtifactId"] = "util", ["Version"] = "1.2" }));
        var missing = Mx.RunWith(app.Dir, "ZENRANIX_MAVEN_REPO", repo, "sync-java-dependencies", "App.mpr");
        Assert.Equal(1, missing.ExitCode);
        // Only the last non-empty output line is checked for the missing coordinate in
        // group:artifact:version form.
        Assert.Contains("org.example:util:1.2", missing.Out.Split('\n').Last(l => l.Trim() != ""));
        Directory.CreateDirectory(Path.Combine(repo, "org", "example", "util", "1.2"));
        // Places the jar where the Maven layout expects it: group parts as folders, then artifact,
        // version, and artifact-version.jar.
        File.WriteAllText(Path.Combine(repo, "org", "example", "util", "1.2", "util-1.2.jar"), "jar");
        Assert.Equal(0, Mx.RunWith(app.Dir, "ZENRANIX_MAVEN_REPO", repo, "sync-java-dependencies", "App.mpr").ExitCode);
        // The copy in vendorlib must hold the same "jar" text, which shows it came from the repo.
        Assert.Equal("jar", File.ReadAllText(Path.Combine(app.Dir, "vendorlib", "util-1.2.jar")));
    }

    private static JArray Dump(TestApp app, params string[] options)
    {
        // Prepend puts each item in front, so options ["-x"] become ["dump-mpr", "App.mpr", "-x"].
        var result = app.Mx(options.Prepend("App.mpr").Prepend("dump-mpr").ToArray());
        // stderr is the failure message, so a failed dump shows why.
        Assert.True(result.ExitCode == 0, result.Err);
        return (JArray)JObject.Parse(result.Out)["units"];
    }

    [Fact]
    public void DumpMpr()
    {
        using var app = TestApp.Create();
        var names = Dump(app).Where(u => (string)u["$Type"] == "Projects$Module").Select(u => (string)u["Name"]);
        // Order() sorts the names, so the order of units in the dump does not matter.
        Assert.Equal(new[] { "MyFirstModule", "System" }, names.Order());
        Assert.DoesNotContain(Dump(app, "--exclude-system-module"), u => (string)u["Name"] == "System");
        app.AddDocument("Microflows$Microflow", "ACT_Go");
        // Keeps one module and two comma-separated unit types; the microflow is added first so
        // that both types have a unit.
        var units = Dump(app, "--module-names", "MyFirstModule", "--unit-type", "DomainModels$DomainModel,Microflows$Microflow");
        // Each expected entry is the containment name followed by the type, sorted, so exactly one
        // unit of each kind must come back.
        Assert.Equal(new[] { "Documents Microflows$Microflow", "DomainModel DomainModels$DomainModel" }, units.Select(u => $"{u["$ContainmentName"]} {u["$Type"]}").Order());
        Assert.Equal(0, app.Mx("dump-mpr", "App.mpr", "--output-file", "out.json").ExitCode);
        // Writing to --output-file must give the same number of units as the dump printed to
        // stdout.
        Assert.Equal(Dump(app).Count, ((JArray)JObject.Parse(File.ReadAllText(Path.Combine(app.Dir, "out.json")))["units"]).Count);
    }

    [Fact]
    public void DumpMprProtectedModules()
    {
        using var source = TestApp.Create();
        AddLib(source);
        // Packages Lib into out/Lib.mpk inside the source app's folder.
        Assert.Equal(0, source.Mx("create-module-package", "App.mpr", "Lib", "-d", "out").ExitCode);
        using var app = TestApp.Create();
        Directory.CreateDirectory(Path.Combine(app.Dir, "modules"));
        // The package is copied into a second app's modules folder as Lib.mxmodule, where the dump
        // treats it as a protected module.
        File.Copy(Path.Combine(source.Dir, "out", "Lib.mpk"), Path.Combine(app.Dir, "modules", "Lib.mxmodule"));
        // The protected module's settings still show the version AddLib gave it.
        Assert.Equal("3.1.0", (string)Assert.Single(Dump(app, "--module-names", "Lib", "--unit-type", "Projects$ModuleSettings"))["Version"]);
        // With --exclude-protected-modules, filtering to Lib leaves no units at all.
        Assert.Empty(Dump(app, "--module-names", "Lib", "--exclude-protected-modules"));
    }

    [Fact]
    public void DumpMprErrors()
    {
        using var app = TestApp.Create();
        // One bad type next to a valid one fails the whole command with exit code 2, and the
        // message names only the bad type.
        var invalid = app.Mx("dump-mpr", "App.mpr", "--unit-type", "Foo$Bar,Projects$Module");
        Assert.Equal(2, invalid.ExitCode);
        Assert.Contains("Invalid unit type(s) 'Foo$Bar'", invalid.Err);
        // A different product version in the file makes the dump fail with exit code 4.
        MprFile.SetProductVersion(app.Mpr, "9.0.0");
        Assert.Equal(4, app.Mx("dump-mpr", "App.mpr").ExitCode);
    }

    [Fact]
    public void PrivateValues()
    {
        using var app = TestApp.Create();
        var dir = Path.Combine(app.Dir, "settings");
        // Gone.mpr is never created, so its secrets count as not on disk.
        var gone = Path.Combine(app.Dir, "Gone.mpr");
        foreach (var (version, secrets) in new[] { ("10.18.0", new JObject { [app.Mpr] = new JObject { ["Token"] = "a" }, [gone] = new JObject { ["Token"] = "b" } }),
                                                   ("10.24.0", new JObject { [gone] = new JObject { ["Db"] = "c" }, [app.Mpr] = new JObject { ["Db"] = "d", ["Api"] = "e" } }) })
        {
            Directory.CreateDirectory(Path.Combine(dir, version));
            // Each version folder gets a Settings.json whose SecretsByFilePath maps an .mpr path
            // to its named secrets: two versions, five secrets in all.
            File.WriteAllText(Path.Combine(dir, version, "Settings.json"), new JObject { ["SecretsByFilePath"] = secrets }.ToString());
        }
        // Output lines are split on newlines with empty lines dropped; every run gets the test's
        // settings folder through ZENRANIX_SETTINGS_DIR.
        string[] Lines(params string[] args) => Mx.RunWith(app.Dir, "ZENRANIX_SETTINGS_DIR", dir, args).Out.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // Each line is path, version and key joined by tabs.
        var kept = new[] { $"{app.Mpr}\t10.18.0\tToken", $"{app.Mpr}\t10.24.0\tApi", $"{app.Mpr}\t10.24.0\tDb" };
        var missing = new[] { $"{gone}\t10.18.0\tToken", $"{gone}\t10.24.0\tDb" };
        // The full list comes back in ordinal order: kept and missing entries together.
        Assert.Equal(kept.Concat(missing).Order(StringComparer.Ordinal), Lines("show-private-values"));
        // With -n only the two entries of the missing file are listed; nothing is deleted, as the
        // count of 2 on the next run shows.
        Assert.Equal(missing, Lines("delete-private-values", "-n", "--not-on-disk"));
        // With -f the same two entries are deleted and counted.
        Assert.Equal(new[] { "Deleted 2 private values." }, Lines("delete-private-values", "-f", "--not-on-disk"));
        // The entries of the existing app are left untouched.
        Assert.Equal(kept, Lines("show-private-values"));
    }

    [Fact]
    public void DeletePrivateValuesErrors()
    {
        // A random settings folder that is never created.
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // The first case gives --not-on-disk without -n or -f; the second gives an item "a b" with
        // two parts instead of path, version and key.
        foreach (var (args, message) in new[] { (new[] { "--not-on-disk" }, "specify either -n"), (new[] { "-n", "--item", "a b" }, "item should be path, version and key") })
        {
            var result = Mx.RunWith(Path.GetTempPath(), "ZENRANIX_SETTINGS_DIR", dir, args.Prepend("delete-private-values").ToArray());
            // Both cases exit with 2, put the error on stderr and the usage text on stdout.
            Assert.Equal(2, result.ExitCode);
            Assert.Contains(message, result.Err);
            Assert.Contains("Usage: mx delete-private-values", result.Out);
        }
    }

    [Fact]
    public void DumpStackTrace()
    {
        var dir = Directory.CreateTempSubdirectory("mx-test-").FullName;
        // Uses the test process's own id, so there is always a live process to dump.
        var pid = Environment.ProcessId.ToString();
        var result = Mx.Run(dir, "dump-stack-trace", "-p", pid);
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        // The dumped stack must include the Mx.Run frame that this test is waiting in.
        Assert.Contains("Zenranix.MelroDex.Tests.Mx.Run(", result.Out);
        // An existing report.txt in the working folder makes -f refuse to write, with exit code 1.
        File.WriteAllText(Path.Combine(dir, "report.txt"), "");
        var exists = Mx.Run(dir, "dump-stack-trace", "-p", pid, "-f", "report.txt");
        Assert.Equal(1, exists.ExitCode);
        Assert.Contains("already exists", exists.Out);
        // Deletes the temporary folder, which no TestApp cleans up here.
        Directory.Delete(dir, true);
    }

    [Fact]
    public void DumpStackTraceErrors()
    {
        // A -p value that is not a number is rejected with exit code 1.
        var notNumber = Mx.Run(Path.GetTempPath(), "dump-stack-trace", "-p", "abc");
        Assert.Equal(1, notNumber.ExitCode);
        Assert.Contains("The specified process id abc is not valid.", notNumber.Out);
        // With no -p the command searches for its default process; none is running during the
        // test, so it fails with exit code 1.
        var noStudioPro = Mx.Run(Path.GetTempPath(), "dump-stack-trace");
        Assert.Equal(1, noStudioPro.ExitCode);
        Assert.Contains("The Studio Pro process could not be found.", noStudioPro.Out);
    }
}
