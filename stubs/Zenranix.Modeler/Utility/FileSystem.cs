// Stand-in for Zenranix Studio Pro's modeler: its guarded file system (Zenranix.Modeler.Utility).
// Reads go anywhere; writes and deletes only under an allowed path, otherwise they throw.
namespace Zenranix.Modeler.Utility
{
    public interface IFileSystem
    {
        void AddAllowedPath(string path);
        void RemoveAllowedPath(string path);
        void WithAllowedPath(string path, Action action);
        T WithAllowedPath<T>(string path, Func<T> func);
        bool FileExists(string path);
        bool DirectoryExists(string path);
        string GetCurrentDirectory();
        string[] GetFilesInDirectory(string directory, string searchPattern, SearchOption searchOption);
        Stream OpenFileForReading(string path);
        Stream OpenNewFileForWriting(string path);
        void WriteAllText(string path, string contents, System.Text.Encoding encoding = null);
        void CopyFile(string source, string destination);
        void CreateDirectory(string path);
        void DeleteFile(string path);
        void DeleteDirectory(string path);
    }

    [Service]
    public class FileSystem : IFileSystem
    {
        private readonly List<string> allowedPaths = new List<string>();

        // "" (the folder of a bare file name, e.g. Path.GetDirectoryName("App.mpr")) is the current folder.
        public void AddAllowedPath(string path) => allowedPaths.Add(Path.GetFullPath(path == "" ? "." : path));

        public void RemoveAllowedPath(string path) => allowedPaths.Remove(Path.GetFullPath(path == "" ? "." : path));

        public void WithAllowedPath(string path, Action action) => WithAllowedPath(path, () => { action(); return 0; });

        public T WithAllowedPath<T>(string path, Func<T> func)
        {
            AddAllowedPath(path);
            try
            {
                return func();
            }
            finally
            {
                RemoveAllowedPath(path);
            }
        }

        public bool FileExists(string path) => File.Exists(path);

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public string GetCurrentDirectory() => Directory.GetCurrentDirectory();

        public string[] GetFilesInDirectory(string directory, string searchPattern, SearchOption searchOption) =>
            Directory.GetFiles(directory, searchPattern, searchOption);

        public Stream OpenFileForReading(string path) => File.OpenRead(path);

        public Stream OpenNewFileForWriting(string path) => File.Create(Allowed(path));

        public void WriteAllText(string path, string contents, System.Text.Encoding encoding = null) =>
            File.WriteAllText(Allowed(path), contents, encoding ?? new System.Text.UTF8Encoding(false));

        public void CopyFile(string source, string destination)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Allowed(destination))!);
            File.Copy(source, Allowed(destination), true);
        }

        public void CreateDirectory(string path) => Directory.CreateDirectory(Allowed(path));

        public void DeleteFile(string path) => File.Delete(Allowed(path));

        public void DeleteDirectory(string path) => Directory.Delete(Allowed(path), true);

        /// <summary>Returns the path when it lies under an allowed path, else throws.</summary>
        public string Allowed(string path)
        {
            var fullPath = Path.GetFullPath(path);
            if (!allowedPaths.Any(p => fullPath == p || fullPath.StartsWith(p.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)))
            {
                throw new UnauthorizedAccessException($"Writing to '{fullPath}' is not allowed.");
            }
            return fullPath;
        }
    }

    public static class ObjectUtil
    {
        public static T ThrowIfNull<T>(T value) where T : class =>
            value ?? throw new ArgumentNullException(nameof(value));
    }
}
