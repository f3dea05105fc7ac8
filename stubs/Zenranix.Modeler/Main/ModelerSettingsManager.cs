// Stand-in for Zenranix Studio Pro's modeler: its per-version user settings (Zenranix.Modeler.Main).
// $ZENRANIX_SETTINGS_DIR (default ~/.local/share/Zenranix) holds one folder per Studio Pro version with a Settings.json:
// {"SecretsByFilePath": {"<app path>": {"<key>": "<value>"}}, ...}; other settings in the file are kept as they are.
using Newtonsoft.Json.Linq;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.Main
{
    public class ModelerSettings
    {
        public ModelerSettings(JObject data)
        {
            Data = data;
            GetSecretsByFilePath = data["SecretsByFilePath"]?.ToObject<Dictionary<string, Dictionary<string, string>>>()
                                   ?? new Dictionary<string, Dictionary<string, string>>();
        }

        public JObject Data { get; }

        /// <summary>The private values per app path: key → value.</summary>
        public Dictionary<string, Dictionary<string, string>> GetSecretsByFilePath { get; }
    }

    public interface IModelerSettingsManager
    {
        /// <summary>The settings of every Studio Pro version: (version, settings).</summary>
        IEnumerable<(string Version, ModelerSettings Settings)> RetrieveAllSettings();
        void Save(string version, ModelerSettings settings);
    }

    [Service]
    public class ModelerSettingsManager : IModelerSettingsManager
    {
        private static string SettingsDir =>
            Environment.GetEnvironmentVariable("ZENRANIX_SETTINGS_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenranix");

        private static string SettingsFile(string version) => Path.Combine(SettingsDir, version, "Settings.json");

        public IEnumerable<(string Version, ModelerSettings Settings)> RetrieveAllSettings() =>
            !Directory.Exists(SettingsDir)
                ? []
                : Directory.GetDirectories(SettingsDir)
                    .Select(Path.GetFileName)
                    .Where(version => File.Exists(SettingsFile(version)))
                    .Order()
                    .Select(version => (version, new ModelerSettings(JObject.Parse(File.ReadAllText(SettingsFile(version))))))
                    .ToList();

        public void Save(string version, ModelerSettings settings)
        {
            settings.Data["SecretsByFilePath"] = JObject.FromObject(settings.GetSecretsByFilePath);
            File.WriteAllText(SettingsFile(version), settings.Data.ToString());
        }
    }
}
