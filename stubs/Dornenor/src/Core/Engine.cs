// Stand-in for engine helpers of the game's core library (Dornenor.dll) that the tools call at
// start-up and while working: the renderer's sort-helper workaround, the content build error and
// the window taskbar progress. None of them has work to do here.
using System;
using System.Windows.Forms;

namespace Dornenor.Draw
{
    public static class VertexDrawableMinifier
    {
        /// <summary>The engine pre-creates the CLR's array sort helper here; nothing to do in the stand-in.</summary>
        public static void ClrBugCreateArraySortHelperWorkaround()
        {
        }
    }
}

namespace Dornenor.Modding
{
    /// <summary>A content file failed to build. Mod is the mod it belongs to (files under mods/&lt;name&gt;/), else null.</summary>
    public class ContentBuildException : Exception
    {
        public ContentBuildException(string message, string mod, string link, Exception inner) : base(message, inner)
        {
            Mod = mod;
            Link = link;
        }

        public string Mod { get; }

        /// <summary>Where the mod can be found (its workshop page); null when unknown.</summary>
        public string Link { get; }

        public static ContentBuildException ForAsset(string asset, Exception inner)
        {
            string mod = null;
            var parts = asset.Replace('\\', '/').Split('/');
            if (parts.Length > 2 && parts[0] == "mods")
                mod = parts[1];
            var message = "Failed to load " + asset + (mod == null ? "" : " of mod " + mod) + ": " + inner.Message;
            return new ContentBuildException(message, mod, null, inner);
        }
    }
}

namespace Dornenor.Tools
{
    /// <summary>Progress shown on the window's taskbar button, a Windows shell feature: nothing is shown here.</summary>
    public static class Taskbar
    {
        public enum ProgressState
        {
            NoProgress = 0,
            Indeterminate = 1,
            Normal = 2,
            Error = 4,
            Paused = 8
        }

        public static void SetState(IWin32Window window, ProgressState state)
        {
        }
    }
}
