// Stand-in for Zenranix Studio Pro's modeler: how model elements are described to users (Zenranix.Modeler.Common),
// e.g. "Page 'MyFirstModule.Home'" or "Action button 'saveButton'".
using Humanizer;
using Zenranix.Modeler.Storage;

namespace Zenranix.Modeler.Common
{
    public static class Description
    {
        /// <summary>The element's kind and its name ("Action button 'save'"); only the name when includeTypeAndName is false.</summary>
        public static string TypeAndName(object element, bool includeTypeAndName = true)
        {
            if (element is not StorageObject obj)
            {
                return element?.ToString() ?? "";
            }
            var type = TypeText(obj);
            var name = obj.Get<string>("Name");
            if (string.IsNullOrEmpty(name)) return type;
            return includeTypeAndName ? $"{type} '{name}'" : name;
        }

        /// <summary>As <see cref="TypeAndName"/>, a document's name qualified by its module ("Page 'MyFirstModule.Home'").</summary>
        public static string Detailed(object element)
        {
            if (element is StorageUnit unit && unit.GetModule() is { } module && module != (object)unit && unit.Get<string>("Name") is { Length: > 0 } name)
            {
                return $"{TypeText(unit)} '{module.Name}.{name}'";
            }
            return TypeAndName(element);
        }

        private static string TypeText(StorageObject obj) =>
            (obj.TypeName ?? obj.GetType().Name).Split('$').Last().Humanize(LetterCasing.Sentence);
    }
}
