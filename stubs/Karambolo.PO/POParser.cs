// Replacement for the Karambolo.PO package, which no registry here serves: the PO reader
// (only what mx's PO translation importer uses; plural entries are reported as unsupported).
using System.Text;

namespace Karambolo.PO;

public class POStringDecodingOptions
{
    /// <summary>Keep <c>\n</c> in msgid and msgctxt as is instead of turning it into the platform's line break.</summary>
    public bool KeepKeyStringsPlatformIndependent { get; set; }

    /// <summary>Keep <c>\n</c> in msgstr as is instead of turning it into the platform's line break.</summary>
    public bool KeepTranslationStringsPlatformIndependent { get; set; }
}

public class POParserSettings
{
    /// <summary>Leave <c>#.</c> comments out of the parsed entries.</summary>
    public bool SkipComments { get; set; }

    public POStringDecodingOptions StringDecodingOptions { get; set; } = new();
}

/// <summary>A problem in the PO file that made it unreadable, at a line (1-based).</summary>
public class PODiagnostic
{
    private readonly string message;

    public PODiagnostic(int line, string message)
    {
        Line = line;
        this.message = message;
    }

    public int Line { get; }

    public override string ToString() => $"Line {Line}: {message}";
}

public class POParseResult
{
    public POParseResult(POCatalog catalog, IReadOnlyList<PODiagnostic> diagnostics)
    {
        Catalog = catalog;
        Diagnostics = diagnostics;
    }

    /// <summary>The entries that could be read (all of them when <see cref="Success"/>).</summary>
    public POCatalog Catalog { get; }

    public IReadOnlyList<PODiagnostic> Diagnostics { get; }

    public bool Success => Diagnostics.Count == 0;
}

/// <summary>Reads PO files: comments, msgctxt, msgid, msgstr, "" continuation lines, C escapes and the header entry.</summary>
public class POParser
{
    private readonly POParserSettings settings;

    public POParser(POParserSettings settings)
    {
        this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    /// <summary>
    /// Reads the file as UTF-8 (or as its byte order mark says); when the header names another charset,
    /// reads it again in that charset.
    /// </summary>
    public POParseResult Parse(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var bytes = buffer.ToArray();

        var diagnostics = new List<PODiagnostic>();
        var catalog = Read(Decode(bytes, Encoding.UTF8), diagnostics);
        if (catalog.Encoding != null && diagnostics.Count == 0)
        {
            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding(catalog.Encoding);
            }
            catch (ArgumentException)
            {
                diagnostics.Add(new PODiagnostic(1, $"The header names an unsupported charset '{catalog.Encoding}'."));
                return new POParseResult(catalog, diagnostics);
            }

            if (encoding.CodePage != Encoding.UTF8.CodePage)
                catalog = Read(Decode(bytes, encoding), diagnostics);
        }

        return new POParseResult(catalog, diagnostics.OrderBy(d => d.Line).ToList());
    }

    private static string Decode(byte[] bytes, Encoding encoding)
    {
        using var reader = new StreamReader(new MemoryStream(bytes), encoding, detectEncodingFromByteOrderMarks: true);
        return reader.ReadToEnd();
    }

    private POCatalog Read(string text, List<PODiagnostic> diagnostics)
    {
        var catalog = new POCatalog();
        var entry = new EntryBuilder();
        StringBuilder continued = null; // the string that a line starting with " continues
        var headerRead = false;

        void Error(int line, string message) => diagnostics.Add(new PODiagnostic(line, message));

        void Finish()
        {
            // a broken entry's errors are reported already
            if (!entry.Broken && entry.Id != null && entry.Translation != null)
                headerRead |= AddEntry(catalog, entry, headerRead, Error);
            else if (!entry.Broken && entry.Id != null)
                Error(entry.StartLine, "The entry has a msgid but no msgstr.");
            else if (!entry.Broken && entry.Context != null)
                Error(entry.StartLine, "The entry has no msgid.");
            entry = new EntryBuilder();
            continued = null;
        }

        using var reader = new StringReader(text);
        var lineNumber = 0;
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
        {
            lineNumber++;
            line = line.TrimStart();
            if (line.Length == 0)
            {
                continued = null;
                continue;
            }

            if (line[0] == '#')
            {
                if (entry.Translation != null)
                    Finish();
                continued = null;
                entry.StartLine = entry.StartLine == 0 ? lineNumber : entry.StartLine;
                // Karambolo.PO also keeps translator, reference, flag and previous-value comments
                // on the entry. This stub keeps only #. comments.
                if (line.StartsWith("#.") && !settings.SkipComments)
                    entry.Comments.Add(new POExtractedComment { Text = line.Length > 2 && line[2] == ' ' ? line[3..] : line[2..] });
                continue; // other comment kinds (#, #:, #,, #|, #~) are not kept
            }

            if (line[0] == '"')
            {
                if (continued == null)
                    Error(lineNumber, "A string continuation line follows no msgctxt, msgid or msgstr.");
                else if (ParseString(line, lineNumber, Error) is { } part)
                    continued.Append(part);
                else
                    entry.Broken = true;
                continue;
            }

            var keywordLength = line.IndexOfAny([' ', '\t', '"']);
            var keyword = keywordLength < 0 ? line : line[..keywordLength];
            if (keyword is not ("msgctxt" or "msgid" or "msgstr"))
            {
                // Karambolo.PO reads msgid_plural and msgstr[n] into plural entries. This stub
                // reports them as errors and marks the entry broken, so the entry is left out of
                // the catalog.
                Error(lineNumber, keyword == "msgid_plural" || keyword.StartsWith("msgstr[")
                    ? $"Plural entries ({keyword}) are not supported."
                    : $"Unknown keyword '{keyword}'.");
                entry.Broken = true;
                continued = null;
                continue;
            }

            var value = ParseString(keywordLength < 0 ? "" : line[keywordLength..].TrimStart(), lineNumber, Error);
            entry.Broken |= value == null;
            switch (keyword)
            {
                case "msgctxt":
                case "msgid":
                    if (entry.Translation != null || (keyword == "msgctxt" ? entry.Context ?? entry.Id : entry.Id) != null)
                        Finish();
                    entry.StartLine = entry.StartLine == 0 ? lineNumber : entry.StartLine;
                    continued = new StringBuilder(value ?? "");
                    if (keyword == "msgctxt")
                        entry.Context = continued;
                    else
                        entry.Id = continued;
                    break;
                case "msgstr":
                    if (entry.Id == null || entry.Translation != null)
                    {
                        Error(lineNumber, entry.Id == null ? "msgstr follows no msgid." : "The entry has a second msgstr.");
                        entry.Broken = true;
                        continued = null;
                        break;
                    }
                    continued = entry.Translation = new StringBuilder(value ?? "");
                    break;
            }
        }

        Finish();
        return catalog;
    }

