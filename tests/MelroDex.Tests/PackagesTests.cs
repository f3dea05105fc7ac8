/*
 * Exercises the app-level verbs: creating apps, reading versions, switching between the two mpr
 * storage formats, analysis, packaging and conversion. Most tests build an app with
 * TestApp.Create, change its metadata directly through MprFile and run mx in the app directory.
 * They then compare metadata, dumps or zip entries. OldPackage builds an older V1 package as input
 * for the convert tests. Dump renders every unit as text so that two states of an app can be
 * compared.
 */
using System.IO.Compression;
using Xunit;
using Zenranix.Modeler.Storage;

namespace Zenranix.MelroDex.Tests;

/// <summary>create-project, show-version, apply-mpr-format-v1/-v2, analyze-mpr, convert and create-project-package.</summary>
public class PackagesTests
{
    /// <summary>
    /// The version that analyze-mpr is expected to print and that every conversion is expected to
    /// reach.
    /// </summary>
    private const string Current = "10.24.0.77155";

    [Fact]
    public void CreateProjectMakesABlankAppInV2OrV1WithTheGivenSettings()
    {
        using var v2 = TestApp.Create();
        Assert.Equal(DatabaseFormat.V2, MprFile.ReadMetadata(v2.Mpr).FormatVersion);
        // The V2 format keeps units in an mprcontents directory beside the mpr; the V1 app below
        // has none.
        Assert.True(Directory.Exists(Path.Combine(v2.Dir, "mprcontents")));
        Assert.Equal("Source", (string)v2.Unit("Projects$ModuleSettings")["ExportLevel"]);
        Assert.NotNull(v2.Unit("Projects$Module", "MyFirstModule"));

        // A fresh GUID is a valid app ID, unlike the "nope" used in the rejection cases.
        var appId = Guid.NewGuid().ToString();
        // Extra arguments pass through to create-project: V1 storage, a language code and an app
        // ID, each checked in the created units.
        using var v1 = TestApp.Create("Other", "--use-mpr-format-v1", "--language-code", "nl_NL", "--sprintr-app-id", appId);
        Assert.Equal(DatabaseFormat.V1, MprFile.ReadMetadata(v1.Mpr).FormatVersion);
        Assert.False(Directory.Exists(Path.Combine(v1.Dir, "mprcontents")));
        Assert.Equal(appId, (string)v1.Unit("Projects$Project")["SprintrProjectId"]);
        // The settings unit is printed without formatting so that the property and its value
        // appear as one compact string.
        Assert.Contains("\"DefaultLanguageCode\":\"nl_NL\"", v1.Unit("Settings$ProjectSettings").ToString(Newtonsoft.Json.Formatting.None));
    }

    [Theory]
    [InlineData("missing.mpk", "doesn't exist")]
    [InlineData("--sprintr-app-id=nope", "Please specify a valid app ID.")]
    [InlineData("--language-code=xx_YY", "Please specify a valid language code")]
    public void CreateProjectRejectsBadInput(string arg, string message)
    {
        // Each bad argument is enough on its own; exit code 2 and the usage text mark it as an
        // option error.
        var (exitCode, output, _) = Mx.Run(Path.GetTempPath(), "create-project", arg);

        Assert.Equal(2, exitCode);
        Assert.Contains(message, output);
        Assert.Contains("Usage: mx create-project", output);
    }

    [Fact]
    public void ShowVersionPrintsTheProductVersion()
    {
        using var app = TestApp.Create();
        // The version is set directly in the mpr metadata, and show-version must print exactly
        // that value.
        MprFile.SetProductVersion(app.Mpr, "9.24.0.1");

        var (exitCode, output, _) = app.Mx("show-version", app.Mpr);

        Assert.Equal(0, exitCode);
        Assert.Equal("9.24.0.1", output.Trim());
    }

    [Fact]
    public void ApplyMprFormatSwitchesStorageAndKeepsEveryUnit()
    {
        using var app = TestApp.Create();
        var module = app.Unit("Projects$Module", "MyFirstModule");
        // A string that looks like a date with a time-zone offset. The last assertion shows that
        // the dump keeps it verbatim, so the round trips would expose any reformatting.
        module["Documentation"] = "2024-03-05T10:00:00+05:30";
        app.Save(module);
        // The dump taken before any switch is the reference that both round trips must match unit
        // for unit.
        var before = Dump(app);

        Assert.Equal(0, app.Mx("apply-mpr-format-v1", app.Mpr).ExitCode);
        Assert.Equal(DatabaseFormat.V1, MprFile.ReadMetadata(app.Mpr).FormatVersion);
        // Switching to V1 removes the mprcontents directory.
        Assert.False(Directory.Exists(Path.Combine(app.Dir, "mprcontents")));
        Assert.Equal(before, Dump(app));

        Assert.Equal(0, app.Mx("apply-mpr-format-v2", app.Mpr).ExitCode);
        Assert.Equal(DatabaseFormat.V2, MprFile.ReadMetadata(app.Mpr).FormatVersion);
        Assert.Equal(before, Dump(app));
        Assert.Contains("\"Documentation\":\"2024-03-05T10:00:00+05:30\"", before);
    }

