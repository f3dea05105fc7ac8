/*
 * Turns a text occurrence into the description columns used for translation export, and converts
 * occurrence IDs to and from "urn:uuid:" reference strings. System texts take their category and
 * item from SystemTextInfo instead of describing model containers.
 */
using System;
using System.Linq;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Texts;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation.Export;

internal static class TranslationExportFormat
{
    public static string GetModuleDescription(TextOccurrence occurrence)
        => occurrence.Document.GetModule()?.Name ?? "";

    public static string GetDocumentDescription(TextOccurrence occurrence)
        => Description.Detailed(occurrence.Document);

    public static string GetPathDescription(TextOccurrence occurrence)
    {
        if (occurrence.SelectableElement is SystemText systemText)
            return systemText.SystemTextInfo.Category;

        // The first entry that GetAllContainers yields is dropped and the rest are reversed before
        // being joined with " > ".
        return string.Join(" > ",
            occurrence.SelectableElement
                .GetAllContainers()
                .Skip(1)
                .Reverse()
                .Select(c => Description.Detailed(c)));
    }

    public static string GetElementDescription(TextOccurrence occurrence)
        => occurrence.SelectableElement is SystemText systemText
            ? systemText.SystemTextInfo.Item
            : Description.TypeAndName(occurrence.SelectableElement);

    public static string CreateReferenceId(TextOccurrence occurrence)
        => CreateReferenceId(occurrence.ID);

    /// <summary>
    /// Guid's default format is lowercase with hyphens, for example
    /// "urn:uuid:0f8fad5b-d9cb-469f-a165-70867728950e".
    /// </summary>
    public static string CreateReferenceId(Guid ID)
        => $"urn:uuid:{ID}";

    public static Guid? ParseReferenceId(string value)
    {
        if (value == null) return null;

        if (!value.StartsWith("urn:uuid:")) return null;

        // The slice drops the 9-character "urn:uuid:" prefix. Anything Guid.TryParse rejects gives
        // null.
        return System.Guid.TryParse(value[9..], out var result)
            ? result
            : null;
    }
}
