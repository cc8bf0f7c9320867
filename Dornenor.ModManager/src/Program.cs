/*
 * Reads command-line switches, builds a ModManagerForm, and then either shows the manager window
 * or runs exactly one action in its place: install a package file, install every .sxlmod in a
 * folder, remove one mod or all mods, update mods, build a translation package, or run a launcher
 * package check. The working directory is saved on entry and restored in a finally block, and any
 * action switch first moves it to the executable's folder. Each install or remove helper calls
 * form.SetupPaths, changes the mods, then runs the content builder. Errors go to the console in
 * silent mode and to dialogs otherwise. InstallPackage is shared by the single-file and folder
 * paths, and returns false to stop any further work.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.ToolUtilities;
using Dornenor.ToolUtilities.Forms;

#endregion

namespace Dornenor.ModManager
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			StartupPath.SetupCurrentPath();
			CommandLineParser cp = new CommandLineParser(args);
			
			// True when no command-line action was requested and the manager window should open;
			// any action switch below clears it.
			var showWindow = true;

			// Captured before any switch changes the working directory, so the finally block can
			// restore it even when parsing or the action throws.
			var oldCurDir = PathFacade.GetCurrentDirectory();
			try
			{
				// Kept nullable so the form's BuildOnInstall is only overwritten when the switch
				// was given and parsed.
				bool? buildOnInstall = null;
				string path = null;
				string filename = null;
				string steamLauncherCheckPath = null;
				try
				{
					//Parse paramters
					if (cp.Parameters.TryGetValue("path", out path))
						path = FileSystem.NormalizePath(path);

					// Anything but "true" or "false" (case-insensitive) is reported in the argument
					// error box and leaves the default, while the other switches are still parsed.
					if (cp.Parameters.TryGetValue("buildOnInstall", out string buildOnInstallValue))
					{
						if (bool.TryParse(buildOnInstallValue, out bool buildOnInstallParsed)) buildOnInstall = buildOnInstallParsed;
						else MessageBox.Show("/buildOnInstall takes true or false, not '" + buildOnInstallValue + "'.", "Program Arguments Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

					// When /path is missing or empty, the content root's current path is used,
					// made absolute and normalized.
					if (path.IsNullOrEmpty())
						path = FileSystem.NormalizePath(PathFacade.GetFullPath(ContentRoot.CurrentPath));

					// The last positional argument is the file, folder or mod name that the action
					// branches consume; with no arguments filename stays null.
					if (cp.HasArguments())
						filename = FileSystem.NormalizePath(cp.LastArgument());

					// important: SetCurrentDirectory MUST be set AFTER Dornenor.ContentRoot.CurrentPath is set, else this process 
					// will prevent the parent folder being named (E.g. "Dornenor") from being renamed, as the directory is permanently 
					// in use by this process.
					
					if (cp.BoolParameter("shortcutInstall", false)
						|| cp.BoolParameter("translationMod", false)
						|| cp.BoolParameter("installMod", false)
						|| cp.BoolParameter("installFolder", false)
						|| cp.BoolParameter("removeMod", false)
						|| cp.BoolParameter("removeAllMods", false)
						|| cp.BoolParameter("updateMods", false))
					{
						// Falls back to the environment's current directory when the assembly
						// location yields no directory part.
						PathFacade.DirectorySetCurrentDirectory(PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation()) ?? PathFacade.EnvironmentCurrentDirectory);
						showWindow = false;
					}
					
					if (cp.Parameters.ContainsKey("steamLauncherCheck"))
					{
						// set the current directory to the location of the modmanager.exe, to allow for the content folder to be renamed.
						PathFacade.DirectorySetCurrentDirectory(PathFacade.GetDirectoryName(PathFacade.GetAssemblyLocation()) ?? PathFacade.EnvironmentCurrentDirectory);
						// Only the key's presence decides this mode; its value is the path later
						// handed to PerformModPackagesCheck.
						steamLauncherCheckPath = cp.Parameters["steamLauncherCheck"];
						showWindow = false;
					}
					
					
				}
				catch (Exception e)
				{
					// Parsing stops at the first exception, but the program carries on with
					// whatever was set before it, so the window may still open or an action may
					// still run.
					MessageBox.Show(e.Message, "Program Arguments Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				
				// The form is created in every mode because each action works through its methods;
				// showWindow is passed through to it.
				var modForm = new ModManagerForm(path, showWindow);
				
				if (buildOnInstall != null) 
					modForm.BuildOnInstall = (bool)buildOnInstall;

				// Only one branch runs, so the order sets precedence when several switches are
				// given; for example, /shortcutInstall wins over /installMod.
				if (showWindow)
				{
					Lansatia.Base.Logging.ConsoleHandler.HideConsole();
					Application.Run(modForm);
				}
				else if (cp.BoolParameter("shortcutInstall", false))
				{
					// The non-silent install: errors and success are shown in dialogs, and the
					// content builder runs through the form's progress call.
					InstallPackageFile(modForm, filename, false);
				}
				else if (cp.Parameters.ContainsKey("steamLauncherCheck"))
				{
					Lansatia.Base.Logging.ConsoleHandler.HideConsole();
					modForm.PerformModPackagesCheck(steamLauncherCheckPath, true);
				}
				else if (cp.BoolParameter("translationMod", false))
				{
					modForm.CreateAndUploadTranslationPackage(filename);
				}
				else if (cp.BoolParameter("installMod", false))
				{
					InstallPackageFile(modForm, filename, true);
				}
				else if (cp.BoolParameter("installFolder", false))
				{
					InstallPackageFolder(modForm, filename);
				}
				else if (cp.BoolParameter("removeMod", false))
				{
					RemoveMod(modForm, filename);
				}
				else if (cp.BoolParameter("removeAllMods", false))
				{
					RemoveAllMods(modForm);
				}
				else if (cp.BoolParameter("updateMods", false))
				{
					modForm.ForceDownloadModsSilent();
				}
			}
			finally
			{
				// Restores the directory saved on entry, whichever branch ran or threw.
				PathFacade.DirectorySetCurrentDirectory(oldCurDir);
			}
		}

		/// <summary>
		/// Accepts a path or a name and uses only the name without its extension, so
		/// "C:\mods\Foo.sxlmod" becomes "Foo". If removal throws, the content builder is skipped.
		/// </summary>
		private static void RemoveMod(ModManagerForm form, string modname)
		{
			form.SetupPaths();
			modname = PathFacade.GetFileNameWithoutExtension(modname);
			Console.WriteLine("Removing the mod: " + modname);
			try
			{
				form.RemoveMod(modname, true);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error occured when removing the mod: " + modname);
				Console.WriteLine(e);
				return;
			}
			try
			{
				form.RunContentBuilderInSync();
				Console.WriteLine("Successfully removed the mod: " + modname + ".");
			}
			catch (Exception e)
			{
				Console.WriteLine("Error occured when running content builder.");
				Console.WriteLine(e);
			}
		}

		/// <summary>
		/// Unlike RemoveMod, the content builder still runs when removing the mods throws.
		/// </summary>
		private static void RemoveAllMods(ModManagerForm form)
		{
			form.SetupPaths();
			Console.WriteLine("Trying to remove all mods.");
			try
			{
				form.RemoveAllMods();
			}
			catch (Exception e)
			{
				Console.WriteLine("Error occured when removing all modded files.");
				Console.WriteLine(e.ToString());
			}
			try
			{
				form.RunContentBuilderInSync();
				Console.WriteLine("Successfully removed all mods.");
			}
			catch (Exception e)
			{
				Console.WriteLine("Error occured when running content builder.");
				Console.WriteLine(e);
			}
		}

		private static void InstallPackageFolder(ModManagerForm form, string folder)
		{
			form.SetupPaths();
			// An empty argument or the word "this" (any case, surrounding spaces ignored) means
			// the current directory, which Main has set to the executable's folder for this
			// switch.
			if (folder.IsNullOrEmpty() || folder.Trim().ToLower() == "this")
			{
				folder = PathFacade.EnvironmentCurrentDirectory;
			}
			Console.WriteLine("Installing all mods in the folder " + folder);
			// Only top-level .sxlmod files are taken; subfolders are not searched.
			var sxlmodFiles = PathFacade.DirectoryGetFiles(folder, "*.sxlmod", SearchOption.TopDirectoryOnly);
			foreach (var filePath in sxlmodFiles)
			{
				// The first failing package ends the whole run: packages installed before it stay
				// installed, and the content builder is not run.
				if (!InstallPackage(form, filePath, true))
					return;
			}
			try
			{
				form.RunContentBuilderInSync();
				Console.WriteLine("Successfully installed all mods in the folder: " + folder);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error occured when running content builder.");
				Console.WriteLine(e.ToString());
			}
		}

		/// <summary>
		/// silent selects console output with a blocking build, or dialogs with the form's
		/// RunContentBuilder call.
		/// </summary>
		private static void InstallPackageFile(ModManagerForm form, string sourcePackagePath, bool silent)
		{
			form.SetupPaths();
			if (!InstallPackage(form, sourcePackagePath, silent))
				return;
			try
			{
				if (silent == true)
				{
					form.RunContentBuilderInSync();
					Console.WriteLine("Successfully installed " + sourcePackagePath);
				}
				else
				{
					form.RunContentBuilder(null, false, "Running Content Builder. Please wait...", false);
					MessageBox.Show(form, "Successfully installed " + PathFacade.GetFileName(sourcePackagePath), "Dornenor Sxlmod Installation");
				}
			}
			catch (Exception e)
			{
				if (silent == true)
				{
					Console.WriteLine("Error occured when running content builder.");
					Console.WriteLine(e.ToString());	
				}
				else
				{
					var errors = new List<object[]> { new object[] { sourcePackagePath, e.Message } };
					DialogMethods.DisplayErrors(form, errors, "Running Content Builder Error", "Failed to install Sxlmod:");					
				}
			}
		}

		/// <summary>
		/// Adds the package through the form, then uninstalls and reinstalls it. Returns false
		/// after reporting if AddExistingPackage filled the error list or if installing throws, and
		/// callers then skip the content builder. Each error entry pairs a subject with a message
		/// and is printed as "subject: message" in silent mode.
		/// </summary>
		private static bool InstallPackage(ModManagerForm form, string sourcePackagePath, bool silent)
		{
			Logger.WriteLine("Installing the package: " + sourcePackagePath);
			var errors = new List<object[]> { };
			var packageFile = form.AddExistingPackage(sourcePackagePath, errors, silent);
			if (errors.Count > 0)
			{
				if (silent == true)
				{
					var errorsText = new StringBuilder();
					foreach (var err in errors)
					{
						errorsText.Append(err[0]);
						errorsText.Append(": ");
						errorsText.AppendLine(err[1].ToString());
					}
					Console.WriteLine(errorsText);
				}
				else
					DialogMethods.DisplayErrors(form, errors, "Add Existing Sxlmod Error", "Failed to add Sxlmod:");
				return false;
			}
			try
			{
				// has to be uninstalled first. maybe some modders forget to change installPriority for mods.
				form.UninstallMod(packageFile, true);
				form.InstallPackage(packageFile, true, silent);
			}
			catch (Exception e)
			{
				if (silent == true)
				{
					Console.WriteLine("Error occured when installing the package: " + sourcePackagePath);
					Console.WriteLine(e.ToString());
				}
				else
				{
					// The list is still empty here, so the dialog shows only this exception, with
					// the package object as its subject.
					errors.Add(new object[] {packageFile, e.Message});
					DialogMethods.DisplayErrors(form, errors, "Install Sxlmod Error", "Failed to install Sxlmod:");
				}
				return false;
			}			
			return true;
		}
	}
}
