// Replacement for the Karambolo.PO package, which no registry here serves: the PO catalog and the PO writer
// (only what mx's PO translation exporter and importer use; plural entries are not supported).
using System.Text;

namespace Karambolo.PO;

/// <summary>What identifies an entry: its msgid and its msgctxt (null when the entry has none).</summary>
public readonly struct POKey : IEquatable<POKey>
{
    public POKey(string id, string pluralId, string contextId)
    {
        if (pluralId != null)
            throw new NotSupportedException("Plural entries (msgid_plural) are not supported.");

        Id = id ?? throw new ArgumentNullException(nameof(id));
        ContextId = contextId;
    }

    public string Id { get; }

    public string ContextId { get; }

    public bool Equals(POKey other) => Id == other.Id && ContextId == other.ContextId;

    public override bool Equals(object obj) => obj is POKey other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Id, ContextId);

    public override string ToString()
        => ContextId == null
            ? $"msgid \"{POGenerator.Escape(Id)}\""
            : $"msgctxt \"{POGenerator.Escape(ContextId)}\" msgid \"{POGenerator.Escape(Id)}\"";
}

/// <summary>A <c>#.</c> comment: a note for translators written by the tool that extracted the texts.</summary>
public class POExtractedComment
{
    public string Text { get; set; }
}

/// <summary>An entry with one translation (msgstr).</summary>
public class POSingularEntry
{
    public POSingularEntry(POKey key)
    {
        Key = key;
    }

    public POKey Key { get; }

    public string Translation { get; set; }

    public IList<POExtractedComment> Comments { get; set; } = [];
}

/// <summary>The entries of one PO file, in file order, and the header values the callers use.</summary>
public class POCatalog
{
    private readonly List<POSingularEntry> entries = [];
    private readonly Dictionary<POKey, POSingularEntry> entriesByKey = [];

    /// <summary>The <c>Language</c> header, e.g. <c>nl_NL</c>.</summary>
    public string Language { get; set; }

    /// <summary>The charset of the <c>Content-Type</c> header, e.g. <c>UTF-8</c>.</summary>
    public string Encoding { get; set; }

    public IEnumerable<POSingularEntry> Values => entries;

    public void Add(POSingularEntry entry)
    {
        if (!TryAdd(entry))
            throw new ArgumentException($"The catalog already has an entry with {entry.Key}.", nameof(entry));
    }

    /// <summary>The translation of the entry with this key, or null when there is no such entry.</summary>
    public string GetTranslation(POKey key)
        => entriesByKey.TryGetValue(key, out var entry) ? entry.Translation : null;

    internal bool TryAdd(POSingularEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        if (!entriesByKey.TryAdd(entry.Key, entry))
            return false;

        entries.Add(entry);
        return true;
    }
}

/// <summary>Settings of <see cref="POGenerator"/>; the writer has no options, so there is only the default.</summary>
public class POGeneratorSettings
{
    public static readonly POGeneratorSettings Default = new();
}

/// <summary>Writes a catalog as a PO file: the header entry, then one entry per value, separated by blank lines.</summary>
public class POGenerator
{
    public POGenerator(POGeneratorSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
    }

    public void Generate(TextWriter writer, POCatalog catalog)
    {
        WriteEntry(writer, [], null, "", CreateHeader(catalog));
        foreach (var entry in catalog.Values)
        {
            writer.WriteLine();
            WriteEntry(writer, entry.Comments ?? [], entry.Key.ContextId, entry.Key.Id, entry.Translation ?? "");
        }

        writer.Flush();
    }

    private static string CreateHeader(POCatalog catalog)
    {
        var header = new StringBuilder();
        if (!string.IsNullOrEmpty(catalog.Language))
            header.Append("Language: ").Append(catalog.Language).Append('\n');
        header.Append("MIME-Version: 1.0\n");
        header.Append("Content-Type: text/plain; charset=").Append(catalog.Encoding ?? "UTF-8").Append('\n');
        header.Append("Content-Transfer-Encoding: 8bit\n");
        return header.ToString();
    }

    private static void WriteEntry(TextWriter writer, IEnumerable<POExtractedComment> comments, string context, string id, string translation)
    {
        foreach (var comment in comments)
        {
            foreach (var line in (comment.Text ?? "").ReplaceLineEndings("\n").Split('\n'))
                writer.WriteLine(line.Length == 0 ? "#." : "#. " + line);
        }

        if (context != null)
            WriteString(writer, "msgctxt", context);
        WriteString(writer, "msgid", id);
        WriteString(writer, "msgstr", translation);
    }

    // A string with a line break before its end is written as "" followed by one quoted line per line.
    private static void WriteString(TextWriter writer, string keyword, string value)
    {
        var lineBreak = value.IndexOf('\n');
        if (lineBreak < 0 || lineBreak == value.Length - 1)
        {
            writer.WriteLine($"{keyword} \"{Escape(value)}\"");
            return;
        }

        writer.WriteLine($"{keyword} \"\"");
        var start = 0;
        while (start < value.Length)
        {
            var end = value.IndexOf('\n', start);
            end = end < 0 ? value.Length : end + 1;
            writer.WriteLine($"\"{Escape(value[start..end])}\"");
            start = end;
        }
    }

    internal static string Escape(string value)
    {
        var escaped = new StringBuilder(value.Length);
        foreach (var c in value)
        {
            switch (c)
            {
                case '\\': escaped.Append(@"\\"); break;
                case '"': escaped.Append("\\\""); break;
                case '\n': escaped.Append(@"\n"); break;
                case '\r': escaped.Append(@"\r"); break;
                case '\t': escaped.Append(@"\t"); break;
                case '\a': escaped.Append(@"\a"); break;
                case '\b': escaped.Append(@"\b"); break;
                case '\f': escaped.Append(@"\f"); break;
                case '\v': escaped.Append(@"\v"); break;
                default: escaped.Append(c); break;
            }
        }

        return escaped.ToString();
    }
}
