/*
 * Tests module packaging and import through create-module-package, module-import,
 * show-module-version and create-solution-package. App builds a source app whose module is renamed
 * Shop and has a Java action on disk. Depend and the Maven repository variable supply managed
 * jars. Package and Entries produce a package and list its contents. Import tests feed a package
 * from one app into another, or back into the source after spoiling the package or a path.
 */
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Zenranix.MelroDex.Tests;

public class ModulesTests
{
    /// <summary>A new app whose module MyFirstModule is renamed to Shop (version 1.2.3, export level as given), with a Java action and its file.</summary>
    private static TestApp App(string level = "Package", string name = "App")
    {
        var app = TestApp.Create(name);
        var module = app.Unit("Projects$Module", "MyFirstModule");
        module["Name"] = "Shop";
        app.Save(module);
        var settings = app.Unit("Projects$ModuleSettings");
        settings["ExportLevel"] = level;
        settings["Version"] = "1.2.3";
        app.Save(settings);
        app.AddDocument("JavaActions$JavaAction", "JA_Pay", module: "Shop");
        app.Write("javasource/Shop/actions/JA_Pay.java");
        return app;
    }

    /// <summary>
    /// Replaces the module's jar dependency list with a single Group:Artifact:Version entry.
    /// </summary>
    private static void Depend(TestApp app, string group, string artifact, string version)
    {
        var settings = app.Unit("Projects$ModuleSettings");
        settings["JarDependencies"] = new JArray(TestApp.Obj("Projects$JarDependency", new JObject { ["GroupId"] = group, ["ArtifactId"] = artifact, ["Version"] = version }));
        app.Save(settings);
    }

    private static string[] Entries(string zip)
    {
        using var archive = ZipFile.OpenRead(zip);
        return archive.Entries.Select(e => e.FullName).ToArray();
    }

    /// <summary>
    /// With -d out, the package lands in out/Shop.mpk under the app directory; extra options are
    /// appended after the fixed arguments.
    /// </summary>
    private static string Package(TestApp app, params string[] options)
    {
        var result = app.Mx(new[] { "create-module-package", app.Mpr, "Shop", "-d", "out" }.Concat(options).ToArray());
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        return Path.Combine(app.Dir, "out", "Shop.mpk");
    }

    [Fact]
    public void CreateModulePackage_CarriesModuleFilesMarkedUserlibsAndManagedJars()
    {
        using var app = App();
        // Only a userlib jar with a marker file naming Shop and RequiredLib belongs to the module.
        // other.jar has no marker and must stay out.
        app.Write("userlib/pay.jar", "userlib/pay.jar.Shop.RequiredLib", "userlib/other.jar");
        Depend(app, "com.example", "money", "2.0");
        var repo = Path.Combine(app.Dir, "m2");
        // Laid out like a Maven repository (group path, artifact, version), so
        // com.example:money:2.0 resolves to money-2.0.jar.
        Directory.CreateDirectory(Path.Combine(repo, "com/example/money/2.0"));
        File.WriteAllText(Path.Combine(repo, "com/example/money/2.0/money-2.0.jar"), "jar");

        // The environment variable points mx at this local repository, and the resolved managed
        // jar lands under vendorlib in the package.
        var result = Mx.RunWith(app.Dir, "ZENRANIX_MAVEN_REPO", repo, "create-module-package", app.Mpr, "Shop", "-d", "out", "-l");

        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        var entries = Entries(Path.Combine(app.Dir, "out", "Shop.mpk"));
        Assert.Contains("javasource/Shop/actions/JA_Pay.java", entries);
        Assert.Contains("userlib/pay.jar", entries);
        Assert.Contains("vendorlib/money-2.0.jar", entries);
        Assert.DoesNotContain("userlib/other.jar", entries);
        using var archive = ZipFile.OpenRead(Path.Combine(app.Dir, "out", "Shop.mpk"));
        var xml = new StreamReader(archive.GetEntry("package.xml")!.Open()).ReadToEnd();
        // package.xml carries the module name and the version set by App.
        Assert.Contains("<modelerModule name=\"Shop\" version=\"1.2.3\"", xml);
    }

    [Fact]
    public void CreateModulePackage_WithPublicApiLevel_WritesMxmodule()
    {
        using var app = App("PublicAPI");
        // Without -d, the output goes into the app directory, and the PublicAPI level yields a
        // .mxmodule file rather than an .mpk.
        Assert.Equal(0, app.Mx("create-module-package", app.Mpr, "Shop").ExitCode);
        Assert.True(File.Exists(Path.Combine(app.Dir, "Shop.mxmodule")));
    }

    [Fact]
    public void CreateModulePackage_UnknownModule_Exits3()
    {
        using var app = App();
        var result = app.Mx("create-module-package", app.Mpr, "Nope");
        Assert.Equal(3, result.ExitCode);
        Assert.Contains("Invalid module name specified 'Nope'", result.Out);
    }

    [Fact]
    public void CreateModulePackage_UnresolvableManagedJar_ExitsWithSynchronizationMessage()
    {
        using var app = App();
        Depend(app, "com.example", "missing", "1.0");
        // The repository directory is never created, so the dependency cannot be resolved; the
        // message names its coordinates.
        var result = Mx.RunWith(app.Dir, "ZENRANIX_MAVEN_REPO", Path.Combine(app.Dir, "m2"), "create-module-package", app.Mpr, "Shop");
        Assert.Equal(1, result.ExitCode);
        Assert.Contains("dependency synchronization", result.Out);
        Assert.Contains("com.example:missing:1.0", result.Out);
    }

