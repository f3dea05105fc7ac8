// Stand-in for Zenranix Studio Pro's modeler: its version (Zenranix.Modeler.Utility.Versioning).
namespace Zenranix.Modeler.Utility.Versioning
{
    public static class ModelerVersion
    {
        public static readonly Version Current = new Version(10, 24, 0, 77155);
        public static readonly Version OldestSupported = new Version(9, 24, 0);

        public static string GetVersion() => Current.ToString(3);
    }

    public interface IModelerVersionProvider
    {
        string GetVersionText();
        string GetVersionWithBuildNumber();
        bool IsDevelopmentVersion();
        Result CheckProjectVersion(string projectVersion);
    }

    [Service]
    public class ModelerVersionProvider : IModelerVersionProvider
    {
        public string GetVersionText() => ModelerVersion.GetVersion();

        public string GetVersionWithBuildNumber() => ModelerVersion.Current.ToString();

        public bool IsDevelopmentVersion() => false;

        public Result CheckProjectVersion(string projectVersion)
        {
            if (!Version.TryParse(projectVersion, out var version))
            {
                return Result.Failure($"'{projectVersion}' is not a valid version.");
            }
            if (version < ModelerVersion.OldestSupported || version > ModelerVersion.Current)
            {
                return Result.Failure($"The app was made with Zenranix version {projectVersion}, which this version ({GetVersionWithBuildNumber()}) cannot open; supported are versions {ModelerVersion.OldestSupported} up to {GetVersionWithBuildNumber()}.");
            }
            return Result.Success();
        }
    }
}
