// Stand-in for the content-root settings of the game's core library (Dornenor.dll): one stored
// content root, read as Dornenor.Properties.ContentRoot (content builder, asset manager) and as
// Dornenor.ContentRoot.CurrentPath (mod manager).
using Lansatia.Base;

namespace Dornenor
{
    public static class Properties
    {
        /// <summary>
        /// The content root, always ending with a path separator: callers append file names to it.
        /// Until one is set it is "content/" under the working directory.
        /// </summary>
        public static string ContentRoot { get; private set; } = "content" + PathFacade.DirectorySeparatorChar;

        public static void SetContentRoot(string path)
        {
            if (!string.IsNullOrEmpty(path) && !path.EndsWith("/") && !path.EndsWith("\\"))
                path += PathFacade.DirectorySeparatorChar;
            ContentRoot = path;
        }
    }

    public static class ContentRoot
    {
        public static string CurrentPath
        {
            get { return Properties.ContentRoot; }
            set { Properties.SetContentRoot(value); }
        }
    }
}
