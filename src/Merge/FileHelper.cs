/*
 * Turns the three merge input paths into absolute paths in place. Paths that are already fully
 * qualified stay as they are, and relative ones are resolved against the current working
 * directory.
 */
using Zenranix.MelroDex.Merge.Interfaces;

namespace Zenranix.MelroDex.Merge
{
    internal static class FileHelper
    {
        /// <summary>
        /// Changes the options object itself, so every later reader of these properties sees the
        /// absolute paths.
        /// </summary>
        public static void ConvertPathsToFullPaths(IMergeOptions options)
        {
            options.FilePathBase = GetFullPath(options.FilePathBase);
            options.FilePathMine = GetFullPath(options.FilePathMine);
            options.FilePathTheirs = GetFullPath(options.FilePathTheirs);
        }

        public static string GetFullPath(string pathString)
        {
            return Path.IsPathFullyQualified(pathString) ? pathString : Path.GetFullPath(pathString);
        }
    }
}
