/*
 * Holds the JSON shape of one problem from the project check: its code, message and locations,
 * under the names fixed by the JsonProperty attributes. From copies an IProblemInfo and converts
 * its locations one by one, in order, with CheckProblemLocation.From. The problem's severity is
 * not carried over.
 */
using System.Collections.Generic;
using System.Linq;
using Zenranix.Modeler.Common;
using Newtonsoft.Json;

namespace Zenranix.MelroDex.Check
{
    /// <summary>A problem as the check's JSON output holds it.</summary>
    public class CheckProblem
    {
        public CheckProblem(string code, string message, List<CheckProblemLocation> locations)
        {
            Code = code;
            Message = message;
            Locations = locations;
        }

        [JsonProperty("code")]
        public string Code { get; }

        [JsonProperty("message")]
        public string Message { get; }

        [JsonProperty("locations")]
        public List<CheckProblemLocation> Locations { get; }

        public static CheckProblem From(IProblemInfo problem) =>
            new CheckProblem(problem.ErrorCode, problem.Message, problem.Locations.Select(CheckProblemLocation.From).ToList());
    }

    /// <summary>
    /// One place of a problem as module, document and element text; the private setters mean only
    /// From fills it in code.
    /// </summary>
    public class CheckProblemLocation
    {
        [JsonProperty("module")]
        public string Module { get; private set; }

        [JsonProperty("document")]
        public string Document { get; private set; }

        [JsonProperty("element")]
        public string Element { get; private set; }

        [JsonProperty("document-id")]
        public string DocumentId { get; private set; }

        /// <summary>
        /// The document id is set only for a DocumentLocation; any other ILocation gives null.
        /// </summary>
        public static CheckProblemLocation From(ILocation location) => new CheckProblemLocation
        {
            Module = location.GetModuleText(),
            Document = location.GetDocumentText(),
            Element = location.GetElementText(),
            DocumentId = (location as DocumentLocation)?.DocumentId.ToString()
        };
    }
}
