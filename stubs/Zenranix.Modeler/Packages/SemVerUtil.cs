// Stand-in for Zenranix Studio Pro's modeler: the semantic-version check of Zenranix.Modeler.Packages.
namespace Zenranix.Modeler.Packages
{
    public static class SemVerUtil
    {
        private static readonly System.Text.RegularExpressions.Regex SemVer =
            new System.Text.RegularExpressions.Regex(@"^(0|[1-9]\d*)\.(0|[1-9]\d*)\.(0|[1-9]\d*)(-[0-9A-Za-z-]+(\.[0-9A-Za-z-]+)*)?(\+[0-9A-Za-z-]+(\.[0-9A-Za-z-]+)*)?$");

        public static bool IsSemVerFormat(string version) => version != null && SemVer.IsMatch(version);
    }
}
