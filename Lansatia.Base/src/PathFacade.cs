using System.IO;
using System.Reflection;

namespace Lansatia.Base
{
    /// <summary>
    /// The one place that file-system paths pass through. Paths in the code are written with '\';
    /// they are mapped to the platform's separator here.
    /// </summary>
    public static class PathFacade
    {
        public static readonly char DirectorySeparatorChar = Path.DirectorySeparatorChar;

        public static string EnvironmentCurrentDirectory => System.Environment.CurrentDirectory;

        private static string Map(string path)
        {
            if (path == null || Path.DirectorySeparatorChar == '\\')
                return path;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static string Combine(params string[] paths)
        {
            for (var i = 0; i < paths.Length; i++)
                paths[i] = Map(paths[i]);
            return Path.Combine(paths);
        }

        public static string ChangeExtension(string path, string extension) => Path.ChangeExtension(Map(path), extension);
        public static string GetFullPath(string path) => Path.GetFullPath(Map(path));
        public static string GetDirectoryName(string path) => Path.GetDirectoryName(Map(path));
        public static string GetFileName(string path) => Path.GetFileName(Map(path));
        public static string GetFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(Map(path));
        public static string GetCurrentDirectory() => Directory.GetCurrentDirectory();

        /// <summary>The location of the program that is running (the entry assembly).</summary>
        public static string GetAssemblyLocation() => (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).Location;

        public static bool FileExists(string path) => File.Exists(Map(path));
        public static bool DirectoryExists(string path) => Directory.Exists(Map(path));
        public static DirectoryInfo CreateDirectory(string path) => Directory.CreateDirectory(Map(path));
        public static void DeleteDirectory(string path, bool recursive) => Directory.Delete(Map(path), recursive);
        public static void DirectorySetCurrentDirectory(string path) => Directory.SetCurrentDirectory(Map(path));

        public static string[] DirectoryGetFiles(string path, string searchPattern, SearchOption searchOption) => Directory.GetFiles(Map(path), searchPattern, searchOption);
        public static string[] DirectoryGetDirectories(string path, string searchPattern, SearchOption searchOption) => Directory.GetDirectories(Map(path), searchPattern, searchOption);
        public static System.Collections.Generic.IEnumerable<string> DirectoryEnumerateFiles(string path, string searchPattern, SearchOption searchOption) => Directory.EnumerateFiles(Map(path), searchPattern, searchOption);
    }
}
