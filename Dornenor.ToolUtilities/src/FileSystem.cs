using System;
using System.IO;

namespace Dornenor.ToolUtilities
{
    /// <summary>
    /// Path helpers of the tools. Paths come back with '/' as separator on every system, so they
    /// compare and store the same everywhere (manifest keys, list rows).
    /// </summary>
    public static class FileSystem
    {
        private static readonly char[] Separators = { '/', '\\' };

        /// <summary>Replaces '\' with '/'; a path already normalized stays as it is.</summary>
        public static string NormalizePath(string path)
        {
            return path?.Replace('\\', '/');
        }

        /// <summary>Joins two paths; ".." segments are allowed and kept.</summary>
        public static string Combine(string path1, string path2)
        {
            return NormalizePath(Path.Combine(NormalizePath(path1), NormalizePath(path2)));
        }

        /// <summary>
        /// Joins two paths where the second must stay inside the first: a ".." segment or a rooted
        /// second path throws. A relative first path gives a relative result.
        /// </summary>
        public static string CombineWithNoParentTraversel(string path1, string path2)
        {
            if (DetectParentTraversal(path2) || Path.IsPathRooted(NormalizePath(path2)))
                throw new ArgumentException("Parent directory traversal not allowed: " + path2);
            return Combine(path1, path2);
        }

        /// <summary>True when some segment of the path (split on '/' and '\') is "..".</summary>
        public static bool DetectParentTraversal(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            foreach (string part in path.Split(Separators))
                if (part == "..")
                    return true;
            return false;
        }

        /// <summary>Deletes a folder; a folder that does not exist is no error.</summary>
        public static void DeleteDirectory(string path, bool recursive)
        {
            path = NormalizePath(path);
            if (Directory.Exists(path))
                Directory.Delete(path, recursive);
        }

        /// <summary>
        /// Deletes a file and gives false instead of throwing when that fails. With force, a
        /// read-only file is made writable first. A file that does not exist counts as deleted.
        /// </summary>
        public static bool DeleteFile(string path, bool force)
        {
            try
            {
                path = NormalizePath(path);
                if (force && File.Exists(path))
                    File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