    [Fact]
    public void AnalyzeMprReportsUnitsAndBigStrings()
    {
        using var app = TestApp.Create();
        var module = app.Unit("Projects$Module", "MyFirstModule");
        // 5000 characters exceed the string threshold of 100, so the Documentation property is
        // listed as 5,000 bytes.
        module["Documentation"] = new string('x', 5000);
        app.Save(module);

        var (exitCode, output, _) = app.Mx("analyze-mpr", app.Mpr, "--big-string-threshold", "100", "--big-blob-threshold", "4000");

        Assert.Equal(0, exitCode);
        Assert.Contains($"Zenranix version: {Current}", output);
        // Seven is the unit count the test expects from a freshly created app.
        Assert.Contains("Number of units: 7", output);
        Assert.Matches(@"Projects\$Module\.Documentation \|\s+5,000 bytes", output);
        Assert.Matches(@"Projects\$Module MyFirstModule \|", output);
    }

    [Fact]
    public void CreateProjectPackageWritesAnAppPackageThatServesAsATemplate()
    {
        using var app = TestApp.Create();
        // Files from four folders, to see which ones the package keeps, renames or leaves out.
        app.Write("javasource/MyFirstModule/actions/A.java", "widgets/W.mpk", "vendorlib/v.jar", "deployment/data/snapshot.zip");

        var (exitCode, output, _) = app.Mx("create-project-package", app.Mpr, "-s", "-d", "out");

        Assert.True(exitCode == 0, output);
        var mpk = Path.Combine(app.Dir, "out", "App.mpk");
        using (var zip = ZipFile.OpenRead(mpk))
        {
            var names = zip.Entries.Select(e => e.FullName).ToList();
            Assert.Contains("package.xml", names);
            Assert.Contains("App.mpr", names);
            Assert.Contains("javasource/MyFirstModule/actions/A.java", names);
            Assert.Contains("widgets/W.mpk", names);
            // deployment/data/snapshot.zip is stored at the package root as data-snapshot.zip, and
            // vendorlib is left out.
            Assert.Contains("data-snapshot.zip", names);
            Assert.Contains(names, n => n.StartsWith("mprcontents/"));
            Assert.DoesNotContain("vendorlib/v.jar", names);
        }

        // Creating an app from the package: the project gets a new $ID, while the module keeps the
        // $ID from the template.
        using var copy = TestApp.Create("Copy", mpk);
        Assert.True(File.Exists(Path.Combine(copy.Dir, "javasource/MyFirstModule/actions/A.java")));
        Assert.NotEqual((string)app.Unit("Projects$Project")["$ID"], (string)copy.Unit("Projects$Project")["$ID"]);
        Assert.Equal((string)app.Unit("Projects$Module")["$ID"], (string)copy.Unit("Projects$Module")["$ID"]);
    }

    [Fact]
    public void CreateProjectPackageRejectsAWrongProjectFile()
    {
        using var app = TestApp.Create();

        // A path to an mpr file that does not exist gives exit code 1.
        Assert.Equal(1, app.Mx("create-project-package", Path.Combine(app.Dir, "Nope.mpr")).ExitCode);
    }

    [Fact]
    public void ConvertInPlaceBringsAnOlderAppToTheCurrentVersion()
    {
        using var app = TestApp.Create();
        MprFile.SetProductVersion(app.Mpr, "9.24.0.1");

        var (exitCode, output, _) = app.Mx("convert", "-p", app.Dir);

        Assert.True(exitCode == 0, output);
        Assert.Contains("The project contains 0 errors", output);
        // In-place conversion changes both the version and the storage format, to Current and V2.
        Assert.Equal(new Metadata { ProductVersion = Current, FormatVersion = DatabaseFormat.V2 }, MprFile.ReadMetadata(app.Mpr));
    }

    [Theory]
    [InlineData("none", "There are no mpr files")]
    [InlineData("several", "more than one mpr file")]
    [InlineData("8.0.0.1", "The version '8.0.0.1' of the mpr file is not supported.")]
    public void ConvertInPlaceFailsOnTheWrongApp(string kind, string message)
    {
        using var app = TestApp.Create();
        // "none" deletes the mpr, "several" adds a second mpr beside it, and any other value is
        // used as the product version.
        if (kind == "none")
            File.Delete(app.Mpr);
        else if (kind == "several")
            File.Copy(app.Mpr, Path.Combine(app.Dir, "Second.mpr"));
        else
            MprFile.SetProductVersion(app.Mpr, kind);

        var (exitCode, output, _) = app.Mx("convert", "-p", app.Dir);

        // All three failures give exit code 3 with the common "Conversion failed" prefix.
        Assert.Equal(3, exitCode);
        Assert.Contains("Conversion failed: ", output);
        Assert.Contains(message, output);
    }

