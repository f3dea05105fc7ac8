// Stand-in for Zenranix Studio Pro's modeler: usages of other modules' elements (Zenranix.Modeler.Dependencies).
// A usage is a reference by qualified name ("Module.Element", e.g. an allowed module role or a called action)
// held in a property of an object of the module, where "Module" is another module of the app.
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.Dependencies
{
    public class Usage(StorageUnit document, StorageObject focusableOrigin, string description)
    {
        /// <summary>The document (unit) that holds the reference.</summary>
        public StorageUnit Document { get; } = document;

        /// <summary>The object within the document that holds the reference (the document itself if it does).</summary>
        public StorageObject FocusableOrigin { get; } = focusableOrigin;

        /// <summary>What is used, e.g. "'Other.Role' of module 'Other'".</summary>
        public string Description { get; } = description;
    }

    public interface IUsagesProvider
    {
        IEnumerable<Usage> GetExternalUsagesOfModule(IModule module);
    }

    [Service]
    public class UsagesProvider : IUsagesProvider
    {
        private static readonly Regex QualifiedName = new(@"^([A-Za-z_]\w*)\.[A-Za-z_][\w.]*$");

        public IEnumerable<Usage> GetExternalUsagesOfModule(IModule module)
        {
            var otherModules = module.GetProject().GetModules()
                .Select(m => m.Name).Where(n => n != module.Name).ToHashSet();
            foreach (var obj in module.GetAllStorageObjects<StorageObject>())
            {
                foreach (var value in obj.Data.Properties()
                             .SelectMany<JProperty, JToken>(p => p.Value is JArray array ? array.Children() : new[] { p.Value })
                             .OfType<JValue>().Where(v => v.Type == JTokenType.String).Select(v => (string)v))
                {
                    var match = QualifiedName.Match(value);
                    if (match.Success && otherModules.Contains(match.Groups[1].Value))
                    {
                        yield return new Usage(obj.Unit, obj, $"'{value}' of module '{match.Groups[1].Value}'");
                    }
                }
            }
        }
    }
}
