/*
 * Registers or removes the .sxlmod file association for the mod manager, adds inbound firewall
 * allow rules for the client and two server executables, and writes a marker file. Main reads the
 * command line and resolves paths from the current directory, then runs the association, firewall
 * and marker steps in that order. Association errors are caught separately, so the firewall step
 * and the marker still run after them. Any other exception is logged and ends the run. Tools
 * writes the association as keys under HKEY_CLASSES_ROOT and notifies the shell only when a
 * written value changed.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using NetFwTypeLib;
using Lansatia.Base;

namespace Dornenor.ElevatedSetup
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Called before any path is resolved, so rootPath and the override path below both
                // come from the current directory as it stands after this call.
                StartupPath.SetupCurrentPath();

                var parser = new CommandLineParser(args);

                var rootPath = PathFacade.GetFullPath(PathFacade.GetCurrentDirectory());

                // Defaults to true; passing false makes the association step remove the .sxlmod
                // keys instead of registering them.
                var associatePackages = parser.BoolParameter("associatePackages", true);

                try
                {
                    var overridepath = PathFacade.GetFullPath(PathFacade.Combine(
                        PathFacade.EnvironmentCurrentDirectory,
                        "Dornenor.ModManager.exe"));


                    // When run from the setup project's own Debug folder,
                    // "...\Dornenor\Dornenor.ElevatedSetup\bin\Debug\Dornenor.ModManager.exe"
                    // becomes
                    // "...\Dornenor\Dornenor.ModManager\bin\Debug\Dornenor.ModManager.exe", the
                    // mod manager project's Debug output; every other path is left unchanged.
                    if (overridepath.Contains(@"\Dornenor\Dornenor.ElevatedSetup\bin\Debug\Dornenor.ModManager.exe"))
                    {

                        overridepath = overridepath.Replace(
                            @"\Dornenor\Dornenor.ElevatedSetup\bin\Debug\Dornenor.ModManager.exe",
                            @"\Dornenor\Dornenor.ModManager\bin\Debug\Dornenor.ModManager.exe");
                    }




                    // Exceptions from either registering or removing are caught below, so a failed
                    // association does not skip the firewall rules or the marker file.
                    Tools.AssociateSxlmodWithModManager(overridepath, associatePackages);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                    Console.WriteLine();
                    Console.WriteLine();
                    Console.WriteLine("Error occured while registering the .sxl file extension, press <Enter> to continue.");

                    // The console waits for a key only when a debugger is attached; otherwise the
                    // run continues.
                    if (Debug.IsDebuggerAttached)
                    {
                        Console.ReadKey();
                    }
                }

                if (parser.BoolParameter("setupFirewall", true))
                {
                    var root = rootPath;

                    var clientpath = PathFacade.Combine(root, "Dornenor.Client.exe");
                    var serverpath = PathFacade.Combine(root, "Dornenor.Server.exe");
                    var servernoconsolepath = PathFacade.Combine(root, "Dornenor.Server.NoConsole.exe");

                    // All three calls run even if an earlier one fails, because each result goes
                    // to its own variable and the results are combined only afterwards;
                    // EnsureFirewallOpen logs its own failure reason.
                    var firewallSuccessClient = Firewall.EnsureFirewallOpen("Dornenor Client", clientpath);
                    var firewallSuccessServer = Firewall.EnsureFirewallOpen("Dornenor Server", serverpath);
                    var firewallSuccessServerNoConsole = Firewall.EnsureFirewallOpen("Dornenor Server NoConsole", servernoconsolepath);

                    if (!firewallSuccessClient || !firewallSuccessServer || !firewallSuccessServerNoConsole)
                    {
                        Console.WriteLine();
                        Console.WriteLine();
                        Console.WriteLine("Error occured trying to register firewall rules, press <Enter> to continue.");

                        if (Debug.IsDebuggerAttached)
                        {
                            Console.ReadKey();
                        }
                    }
                }

                {
                    // Written whether or not the association and firewall steps succeeded, because
                    // their failures are caught above; only an exception that reaches the outer
                    // catch skips it.
                    var dat = PathFacade.Combine(rootPath, "elevatedsetup1.dat");
                    AtomicFile.WriteText(dat, "Elevated Setup done upto version 201710271436", null);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);

                if (Debug.IsDebuggerAttached)
                {
                    Console.ReadKey();
                }
            }
        }
    }

    public static class Tools
    {
        public static void AssociateSxlmodWithModManager(string modManagerExePath, bool associate)
        {
            // Only registration needs the file to exist; with associate false the path serves only
            // to derive the progid, so removal still works after the executable is gone.
            if (associate && !PathFacade.FileExists(modManagerExePath))
                throw new Exception("Missing sxlmod installer: " + modManagerExePath);

            AssociateFileWithExe(modManagerExePath.Replace("/", "\\"), "/shortcutInstall \"%1\"", ".sxlmod", associate);
        }

        public static void AssociateFileWithExe(string exePath, string modManagerArgs, string fileExtension, bool register)
        {
            // For example, "C:\Game\Dornenor.ModManager.exe" with ".sxlmod" gives
            // "Dornenor.ModManager.sxlmod".
            var progid = PathFacade.GetFileNameWithoutExtension(exePath) + fileExtension;

            // Set during registration only when the command or icon value differs from what is
            // stored, and always set on removal, so re-registering unchanged values sends no shell
            // notification.
            var registrationChanged = false;

            if (register)
            {
                if (!PathFacade.FileExists(exePath))
                    throw new Exception("Missing executable: " + exePath);

                using (var classesRootKey = Registry.ClassesRoot.CreateSubKey(fileExtension))
                {
                    if (classesRootKey == null)
                        throw new Exception("Failed to create " + fileExtension + " key (you may not have sufficient permissions).");

                    //Set default association, but preserve previous value if present
                    var defaultProgid = classesRootKey.GetValue(null);
                    // An existing default progid is kept and reused, so a progid set earlier by
                    // another program stays the extension's default.
                    if (defaultProgid == null)
                    {
                        defaultProgid = progid;
                        classesRootKey.SetValue(null, defaultProgid, RegistryValueKind.String);
                    }

                    var launchArgument = "\"" + exePath + "\" " + modManagerArgs;

                    // The command is written under whichever progid is the extension's default, so
                    // when another program's progid was kept, its open command is replaced with
                    // ours; the shell fills in %1 with the opened file's path.
                    using (var progIdShellOpenCommandKey = Registry.ClassesRoot.CreateSubKey(defaultProgid + @"\shell\Open\command"))
                    {
                        if (progIdShellOpenCommandKey == null)
                            throw new Exception("Failed to create " + fileExtension + " key (you may not have sufficient permissions).");

                        // On a first run the key is new and its value is null, which differs from
                        // "\"C:\Game\Dornenor.ModManager.exe\" /shortcutInstall \"%1\"" and flags
                        // a change; a rerun with the same path finds an equal value and flags
                        // nothing.
                        if ((string)progIdShellOpenCommandKey.GetValue(null) != launchArgument)
                            registrationChanged = true;

                        progIdShellOpenCommandKey.SetValue(null, launchArgument);
                    }

                    // Refers to the executable's first icon resource (index 0), in the usual
                    // DefaultIcon format.
                    var icon = "\"" + exePath + "\",0";

                    using (var progIdDefaultIconKey = Registry.ClassesRoot.CreateSubKey(defaultProgid + @"\DefaultIcon"))
                    {
                        if (progIdDefaultIconKey == null)
                            throw new Exception("Failed to create " + fileExtension + " key (you may not have sufficient permissions).");

                        if ((string)progIdDefaultIconKey.GetValue(null) != icon)
                            registrationChanged = true;

                        progIdDefaultIconKey.SetValue(null, icon);
                    }
                }
            }
            else
            {
                registrationChanged = true;

                // Opened read-only; it returns null when the extension is not registered, so
                // removing a missing association throws here.
                using (var classesRootkey = Registry.ClassesRoot.OpenSubKey(fileExtension))
                {
                    if (classesRootkey == null)
                        throw new Exception("Failed to open " + fileExtension + " key (you may not have sufficient permissions).");

                    // With no default value, our own progid is assumed, so its tree is the one
                    // deleted.
                    object progId = classesRootkey.GetValue(null) ?? progid;

                    //We delete the program id of the file extension, only when it is our own: a
                    //progid of another application, reused at registration, stays
                    if (string.Equals((string)progId, progid, StringComparison.OrdinalIgnoreCase))
                        Registry.ClassesRoot.DeleteSubKeyTree((string)progId);
                }

                // The extension key and all its subkeys are deleted last, after its default value
                // has been read above.
                Registry.ClassesRoot.DeleteSubKeyTree(fileExtension);
            }

            // shell32 exists only on Windows; elsewhere there is no Explorer to notify.
            if (registrationChanged && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // SHCNE_ASSOCCHANGED with null items tells Explorer that file associations
                // changed, so it refreshes the icons and open commands it shows.
                NativeMethods.SHChangeNotify((uint)SHCNE.SHCNE_ASSOCCHANGED, (uint)SHCNF.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private enum SHCNE : uint
        {
            SHCNE_ASSOCCHANGED = 0x08000000
        }

        private enum SHCNF : uint
        {
            SHCNF_IDLIST = 0x0000
        }

        private static class NativeMethods
        {
            [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
        }
    }
}