    [Fact]
    public void ConvertPackagesWritesConvertedPackages()
    {
        using var app = TestApp.Create("App", "--use-mpr-format-v1");
        // The app is V1, so its mpr alone, without an mprcontents directory, makes a complete
        // package.
        var old = OldPackage(app);
        Directory.CreateDirectory(Path.Combine(app.Dir, "out"));

        // Converts old.mpk into new.mpk. With two inputs followed by a directory, each input is
        // converted into that directory under its own name, so out/old.mpk appears.
        var (exitCode, output, _) = app.Mx("convert", "-s", old, "new.mpk");
        Assert.True(exitCode == 0, output);
        Assert.Equal(0, app.Mx("convert", old, old, "out").ExitCode);
        Assert.True(File.Exists(Path.Combine(app.Dir, "out", "old.mpk")));

        // The converted package serves as a template: the created app reports Current and still
        // carries the userlib jar.
        using var converted = TestApp.Create("Converted", Path.Combine(app.Dir, "new.mpk"));
        Assert.Equal(Current, converted.Mx("show-version", converted.Mpr).Out.Trim());
        Assert.True(File.Exists(Path.Combine(converted.Dir, "userlib", "u.jar")));
    }

    [Theory]
    [InlineData("App.mpr", "new.mpk", "is not an mpk file")]
    [InlineData("old.mpk", "old.mpk", "cannot be the same as the output")]
    [InlineData("old.mpk", "App.mpr", "already exists")]
    [InlineData("old.mpk old.mpk", "nofolder", "The output must be a directory")]
    public void ConvertPackagesChecksInputsAndOutput(string inputs, string output, string message)
    {
        using var app = TestApp.Create("App", "--use-mpr-format-v1");
        OldPackage(app);

        // The inputs string can hold several space-separated paths, and the collection expression
        // spreads them between the verb and the output.
        var result = app.Mx(["convert", .. inputs.Split(' '), output]);

        Assert.Equal(3, result.ExitCode);
        Assert.Contains("Conversion failed: ", result.Out);
        Assert.Contains(message, result.Out);
    }

    [Fact]
    public void ConvertPackageThatFailsLeavesNoTemporaryFiles()
    {
        using var app = TestApp.Create();
        // The package holds only an empty package.xml and no mpr, so the conversion must fail.
        using (var zip = ZipFile.Open(Path.Combine(app.Dir, "empty.mpk"), ZipArchiveMode.Create))
            zip.CreateEntry("package.xml");
        var temp = Directory.CreateTempSubdirectory("mx-temp-").FullName;

        // On Linux and macOS, .NET takes the temporary path from TMPDIR. So mx's temporary
        // directories go into this fresh directory, which must be empty after the failure.
        var (exitCode, output, _) = Mx.RunWith(app.Dir, "TMPDIR", temp, "convert", "empty.mpk", "new.mpk");

        Assert.Equal(3, exitCode);
        Assert.Contains("There are no mpr files", output);
        Assert.Empty(Directory.GetDirectories(temp));
        Directory.Delete(temp, true);
    }

    [Theory]
    [InlineData("No input or output specified.", "convert", "only.mpk")]
    [InlineData("No app directory specified for in-place conversion.", "convert", "-p")]
    [InlineData("only a single app directory", "convert", "-p", "a", "b")]
    public void ConvertOptionErrorsPrintUsage(string message, params string[] args)
    {
        // These cases need no app; exit code 2 and the usage text mark them as option errors.
        var (exitCode, output, _) = Mx.Run(Path.GetTempPath(), args);

        Assert.Equal(2, exitCode);
        Assert.Contains(message, output);
        Assert.Contains("Usage: mx convert", output);
    }

    /// <summary>
    /// Orders units by UnitID and writes one line per unit with its ID, container, containment name
    /// and compact contents. Two dumps are therefore equal only when every unit matches, whatever
    /// the storage order.
    /// </summary>
    private static string Dump(TestApp app) =>
        string.Join("\n", app.Units().OrderBy(u => u.UnitID).Select(u => $"{u.UnitID} {u.ContainerID} {u.ContainmentName} {u.Contents.ToString(Newtonsoft.Json.Formatting.None)}"));

    /// <summary>Zips the (V1) app at an older version as old.mpk, carrying userlib/u.jar.</summary>
    private static string OldPackage(TestApp app)
    {
        // Set before zipping, so the package holds an mpr at a version older than Current.
        MprFile.SetProductVersion(app.Mpr, "9.24.0.1");
        app.Write("userlib/u.jar");
        var path = Path.Combine(app.Dir, "old.mpk");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        zip.CreateEntryFromFile(app.Mpr, "App.mpr");
        zip.CreateEntryFromFile(Path.Combine(app.Dir, "userlib/u.jar"), "userlib/u.jar");
        // package.xml names the project file and lists the extra userlib file.
        using (var xml = new StreamWriter(zip.CreateEntry("package.xml").Open()))
            xml.Write("<package><modelerProject name=\"App\" version=\"9.24.0.1\" projectFile=\"App.mpr\"><files><file path=\"userlib/u.jar\"/></files></modelerProject></package>");
        return path;
    }
}
