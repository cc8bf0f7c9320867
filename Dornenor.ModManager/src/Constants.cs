/*
 * Gathers string constants used across the mod manager: manifest and mod file naming, a relative
 * content folder, and labels for install states.
 */
using System;
namespace Dornenor.ModManager
{
    internal sealed class Constants
    {
        public const String ModManifestFilename    = "manifest";
        public const String ModManifestExtension   = ".manifest";
        /// <summary>
        /// Unlike the manifest extension, this one has no leading dot.
        /// </summary>
        public const String ModFileExtension       = "sxlmod";

        public const String LocalContentPath = "../LocalContent/";

        public const String InstalledString = "Installed";
        public const String PartialInstalledString = "Modified";
        public const String InstallErrorString = "Error";
        public const String InstallNeedsUpdateString = "Out Of Date";
        public const String NotInstalledString = "Not Installed";
        public const String ValidatingString = "Validating";
    }
}
