/*
 * Entry point of the content builder. After process-wide setup and argument parsing, it can bump
 * the build version stored in version.json and copy the new build name into the Steam build
 * script, version.txt and the UI version page. It then either runs the build headless, reporting
 * failure through the exit code and ModException.txt, or opens ContentBuilderForm. The contexts
 * are deinitialized only after the form closes, since every silent path ends in Environment.Exit.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.Core;
using Dornenor.Draw;
using Newtonsoft.Json;
using Dornenor.Modding;

namespace Dornenor.ContentBuilder {
	internal static class Program {
		/// <summary>
		/// Relative paths, resolved against the current directory by PathFacade.GetFullPath.
		/// </summary>
		public const string VersionTrackFile = @"..\..\..\version.json";
		public const string SteamBuildScriptFile = @"..\..\..\Libraries\steamsdk\tools\ContentBuilder\scripts\dornenor_build_405710.vdf";


		[STAThread]
		[HandleProcessCorruptedStateExceptions]
		[SecurityCritical]
		private static void Main(string[] args) {
			StartupPath.SetupCurrentPath();

			MustBeOnRenderThread.MarkRenderThread();

			VertexDrawableMinifier.ClrBugCreateArraySortHelperWorkaround();

			var parser = new CommandLineParser(args);
			// Invariant culture keeps number and text formatting the same on every machine for the
			// files written below.
			Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
			Loader.RegisterAssembly(Assembly.GetAssembly(typeof(GameContext)));

			Console.WriteLine("hi");
			Console.Out.Flush();

			// Leaves two cores free but never drops below 2, e.g. 8 cores gives 6 and 2 cores
			// gives 2.
			Constants.WorkerThreads = Math.Max(2, Environment.ProcessorCount - 2);
			if (parser.HasArguments()) {
				// The last argument, if any, is the content root; it must be set before the
				// version and build steps, which read ContentRoot.
				Dornenor.Properties.SetContentRoot(PathFacade.GetFullPath(parser.LastArgument()));
			}

			if (parser.Parameters.ContainsKey("version")) {
				var versionJson = BlobAllocator.Blob(true);
				versionJson.ReadJson(AtomicFile.ReadText(PathFacade.GetFullPath(VersionTrackFile), true));

				var codeName = versionJson.GetString("codeName");
				var major = versionJson.GetLong("major");
				var mid = versionJson.GetLong("mid");
				var minor = versionJson.GetLong("minor");
				var dateCode = versionJson.GetString("dateCode");
				var datePoint = versionJson.GetLong("datePoint");

				// Each versioned build raises minor by one; datePoint counts builds within the
				// same UTC day and restarts at 1 on a new day.
				minor += 1;

				var dateCodeComparison = DateTime.UtcNow.ToString("yyMMdd");

				if (dateCode == dateCodeComparison)
					datePoint += 1;
				else {
					datePoint = 1;
					dateCode = dateCodeComparison;
				}

				versionJson.SetLong("minor", minor);
				versionJson.SetString("dateCode", dateCode);
				versionJson.SetLong("datePoint", datePoint);

				// Serialized to memory first, then rewound so the atomic write reads from the
				// start.
				using (var stream = new MemoryStream()) {
					versionJson.SaveJsonStream(stream);
					stream.Seek(0, SeekOrigin.Begin);
					AtomicFile.WriteStream(PathFacade.GetFullPath(VersionTrackFile), stream);
				}

				// datePoint becomes a letter: 1 gives "a" and 3 gives "c", so the name reads
				// codeName major.mid.minor (dateCode followed by that letter).
				var buildName = codeName + " " + major + "." + mid + "." + minor + " (" + dateCode + ((char)('a' + datePoint - 1)).ToString() + ")";
				Console.WriteLine("Updated version: " + buildName);

				UpdateSteamBuildVDF(buildName);

				// Write version code to version.txt
				var versionFilePath = PathFacade.GetFullPath(Dornenor.Properties.ContentRoot + "\\version.txt");
				AtomicFile.WriteText(versionFilePath, buildName, EncodingUtf8NoBom.Utf8NoBom);

				// Write the version title to the ui version page
				var modsTitleFilePath = PathFacade.GetFullPath(Dornenor.Properties.ContentRoot + "\\dornenor\\ui\\version.html");
				AtomicFile.WriteText(modsTitleFilePath, buildName);
			}

			var modManager = parser.BoolParameter("modmanager", false);

			if (parser.BoolParameter("silent", false)) {
				try {

					// Only the presence of removedUnusedCache matters, not its value.
					if (parser.Parameters.ContainsKey("removedUnusedCache"))
						ContentBuilderForm.RemoveUnusedCacheFiles(Dornenor.Properties.ContentRoot);

					if (parser.BoolParameter("csr", false)) {
						Logger.WriteLine("Converting csr files.");
						ContentBuilderForm.ConvertWavToCsr(Dornenor.Properties.ContentRoot);
					} else {
						Logger.WriteLine("Revalidating asset caches... in " + Dornenor.Properties.ContentRoot);
						ContentBuilderForm.DoAllSilent(modManager);
					}

					Logger.WriteLine("Done.");
					Environment.Exit(0);
				} catch (AggregateException ex) {
					if (ex.InnerException is ContentBuildException) {
						var cbx = (ContentBuildException)ex.InnerException;
						if (!cbx.Mod.IsNullOrEmpty()) {
							if (!cbx.Link.IsNullOrEmpty()) {
								AtomicFile.WriteText("ModException.txt", cbx.Mod + Environment.NewLine + cbx.Link);
							} else {
								AtomicFile.WriteText("ModException.txt", cbx.Mod + Environment.NewLine);
							}
						}
					}
					Logger.LogCriticalException("Dornenor.ContentBuilder.Program exited with exception", ex);
					Environment.Exit(1);
				} catch (ContentBuildException ex) {
					if (!ex.Mod.IsNullOrEmpty()) {
						if (!ex.Link.IsNullOrEmpty()) {
							AtomicFile.WriteText("ModException.txt", ex.Mod + Environment.NewLine + ex.Link);
						} else {
							AtomicFile.WriteText("ModException.txt", ex.Mod + Environment.NewLine);
						}
					}
					Logger.LogCriticalException("Dornenor.ContentBuilder.Program exited with exception", ex);
					Environment.Exit(1);
				} catch (Exception ex) {
					Logger.LogCriticalException("Dornenor.ContentBuilder.Program exited with exception", ex);
					Environment.Exit(1);
				}
			} else {
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new ContentBuilderForm());
			}
			ClientContext.Deinitialize(false);
			ServerContext.Deinitialize();
		}

		/// <summary>
		/// Replaces every line containing "desc" in quotes with a tab-indented desc entry holding
		/// the version, dropping anything else on that line; the file is rewritten as UTF-8.
		/// </summary>
		private static void UpdateSteamBuildVDF(string version) {
			string[] lines = File.ReadAllLines(PathFacade.GetFullPath(SteamBuildScriptFile));

			for (int i = 0; i < lines.Length; i++) {
				if (lines[i].Contains("\"desc\"")) {
					lines[i] = "\t\"desc\" \"" + version + "\"";
				}
			}

			File.WriteAllLines(PathFacade.GetFullPath(SteamBuildScriptFile), lines, System.Text.Encoding.UTF8);
		}
	}
}
