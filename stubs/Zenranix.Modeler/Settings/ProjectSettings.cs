// Stand-in for Zenranix Studio Pro's modeler: the project settings document and its parts (Zenranix.Modeler.Settings).
using Zenranix.Modeler.Storage;

namespace Zenranix.Modeler.Settings
{
    public enum JavaVersion
    {
        Java11,
        Java17,
        Java21
    }

    public static class JavaVersionExtensions
    {
        public static int Number(this JavaVersion javaVersion) => int.Parse(javaVersion.ToString().Substring("Java".Length));
    }

    public interface IDistributionSettings
    {
        bool IsDistributable { get; }
        string Version { get; set; }
        string BasedOnVersion { get; }
    }

    [StorageType("Settings$ProjectSettings")]
    public partial class ProjectSettings : StorageUnit
    {
        public LanguageSettings LanguageSettings => GetList<LanguageSettings>("Parts").FirstOrDefault();
        public RuntimeSettings RuntimeSettings => GetList<RuntimeSettings>("Parts").FirstOrDefault();
        public DistributionSettings DistributionSettings => GetList<DistributionSettings>("Parts").FirstOrDefault();
    }

    [StorageType("Settings$LanguageSettings")]
    public class LanguageSettings : StorageObject
    {
        public string DefaultLanguageCode
        {
            get => Get<string>("DefaultLanguageCode");
            set => Set("DefaultLanguageCode", value);
        }

        public IList<string> GetLanguageCodes() => GetList<StorageObject>("Languages").Select(l => l.Get<string>("Code")).ToList();
    }

    [StorageType("Settings$RuntimeSettings")]
    public class RuntimeSettings : StorageObject
    {
        public JavaVersion JavaVersion => Get<JavaVersion>("JavaVersion");
    }

    [StorageType("Settings$DistributionSettings")]
    public class DistributionSettings : StorageObject, IDistributionSettings
    {
        public bool IsDistributable => Get<bool>("IsDistributable");

        public string Version
        {
            get => Get<string>("Version");
            set => Set("Version", value);
        }

        public string BasedOnVersion => Get<string>("BasedOnVersion");
    }
}
