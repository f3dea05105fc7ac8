/*
 * Tests export and import of page texts by the translate command in xlsx and po formats, and its
 * argument checks. CreateApp adds nl_NL to the language settings and a Home page whose title has
 * only an en_US text and whose button caption also has nl_NL. Text builds a Texts$Text with one
 * translation per language code, and Translation reads a language's text back from the saved page.
 * The tests export, edit the exported file, import it again, then read the units to see which
 * translations changed.
 */
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Zenranix.MelroDex.Tests;

public class TranslateTests
{
    // An app with a second language (nl_NL) and a page: title "Home", a button captioned "Save" (nl_NL "Opslaan").
    private static TestApp CreateApp(out JObject page)
    {
        var app = TestApp.Create();
        // The new language goes into the Languages array of the project's language settings part.
        app.EditSettings("Settings$LanguageSettings", l => ((JArray)l["Languages"]).Add(TestApp.Obj("Texts$Language", new JObject { ["Code"] = "nl_NL" })));
        // The page is returned through out so that tests can build references from the $ID of the
        // title and caption texts.
        page = app.AddDocument("Pages$Page", "Home", new JObject
        {
            ["Title"] = Text(("en_US", "Home")),
            ["Widgets"] = new JArray(TestApp.Obj("Pages$ActionButton", new JObject { ["Name"] = "saveButton", ["Caption"] = Text(("en_US", "Save"), ("nl_NL", "Opslaan")) }))
        });
        return app;
    }

    private static JObject Text(params (string Code, string Text)[] translations) => TestApp.Obj("Texts$Text", new JObject
    {
        ["Translations"] = new JArray(translations.Select(t => TestApp.Obj("Texts$Translation", new JObject { ["LanguageCode"] = t.Code, ["Text"] = t.Text })))
    });

    private static string Translation(TestApp app, string property, string code)
    {
        var page = app.Unit("Pages$Page", "Home");
        // Any property other than "Title" reads the caption of the page's first widget.
        var text = property == "Title" ? page["Title"] : page["Widgets"]![0]!["Caption"];
        // Returns null when no translation has the code, through FirstOrDefault and ?.
        return (string)text!["Translations"]!.FirstOrDefault(t => (string)t["LanguageCode"] == code)?["Text"];
    }

