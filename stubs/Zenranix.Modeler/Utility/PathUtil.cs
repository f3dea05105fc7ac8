// Stand-in for Zenranix Studio Pro's modeler: path helpers of Zenranix.Modeler.Utility.
namespace Zenranix.Modeler.Utility
{
    public static class PathUtil
    {
        /// <summary>Whether the path is the root or lies under it (both resolved the same way).</summary>
        public static bool IsInRootPath(string path, string rootPath)
        {
            var full = Path.GetFullPath(path);
            var root = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar);
            return full == root || full.StartsWith(root + Path.DirectorySeparatorChar);
        }

        public static string ToRelativePath(string path, string basePath) =>
            Path.GetRelativePath(basePath, path);

        public static string ToUnixStyle(string path) => path.Replace('\\', '/');

        /// <summary>The path of a new, empty temporary file.</summary>
        public static string GetTempFileName() => Path.GetTempFileName();
    }
}