    [Fact]
    public void CreateModulePackage_ErrorInModule_StopsExport()
    {
        using var app = App();
        // A second JA_Pay in Shop creates a duplicate name, which is an error inside the module.
        app.AddDocument("JavaActions$JavaAction", "JA_Pay", module: "Shop");
        // The run uses -m and expects the module's error to stop the export: exit code 1 and no
        // package in the app directory.
        var result = app.Mx("create-module-package", app.Mpr, "Shop", "-m");
        Assert.Equal(1, result.ExitCode);
        Assert.Contains("ERROR: The module contains errors", result.Out);
        Assert.False(File.Exists(Path.Combine(app.Dir, "Shop.mpk")));
    }

    [Fact]
    public void CreateModulePackage_UsageOfOtherModule_Warns()
    {
        using var app = App();
        app.AddModule("Admin");
        // The microflow lives in Shop but allows a role of module Admin. The package run reports
        // this as a use of another module but still exports.
        app.AddDocument("Microflows$Microflow", "ACT_Pay", new JObject { ["AllowedModuleRoles"] = new JArray("Admin.Manager") }, "Shop");
        var result = app.Mx("create-module-package", app.Mpr, "Shop", "-m");
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        Assert.Contains("WARNING: The module uses other modules", result.Out);
        Assert.Contains("Microflow 'ACT_Pay' uses 'Admin.Manager'", result.Out);
    }

    [Fact]
    public void ModuleImport_AddsModuleAndFiles_AndRefusesItAgain()
    {
        using var source = App();
        var mpk = Package(source, "-m");
        using var target = TestApp.Create("Target");

        var result = target.Mx("module-import", mpk, target.Mpr);

        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        Assert.Contains("1.2.3", target.Mx("show-module-version", target.Mpr, "Shop").Out);
        Assert.Contains("\"Shop\"", target.Mx("dump-mpr", target.Mpr, "--module-names", "Shop").Out);
        Assert.True(File.Exists(Path.Combine(target.Dir, "javasource/Shop/actions/JA_Pay.java")));
        // Importing the same package again is refused because Shop is now present.
        var again = target.Mx("module-import", mpk, target.Mpr);
        Assert.Contains("Module 'Shop' already exist in the app.", again.Out);
        // 303 does not fit in a byte, so outside Windows the caller sees 303 & 255 = 47; Mx.Code
        // gives the value expected on each platform.
        Assert.Equal(Mx.Code(303), again.ExitCode);
    }

    [Theory]
    [InlineData("mxmodule", 111)]
    [InlineData("zip", 111)]
    [InlineData("missing-mpk", 119)]
    [InlineData("missing-mpr", 129)]
    [InlineData("other-name", 114)]
    [InlineData("theme", 112)]
    public void ModuleImport_RefusesBadInput(string mistake, int exitCode)
    {
        // Every case imports back into the source app, which already holds Shop. So each expected
        // code is reported in place of the already-exists refusal, 303.
        using var source = App();
        // For the theme case, Shop is marked as a theme module before packaging.
        if (mistake == "theme")
        {
            var module = source.Unit("Projects$Module", "Shop");
            module["IsThemeModule"] = true;
            source.Save(module);
        }
        var mpk = Package(source, "-m");
        var mpr = mistake == "missing-mpr" ? Path.Combine(source.Dir, "none.mpr") : source.Mpr;
        if (mistake is "mxmodule" or "zip")
            File.Copy(mpk, mpk = Path.ChangeExtension(mpk, mistake));
        if (mistake == "missing-mpk")
            mpk = Path.Combine(source.Dir, "none.mpk");
        if (mistake == "other-name")
        {
            // Rewrites package.xml so that the module name it states no longer matches the
            // packaged module.
            using var archive = ZipFile.Open(mpk, ZipArchiveMode.Update);
            var entry = archive.GetEntry("package.xml")!;
            string xml;
            using (var reader = new StreamReader(entry.Open()))
                xml = reader.ReadToEnd();
            entry.Delete();
            // Both using declarations end with the block. The writer is disposed first, then the
            // archive, which writes the changed zip.
            using var writer = new StreamWriter(archive.CreateEntry("package.xml").Open());
            writer.Write(xml.Replace("name=\"Shop\"", "name=\"Other\""));
        }
        Assert.Equal(exitCode, source.Mx("module-import", mpk, mpr).ExitCode);
    }

    [Fact]
    public void CreateSolutionPackage_CarriesProtectedModuleAsAddOnPackage()
    {
        using var app = App("Protected");
        app.Write("resources/readme.txt");

        var result = app.Mx("create-solution-package", app.Mpr, "-d", "out");

        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        // With the Protected level, the module travels as modules/Shop.mxmodule and its Java
        // source is not included as a loose file, while app resources are.
        var entries = Entries(Path.Combine(app.Dir, "out", "App.mxsolution"));
        Assert.Contains("modules/Shop.mxmodule", entries);
        Assert.Contains("resources/readme.txt", entries);
        Assert.DoesNotContain("javasource/Shop/actions/JA_Pay.java", entries);

        // Removing the Java action's file leaves the protected module without its source. The run
        // then fails with exit code 4 and writes no solution file.
        File.Delete(Path.Combine(app.Dir, "javasource/Shop/actions/JA_Pay.java"));
        result = app.Mx("create-solution-package", app.Mpr, "-d", "missing");
        Assert.Equal(4, result.ExitCode);
        Assert.Contains("missing their source files", result.Out);
        Assert.False(File.Exists(Path.Combine(app.Dir, "missing", "App.mxsolution")));
    }
}
