using System;
using System.Windows.Forms;
using Lansatia.Base;

namespace Dornenor.AssetManager {
	internal static class Program {
		/// <summary>
		/// Runs from the program's own folder, where config.cfg is kept and the mod manager and the
		/// elevated setup sit beside it.
		/// </summary>
		[STAThread]
		private static void Main() {
			StartupPath.SetupCurrentPath();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Configuration.Load();
			Application.Run(new AssetManagerForm());
		}
	}
}
