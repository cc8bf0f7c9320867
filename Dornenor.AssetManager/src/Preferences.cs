using Newtonsoft.Json;

namespace Dornenor.AssetManager {
	/// <summary>
	/// The user's settings, kept in config.cfg by Configuration. The values are static; an instance
	/// only serves the serializer, which writes and reads the static members marked JsonProperty.
	/// </summary>
	public sealed class Preferences {
		/// <summary>The text editor that View Source opens an asset's file in.</summary>
		[JsonProperty]
		public static string EditorPath { get; set; }
		/// <summary>The editor's arguments; $(fpath) stands for the asset's file.</summary>
		[JsonProperty]
		public static string EditorArgs { get; set; }
		/// <summary>The content root the content system and the asset windows work on; empty until chosen.</summary>
		[JsonProperty]
		public static string ContentPathRoot { get; set; }
		[JsonProperty]
		public static bool LoadContentSystem { get; set; }
		[JsonProperty]
		public static bool LoadPreviousWindows { get; set; }
		[JsonProperty]
		public static bool RestrictWindowBounds { get; set; }
		/// <summary>Passed to the mod manager as /buildOnInstall.</summary>
		[JsonProperty]
		public static bool BuildModsOnInstall { get; set; }
		/// <summary>Whether .sxlmod files open with the mod manager; a change runs the elevated setup.</summary>
		[JsonProperty]
		public static bool AssociateStxlmodFiles { get; set; }

		public static void SetDefaults() {
			EditorPath = "";
			EditorArgs = "$(fpath)";
			ContentPathRoot = "";
			LoadContentSystem = true;
			LoadPreviousWindows = true;
			RestrictWindowBounds = true;
			BuildModsOnInstall = true;
			// The installer's elevated setup associates the files by default.
			AssociateStxlmodFiles = true;
		}

		/// <summary>Text values missing from the file (null) become empty.</summary>
		public static void Validate() {
			EditorPath = EditorPath ?? "";
			EditorArgs = EditorArgs ?? "";
			ContentPathRoot = ContentPathRoot ?? "";
		}
	}
}