    // Adds the entry to the catalog, or reads it as the header (msgid "" without msgctxt); true when it was the header.
    private bool AddEntry(POCatalog catalog, EntryBuilder builder, bool headerRead, Action<int, string> error)
    {
        var options = settings.StringDecodingOptions ?? new POStringDecodingOptions();
        var id = ToPlatform(builder.Id.ToString(), options.KeepKeyStringsPlatformIndependent);
        var context = builder.Context == null ? null : ToPlatform(builder.Context.ToString(), options.KeepKeyStringsPlatformIndependent);
        var translation = ToPlatform(builder.Translation.ToString(), options.KeepTranslationStringsPlatformIndependent);

        if (id.Length == 0 && context == null)
        {
            if (headerRead)
                error(builder.StartLine, "The file has a second header entry (msgid \"\").");
            else
                ReadHeader(catalog, builder.Translation.ToString(), builder.StartLine, error);
            return true;
        }

        var entry = new POSingularEntry(new POKey(id, null, context)) { Translation = translation };
        foreach (var comment in builder.Comments)
            entry.Comments.Add(comment);
        if (!catalog.TryAdd(entry))
            error(builder.StartLine, $"The file has a second entry with {entry.Key}.");
        return false;
    }

    private static void ReadHeader(POCatalog catalog, string header, int line, Action<int, string> error)
    {
        foreach (var field in header.Split('\n'))
        {
            if (field.Trim().Length == 0)
                continue;

            var colon = field.IndexOf(':');
            if (colon <= 0)
            {
                error(line, $"The header line '{field}' is not 'Name: value'.");
                continue;
            }

            var name = field[..colon].Trim();
            var value = field[(colon + 1)..].Trim();
            if (name.Equals("Language", StringComparison.OrdinalIgnoreCase))
            {
                catalog.Language = value;
            }
            else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
            {
                var charset = value.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (charset >= 0)
                    catalog.Encoding = value[(charset + "charset=".Length)..].Split(';')[0].Trim();
            }
        }
    }

    private static string ToPlatform(string value, bool keepPlatformIndependent)
        => keepPlatformIndependent || Environment.NewLine == "\n" ? value : value.Replace("\n", Environment.NewLine);

    // Reads one quoted string that makes up the rest of the line; null (and an error) when it is malformed.
    private static string ParseString(string text, int line, Action<int, string> error)
    {
        if (text.Length == 0 || text[0] != '"')
        {
            error(line, "A string in double quotes was expected.");
            return null;
        }

        var value = new StringBuilder(text.Length);
        for (var i = 1; i < text.Length; i++)
        {
            var c = text[i];
            if (c == '"')
            {
                if (text[(i + 1)..].Trim().Length != 0)
                {
                    error(line, $"Unexpected text after the closing quote: '{text[(i + 1)..].Trim()}'.");
                    return null;
                }
                return value.ToString();
            }

            if (c != '\\')
            {
                value.Append(c);
                continue;
            }

            if (++i == text.Length)
                break;
            char? unescaped = text[i] switch
            {
                '\\' => '\\',
                '"' => '"',
                '\'' => '\'',
                '?' => '?',
                'n' => '\n',
                'r' => '\r',
                't' => '\t',
                'a' => '\a',
                'b' => '\b',
                'f' => '\f',
                'v' => '\v',
                _ => null
            };
            if (unescaped == null)
            {
                error(line, $"Unknown escape sequence '\\{text[i]}'.");
                return null;
            }
            value.Append(unescaped.Value);
        }

        error(line, "The string has no closing quote.");
        return null;
    }

    private class EntryBuilder
    {
        public int StartLine { get; set; }

        public bool Broken { get; set; }

        public List<POExtractedComment> Comments { get; } = [];

        public StringBuilder Context { get; set; }

        public StringBuilder Id { get; set; }

        public StringBuilder Translation { get; set; }
    }
}
