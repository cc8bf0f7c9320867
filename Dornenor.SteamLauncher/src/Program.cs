using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.Auth;

namespace Dornenor.SteamLauncher {
	internal static class Program {

		/// <summary>
		/// Checks the game's files, offers the crash logs the game left, has the mod manager check
		/// the mods against the game version, then starts the client with this program's
		/// arguments. Returns 1 when game files are missing, else 0.
		/// </summary>
		[STAThread]
		static int Main(string[] args) {
			StartupPath.SetupCurrentPath();
			var arguments = new CommandLineParser(args);
			// The crash-log server from Dornenor.SteamLauncher.exe.config; the code's when unset.
			AuthPublicConstants.LogServerHost = ConfigurationManager.AppSettings["LogServerHost"] ?? AuthPublicConstants.LogServerHost;

			var missingFiles = CriticalFileCheck.MissingCriticalFiles(".");
			if (missingFiles.Count > 0) {
				var message = "These game files are missing:\n"
					+ string.Join("\n", missingFiles.Select(PathFacade.GetFileName).OrderBy(name => name, StringComparer.OrdinalIgnoreCase))
					+ "\n\nPlease verify the game files.";
				Logger.WriteLine(message);
				MessageBox.Show(message, "Missing game files", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return 1;
			}

			// The game's storage folder (/storage=) holds bin/, the folder this program runs from.
			string storage;
			if (!arguments.Parameters.TryGetValue("storage", out storage)) {
				storage = "..";
			}
			if (CrashLogClient.HasCrashlogsToSend(storage)
				&& MessageBox.Show("The game closed unexpectedly. Send the crash logs to help fix the problem?", "Crash logs",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
				string error;
				if (!CrashLogClient.SendCrashLogs(BlobAllocator.Blob(true), storage, out error)) {
					MessageBox.Show("The crash logs were not sent: " + error, "Crash logs", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}

			// version.txt in the content root (content under the working folder).
			var versionFile = PathFacade.Combine("content", "version.txt");
			var version = PathFacade.FileExists(versionFile) ? AtomicFile.ReadText(versionFile) : "";
			using (var check = Process.Start(PathFacade.GetFullPath("Dornenor.ModManager.exe"), "/steamLauncherCheck=" + Quote(version))) {
				check.WaitForExit();
			}
			Process.Start(PathFacade.GetFullPath("Dornenor.Client.exe"), string.Join(" ", args.Select(Quote))).Dispose();
			return 0;
		}

		/// <summary>
		/// One argument for a command line, by the Windows rules: quoted when it is empty or holds
		/// a space or quote; backslashes are doubled only before a quote or the closing quote.
		/// </summary>
		private static string Quote(string argument) {
			if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) {
				return argument;
			}
			var escaped = Regex.Replace(argument, "(\\\\*)\"", "$1$1\\\"");
			return "\"" + Regex.Replace(escaped, "(\\\\+)$", "$1$1") + "\"";
		}
	}
}
