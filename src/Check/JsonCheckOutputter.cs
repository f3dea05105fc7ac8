/*
 * Serializes a CheckResult to indented JSON with camel-case names and writes it to a file. Write
 * access to that path is granted only for the duration of the call.
 */
using Zenranix.Modeler.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zenranix.MelroDex.Check
{
    [Service]
    internal class JsonCheckOutputter : IJsonCheckOutputter
    {
        /// <summary>
        /// Null properties are left out of the output. The settings object is static and shared by
        /// all instances.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private readonly IFileSystem fileSystem;

        public JsonCheckOutputter(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public void OutputToFile(string filePath, CheckResult result)
        {
            // The finally block removes the allowed path even when serialization or the write
            // throws, so the permission does not outlive this call.
            try
            {
                fileSystem.AddAllowedPath(filePath);
                string jsonToOutput = JsonConvert.SerializeObject(result, jsonSerializerSettings);
                fileSystem.WriteAllText(filePath, jsonToOutput);
            }
            finally
            {
                fileSystem.RemoveAllowedPath(filePath);
            }
        }
    }
}
