// Stand-in for Zenranix Studio Pro's modeler: the project user settings (Zenranix.Modeler.ProjectUserSettings), kept in
// project-settings.user.json beside the .mpr; each part is the JSON property named after the part's type.
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.ProjectUserSettings
{
    public interface IProjectUserSettingsManager
    {
        T GetPart<T>(IProject project) where T : new();
    }

    [Service]
    public class ProjectUserSettingsManager : IProjectUserSettingsManager
    {
        private const string FileName = "project-settings.user.json";

        public T GetPart<T>(IProject project) where T : new()
        {
            var path = Path.Combine(project.ProjectDir, FileName);
            var part = File.Exists(path) ? JObject.Parse(File.ReadAllText(path))[typeof(T).Name] : null;
            return part is null or { Type: JTokenType.Null } ? new T() : part.ToObject<T>();
        }
    }
}