    [Fact]
    public void XlsxRoundTrip()
    {
        using var app = CreateApp(out var page);
        var result = app.Mx("translate", app.Mpr, app.Dir, "-e", "-t", "xlsx");
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        // The file name comes from the app name "App".
        var file = Path.Combine(app.Dir, "App-translations.xlsx");

        XSSFWorkbook workbook;
        using (var stream = File.OpenRead(file))
            workbook = new XSSFWorkbook(stream);
        var sheet = workbook.GetSheet("App Translations");
        // Holds one reference column, four location columns, the source text in en_US, and one
        // column for the nl_NL language.
        Assert.Equal(new[] { "Zenranix Reference", "Module", "Document", "Path to element", "Element", "Source Text (en_US)", "nl_NL" },
            sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
        // LastRowNum is the zero-based index of the last row, so Range(1, LastRowNum) covers every
        // data row after the header.
        var titleRow = Enumerable.Range(1, sheet.LastRowNum).Select(sheet.GetRow)
            .Single(r => r.GetCell(0).StringCellValue == $"urn:uuid:{page["Title"]!["$ID"]}");
        // After the reference: module, document, an empty path, the element, the source text
        // "Home", and an empty nl_NL cell.
        Assert.Equal(new[] { "MyFirstModule", "Page 'MyFirstModule.Home'", "", "Page 'Home'", "Home", "" },
            titleRow.Cells.Skip(1).Select(c => c.StringCellValue));
        // Cell 6 is the nl_NL column.
        titleRow.GetCell(6).SetCellValue("Thuis");
        using (var stream = File.Create(file))
            workbook.Write(stream, false);

        result = app.Mx("translate", app.Mpr, app.Dir, "-i", "-t", "xlsx");
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        // Only the title's nl_NL cell was filled, so exactly one translation is updated.
        Assert.Contains("Updated 1, and deleted 0 translations.", result.Out);
        Assert.Equal("Thuis", Translation(app, "Title", "nl_NL"));
        // Importing the same file a second time must find nothing to change.
        Assert.Contains("No changes detected", app.Mx("translate", app.Mpr, app.Dir, "-i", "-t", "xlsx").Out);
    }

    [Fact]
    public void PoRoundTripWarnsAboutChangedSourceTexts()
    {
        using var app = CreateApp(out var page);
        var result = app.Mx("translate", app.Mpr, app.Dir, "-e", "-t", "po");
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        // Export writes one po file per language, including the source language.
        Assert.True(File.Exists(Path.Combine(app.Dir, "App-en_US.po")));
        var file = Path.Combine(app.Dir, "App-nl_NL.po");
        var po = File.ReadAllText(file);
        Assert.Contains("\"Language: nl_NL\\n\"", po);
        // An entry holds a comment naming the element, a msgctxt with the urn of the caption
        // text's $ID, the source text as msgid and the translation as msgstr.
        Assert.Contains($"#. [Element ] Action button 'saveButton'\nmsgctxt \"urn:uuid:{page["Widgets"]![0]!["Caption"]!["$ID"]}\"\nmsgid \"Save\"\nmsgstr \"Opslaan\"", po);
        // Changes the caption's translation and fills in the empty title translation.
        File.WriteAllText(file, po.Replace("msgstr \"Opslaan\"", "msgstr \"Bewaar\"").Replace("msgid \"Home\"\nmsgstr \"\"", "msgid \"Home\"\nmsgstr \"Thuis\""));

        // the title's source text changes after the export: its translation is skipped with a warning, unless forced
        var changed = app.Unit("Pages$Page", "Home");
        changed["Title"]!["Translations"]![0]!["Text"] = "Start";
        app.Save(changed);
        result = app.Mx("translate", app.Mpr, app.Dir, "-i", "-t", "po");
        Assert.True(result.ExitCode == 0, result.Out + result.Err);
        // The title's msgid "Home" no longer matches the stored "Start", so a warning names both
        // texts.
        Assert.Contains("Text has changed for key: [Home], is now [Start].", result.Out);
        Assert.Contains("Updated 1, and deleted 0 translations.", result.Out);
        Assert.Equal("Bewaar", Translation(app, "Caption", "nl_NL"));
        // The title translation stays missing, and only the caption is counted as updated.
        Assert.Null(Translation(app, "Title", "nl_NL"));

        // With -f the changed source text is ignored and the title translation is written.
        Assert.Contains("Updated 1, and deleted 0 translations.", app.Mx("translate", app.Mpr, app.Dir, "-i", "-t", "po", "-f").Out);
        Assert.Equal("Thuis", Translation(app, "Title", "nl_NL"));
        result = app.Mx("translate", app.Mpr, app.Dir, "-e", "-t", "po");
        // Exporting again without force finds the po files already there and fails with 200.
        Assert.Equal(200, result.ExitCode);
        Assert.Contains("exists, use force option to overwrite", result.Err);
    }

    [Fact]
    public void PoParseErrorsAreReported()
    {
        using var app = CreateApp(out _);
        File.WriteAllText(Path.Combine(app.Dir, "App-nl_NL.po"), "msgid \"Save\nmsgstr \"Bewaar\"\n");
        var result = app.Mx("translate", app.Mpr, app.Dir, "-i", "-t", "po");
        Assert.Equal(100, result.ExitCode);
        Assert.Contains("Line 1:", result.Err);

        // This file parses, but it has no Language header, so it is rejected as an empty language.
        File.WriteAllText(Path.Combine(app.Dir, "App-nl_NL.po"), "msgid \"Save\"\nmsgstr \"Bewaar\"\n");
        result = app.Mx("translate", app.Mpr, app.Dir, "-i", "-t", "po");
        Assert.Equal(100, result.ExitCode);
        Assert.Contains("contains different language: ''", result.Err);
    }

    /// <summary>
    /// MPR and DIR are replaced by the app's paths in the test body, because attribute values must
    /// be constants.
    /// </summary>
    [Theory]
    [InlineData(30, "Please specify import or export.", "MPR", "DIR")]
    [InlineData(30, "Both import and export are specified", "MPR", "DIR", "-i", "-e")]
    [InlineData(100, "Mpr file", "DIR/Other.mpr", "DIR", "-e")]
    [InlineData(100, "Translation output / input path", "MPR", "DIR/missing", "-e")]
    [InlineData(100, "Unsupported format: csv.", "MPR", "DIR", "-e", "-t", "csv")]
    [InlineData(30, "not supported: xx_XX", "MPR", "DIR", "-e", "-s", "xx_XX")]
    [InlineData(30, "not a part of the project: de_DE", "MPR", "DIR", "-e", "-s", "de_DE")]
    public void InvalidArgumentsAreRejected(int exitCode, string message, params string[] args)
    {
        using var app = TestApp.Create();
        // Each argument is searched for MPR and DIR; for example "DIR/missing" becomes a folder
        // inside the app's folder that does not exist.
        var result = app.Mx(new[] { "translate" }.Concat(args.Select(a => a.Replace("MPR", app.Mpr).Replace("DIR", app.Dir))).ToArray());
        Assert.Equal(exitCode, result.ExitCode);
        Assert.Contains(message, result.Err);
    }
}
