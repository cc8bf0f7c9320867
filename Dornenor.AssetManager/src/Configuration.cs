/*
 * Keeps window and preference settings in static properties and stores them as indented JSON in
 * config.cfg. Save serializes a throwaway instance; Load resets defaults, reads the file over
 * them, then Validate repairs nulls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Lansatia.Base;

namespace Dornenor.AssetManager {
	public sealed class Configuration {
		[JsonProperty]
		private static Preferences Preferences { get; set; }

		[JsonProperty]
		public static bool Maximized { get; set; }
		[JsonProperty]
		public static IEnumerable<OpenWindowConfig> OpenAssetWindows { get; set; }

		static Configuration() {
			Preferences = new Preferences();
			// Gives the static state values before any Load, so a missing config file leaves these
			// defaults.
			SetDefaults();
		}

		public static void Save() {
			File.WriteAllText(PathFacade.GetFullPath("config.cfg"), JsonConvert.SerializeObject(new Configuration(), Formatting.Indented));
		}

		public static void Load() {
			if(!PathFacade.FileExists(PathFacade.GetFullPath("config.cfg"))) {
				return;
			}
			// Resetting first lets settings absent from the file keep default values instead of
			// earlier ones.
			SetDefaults();
			// The returned instance is discarded; the file's values arrive through the static
			// property setters.
			JsonConvert.DeserializeObject<Configuration>(AtomicFile.ReadText(PathFacade.GetFullPath("config.cfg"), true));
			Validate();
		}

		public static void SetDefaults() {
			Maximized = false;

			OpenAssetWindows = new List<OpenWindowConfig>();
			Preferences.SetDefaults();
		}

		public static void Validate() {
			if(OpenAssetWindows == null) {
				OpenAssetWindows = new List<OpenWindowConfig>();
			}
			// Drops null entries that a JSON array may contain.
			OpenAssetWindows = OpenAssetWindows.Where(config => { return config != null; });
			Preferences.Validate();
		}

		public class OpenWindowConfig {
			public AssetForm.AssetWindowType Type;
			public Point Location;
			public Size Size;
			public bool IsPoppedOut;
			public FormWindowState State;
		}
	}
}
