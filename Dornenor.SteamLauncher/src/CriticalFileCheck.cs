/*
 * Checks that a fixed set of executables and libraries exists in a bin folder.
 * MissingCriticalFiles resolves the folder against the current directory, lists its top-level
 * files and subtracts them from the set that GetCriticalFiles builds from the same resolved path,
 * leaving the full paths that were not found. Both sides are full paths in a HashSet<string> with
 * its default ordinal comparer, so a file counts as present only when its path matches exactly,
 * letter case included.
 */
using System.Collections.Generic;
using System.IO;
using Lansatia.Base;

namespace Dornenor.SteamLauncher {
	internal sealed class CriticalFileCheck {
		
		public static HashSet<string> MissingCriticalFiles(string binPath) {
			// binPath may be relative or absolute; combining it with the current directory and
			// taking the full path yields one absolute path, which both the listing and the
			// expected set then share.
			var pathToBin = PathFacade.GetFullPath(PathFacade.Combine(PathFacade.EnvironmentCurrentDirectory, binPath));
			// When the resolved path lies in the launcher's Debug output, the check is pointed at
			// the client's Debug output folder instead.
			if (pathToBin.Contains(@"\Dornenor\Dornenor.SteamLauncher\bin\Debug")) {
				pathToBin = pathToBin.Replace(@"\Dornenor\Dornenor.SteamLauncher\bin\Debug", @"\Dornenor\Dornenor.Client\bin\Debug");
			}
			
			string[] files;
			if (PathFacade.DirectoryExists(pathToBin)) {
				files = PathFacade.DirectoryGetFiles(pathToBin, "*", SearchOption.TopDirectoryOnly);
			} else {
				// A missing folder counts as empty, so every critical file is then reported
				// missing.
				files = new string[0];
			}

			var expectedFiles = GetCriticalFiles(pathToBin);
			// Removes each expected path that exists on disk; extra files in the folder are
			// ignored.
			expectedFiles.ExceptWith(files);

			return expectedFiles;
		}

		/// <summary>
		/// Builds a new set on each call, so callers may change the returned set freely; for a path
		/// C:\Game\bin each entry reads like C:\Game\bin\FNA.dll.
		/// </summary>
		public static HashSet<string> GetCriticalFiles(string path) {
			// Only these files are used when doing the CriticalFileCheck, a missing file will
			// just have to be noticed by some other means, computational waste from this is not
			// worth it. 
			var files = new HashSet<string>{
				PathFacade.Combine(path, "CefSharp.BrowserSubprocess.exe"),
				PathFacade.Combine(path, "Dornenor.AssetManager.exe"),
				PathFacade.Combine(path, "Dornenor.Client.exe"),
				PathFacade.Combine(path, "Dornenor.ContentBuilder.exe"),
				PathFacade.Combine(path, "Dornenor.ElevatedSetup.exe"),
				PathFacade.Combine(path, "Dornenor.ModManager.exe"),
				PathFacade.Combine(path, "Dornenor.Server.exe"),
				PathFacade.Combine(path, "Dornenor.Server.NoConsole.exe"),
				PathFacade.Combine(path, "Dornenor.ServerWizard.exe"),
				PathFacade.Combine(path, "Dornenor.SteamLauncher.exe"),
				PathFacade.Combine(path, "CefSharp.BrowserSubprocess.Core.dll"),
				PathFacade.Combine(path, "CefSharp.Core.dll"),
				PathFacade.Combine(path, "CefSharp.dll"),
				PathFacade.Combine(path, "d3dcompiler_43.dll"),
				PathFacade.Combine(path, "d3dcompiler_47.dll"),
				PathFacade.Combine(path, "FNA.dll"),
				PathFacade.Combine(path, "libcef.dll"),
				PathFacade.Combine(path, "libEGL.dll"),
				PathFacade.Combine(path, "libGLESv2.dll"),
				PathFacade.Combine(path, "libjpeg-9.dll"),
				PathFacade.Combine(path, "libogg-0.dll"),
				PathFacade.Combine(path, "libpng16-16.dll"),
				PathFacade.Combine(path, "libtheoradec-1.dll"),
				PathFacade.Combine(path, "libtheorafile.dll"),
				PathFacade.Combine(path, "libvorbis-0.dll"),
				PathFacade.Combine(path, "libvorbisfile.dll"),
				PathFacade.Combine(path, "LZ4Net.dll"),
				PathFacade.Combine(path, "FNA3D.dll"),
				PathFacade.Combine(path, "NetMQ.dll"),
				PathFacade.Combine(path, "Newtonsoft.Json.dll"),
				PathFacade.Combine(path, "Open.Nat.dll"),
				PathFacade.Combine(path, "Lansatia.Base.dll"),
				PathFacade.Combine(path, "SDL2.dll"),
				PathFacade.Combine(path, "SDL2_image.dll"),
				PathFacade.Combine(path, "Simplex.dll"),
				PathFacade.Combine(path, "soft_oal.dll"),
				PathFacade.Combine(path, "Interop.NetFwTypeLib.dll"),
				PathFacade.Combine(path, "Dornenor.Auth.dll"),
				PathFacade.Combine(path, "Dornenor.Checks.dll"),
				PathFacade.Combine(path, "Dornenor.dll"),
				PathFacade.Combine(path, "Dornenor.OggVorbis.dll"),
				PathFacade.Combine(path, "Dornenor.ToolUtilities.dll"),
				PathFacade.Combine(path, "Dornenor.Trace.dll"),
				PathFacade.Combine(path, "Dornenor.ValueSource.dll"),
				PathFacade.Combine(path, "steam_api64.dll"),
				PathFacade.Combine(path, "Steamworks.NET.dll"),
				PathFacade.Combine(path, "YarnSpinner.dll"),
				PathFacade.Combine(path, "zlib1.dll"),
				PathFacade.Combine(path, "FAudio.dll"),
				PathFacade.Combine(path, "Galaxy64.dll"),
				PathFacade.Combine(path, "GalaxyCSharp.dll"),
				PathFacade.Combine(path, "GalaxyCSharpGlue.dll")
			};

			return files;
		}
	}
}
