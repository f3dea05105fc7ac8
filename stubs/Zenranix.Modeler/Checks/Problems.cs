// Stand-in for Zenranix Studio Pro's modeler: the problems the project checker reports and their locations
// (Zenranix.Modeler.Common): a location names the module, the document and the element within the document.
using Zenranix.Modeler.Storage;

namespace Zenranix.Modeler.Common
{
    public enum ProblemSeverity
    {
        Error,
        Warning,
        Deprecation
    }

    public interface ILocation
    {
        string GetModuleText();
        string GetDocumentText();
        string GetElementText();
    }

    /// <summary>A document of a module (see IModule.GetDocuments) as a location names it.</summary>
    public class ModuleDocument
    {
        public ModuleDocument(StorageUnit unit)
        {
            Unit = unit;
        }

        public StorageUnit Unit { get; }

        public string Name => Unit.Get<string>("Name");
    }

    /// <summary>The place of a document, or of an element nested in a document (or in another unit, such as the domain model).</summary>
    public class DocumentLocation : ILocation
    {
        private readonly StorageObject element;

        public DocumentLocation(ModuleDocument document)
        {
            Object = document;
            Document = document.Unit;
        }

        public DocumentLocation(StorageObject element)
        {
            Object = this.element = element;
            Document = element.Unit;
        }

        /// <summary>The located object: the ModuleDocument, or the element.</summary>
        public object Object { get; }

        private StorageUnit Document { get; }

        public Guid DocumentId => Document.ID;

        public string GetModuleText() => Document.GetModule()?.Name;

        public string GetDocumentText() => Document.Get<string>("Name") ?? Document.TypeName.Split('$').Last();

        /// <summary>The names of the element and of the named objects it is nested in, below the document.</summary>
        public string GetElementText()
        {
            var names = new List<string>();
            for (var current = element; current != null && current != Document; current = current.Container)
            {
                if (current.Get<string>("Name") is { } name)
                {
                    names.Insert(0, name);
                }
            }
            return names.Any() ? string.Join(".", names) : null;
        }

        public override string ToString() =>
            string.Join(".", new[] { GetModuleText(), GetDocumentText(), GetElementText() }.Where(t => t != null));
    }

    public interface IProblemInfo
    {
        ProblemSeverity Severity { get; }
        string ErrorCode { get; }
        string Message { get; }
        IReadOnlyList<ILocation> Locations { get; }
    }

    public class ProblemInfo : IProblemInfo
    {
        public ProblemInfo(ProblemSeverity severity, string errorCode, string message, params ILocation[] locations)
        {
            Severity = severity;
            ErrorCode = errorCode;
            Message = message;
            Locations = locations;
        }

        public ProblemSeverity Severity { get; }
        public string ErrorCode { get; }
        public string Message { get; }
        public IReadOnlyList<ILocation> Locations { get; }
    }
}
