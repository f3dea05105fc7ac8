/*
 * Runs the mx check verb against small apps built through TestApp and reads back its exit code,
 * console text and JSON report. Each test builds its own app and adds documents that cause
 * specific findings. It then calls check with different option sets. The exit code works as a bit
 * set: 1 for errors, 2 for warnings, 4 for deprecations and 8 for recommendations. Warnings and
 * deprecations count only when -w or -d asks for them.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Zenranix.MelroDex.Tests;

public class CheckTests
{
    /// <summary>
    /// Gives every added document an AllowedModuleRoles array. Calling it with no roles leaves the
    /// array empty, and that is how the pages here draw the CW0001 warning.
    /// </summary>
    private static JObject AddDocument(TestApp app, string type, string name, params string[] roles) =>
        app.AddDocument(type, name, new JObject { ["AllowedModuleRoles"] = new JArray(roles) });

    [Fact]
    public void NewAppHasNoIssues()
    {
        using var app = TestApp.Create();

        // -w and -d bring in warnings and deprecations, so exit code 0 here means no finding of
        // any kind.
        var (exitCode, output, _) = app.Mx("check", "App.mpr", "-w", "-d");

        Assert.Equal(0, exitCode);
        Assert.Contains("The app contains: 0 errors, 0 warnings, 0 deprecations.", output);
    }

    [Fact]
    public void ExitCodeCombinesTheFlagsOfWhatIsIncluded()
    {
        using var app = TestApp.Create();
        // Adding ACT_Save twice creates a duplicate name. It is reported once as CE0001, with both
        // documents as its locations.
        AddDocument(app, "Microflows$Microflow", "ACT_Save", "MyFirstModule.User");
        AddDocument(app, "Microflows$Microflow", "ACT_Save", "MyFirstModule.User");
        var page = AddDocument(app, "Pages$Page", "Home");
        // The widget sets only min, while the package declared below defines both min and max; the
        // test expects CE0463 at the widget's path for this.
        page["Widgets"] = new JArray(TestApp.Widget("slider1", "com.example.Slider", "min"));
        app.Save(page);
        app.WidgetPackage("Slider", new[] { "min", "max" });
        // The Java11 setting is the one remaining change, and it stands behind the CD0001
        // deprecation.
        app.EditSettings("Settings$RuntimeSettings", r => r["JavaVersion"] = "Java11");

        // Errors alone give 1. Adding -w gives 1|2 = 3 and adding -d gives 1|4 = 5, so each kind
        // sets its own bit rather than adding a count.
        Assert.Equal(1, app.Mx("check", "App.mpr").ExitCode);
        Assert.Equal(3, app.Mx("check", "App.mpr", "-w").ExitCode);
        Assert.Equal(5, app.Mx("check", "App.mpr", "-d").ExitCode);
        var (exitCode, output, _) = app.Mx("check", "App.mpr", "-w", "-d", "-b");

        // -b adds no bit because no recommendation is found, so the result stays 1|2|4 = 7; the
        // final assertion confirms that the recommender section is absent.
        Assert.Equal(7, exitCode);
        // Finding lines are the ones that begin with a bracketed severity. They come errors first,
        // then warnings, then deprecations.
        var lines = output.Split('\n').Where(l => l.StartsWith('[')).ToArray();
        Assert.Equal(4, lines.Length);
        Assert.StartsWith("[error] [CE0001] ", lines[0]);
        Assert.EndsWith("at MyFirstModule.ACT_Save, MyFirstModule.ACT_Save", lines[0].TrimEnd());
        Assert.StartsWith("[error] [CE0463] ", lines[1]);
        Assert.EndsWith("at MyFirstModule.Home.slider1", lines[1].TrimEnd());
        Assert.StartsWith("[warning] [CW0001] ", lines[2]);
        Assert.StartsWith("[deprecation] [CD0001] ", lines[3]);
        Assert.Contains("The app contains: 2 errors, 1 warnings, 1 deprecations.", output);
        Assert.DoesNotContain("Best Practice Recommender", output);
    }

    [Fact]
    public void SuppressionFileSilencesItsWarning()
    {
        using var app = TestApp.Create();
        var page = AddDocument(app, "Pages$Page", "Home");
        // The suppression file is a JSON array of rules. This rule pairs the warning code with the
        // page's $ID, so it matches only that page's CW0001.
        File.WriteAllText(Path.Combine(app.Dir, "rules.json"), new JArray(new JObject { ["ErrorCode"] = "CW0001", ["DocumentId"] = (string)page["$ID"] }).ToString());

        Assert.Equal(2, app.Mx("check", "App.mpr", "-w").ExitCode);
        // The rules file is passed as a further positional argument. The suppressed warning no
        // longer sets bit 2, but the summary still counts it as suppressed.
        var (exitCode, output, _) = app.Mx("check", "App.mpr", "-w", "rules.json");

        Assert.Equal(0, exitCode);
        Assert.Contains("The app contains: 0 errors, 0 warnings. 1 warnings were suppressed.", output);
    }

    [Fact]
    public void JsonOutputHoldsTheResult()
    {
        using var app = TestApp.Create();
        AddDocument(app, "Pages$Page", "Home");
        AddDocument(app, "Pages$Page", "Home", "MyFirstModule.User");

        // -j writes the report to out.json in the app directory, where mx runs. The exit code
        // still reflects both the duplicate-name error and the page warning: 1|2 = 3.
        var (exitCode, output, _) = app.Mx("check", "App.mpr", "-w", "-j", "out.json");

        Assert.Equal(3, exitCode);
        Assert.Contains("Output JSON summary to out.json", output);
        var json = JObject.Parse(File.ReadAllText(Path.Combine(app.Dir, "out.json")));
        Assert.Equal(1, (int)json["serialization_version"]);
        Assert.Equal("CE0001", (string)json["errors"]![0]!["code"]);
        Assert.Equal(2, json["errors"]![0]!["locations"]!.Count());
        Assert.Equal("CW0001", (string)json["warnings"]![0]!["code"]);
        // total-problems counts findings, not locations: the duplicate error has two locations,
        // yet the total is 2 (one error, one warning).
        Assert.Equal(2, (int)json["total-problems"]);
        // The performance key is absent when -p is not given.
        Assert.Null(json["performance"]);
    }

    [Fact]
    public void PerformanceKeepsOnlyPerformanceRecommendations()
    {
        using var app = TestApp.Create();
        // The microflow with a role draws the auto-fixable MXM001, and the calculated attribute
        // below draws MXP001.
        AddDocument(app, "Microflows$Microflow", "Process", "MyFirstModule.User");
        var domainModel = app.Unit("DomainModels$DomainModel");
        domainModel["Entities"] = new JArray(TestApp.Obj("DomainModels$Entity", new JObject
        {
            ["Name"] = "Order", ["Attributes"] = new JArray(TestApp.Obj("DomainModels$Attribute", new JObject { ["Name"] = "Total", ["Value"] = "Calculated" }))
        }));
        app.Save(domainModel);

        var performance = app.Mx("check", "App.mpr", "-p");
        var all = app.Mx("check", "App.mpr", "-b");

        // Both runs find only recommendations, so each exit code is the single bit 8.
        Assert.Equal(8, performance.ExitCode);
        Assert.Contains("Best Practice MXP001 at MyFirstModule.DomainModel.Order.Total", performance.Out);
        Assert.DoesNotContain("MXM001", performance.Out);
        Assert.Equal(8, all.ExitCode);
        Assert.Contains("Best Practice MXM001 at MyFirstModule.Process [can auto fix]", all.Out);
        // One of the two recommendations can be fixed automatically, which gives 50%.
        Assert.Contains("Total 2 recommendations, of which 50% are auto-fixable", all.Out);
    }

    [Fact]
    public void PerformanceAndBestPracticeAreMutuallyExclusive()
    {
        using var app = TestApp.Create();

        // The conflict message appears on the error stream; the exit code only has to be nonzero.
        var (exitCode, _, error) = app.Mx("check", "App.mpr", "-p", "-b");

        Assert.NotEqual(0, exitCode);
        Assert.Contains("The options --performance and --best-practice are mutually exclusive.", error);
    }
}
