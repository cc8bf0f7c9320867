/*
 * Starts the launcher only when no other process with the same program name is running; otherwise
 * it restores and brings that process's window forward, or shows a notice. Main then reads the
 * branch and storage arguments and the server hosts from app settings. It starts a background
 * thread that registers a profile through NvidiaOptimus and runs LauncherForm on the STA thread
 * until the form closes.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Lansatia.Base;
using Dornenor.Auth;
using Dornenor.Launcher.Properties;

namespace Dornenor.Launcher {
    internal static class Program {

        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [System.Runtime.InteropServices.DllImport("USER32.DLL")] public static extern bool SetForegroundWindow(IntPtr hWnd);
        private const int SW_RESTORE = 9;
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static bool CheckForOtherInstance() {
            var currentProcess = Process.GetCurrentProcess();
            foreach (var process in Process.GetProcesses()) {
                // Names are compared case-insensitively, and ProgramName lets a Mono process be
                // matched by the .exe it runs.
                if (process.Id != currentProcess.Id && ProgramName(process).Equals(currentProcess.ProcessName, StringComparison.OrdinalIgnoreCase)) {
                    var didSomething = false;
                    // user32 is Windows-only: elsewhere neither call is made.
                    didSomething |= IsWindows && ShowWindow(process.MainWindowHandle, SW_RESTORE);
                    didSomething |= IsWindows && SetForegroundWindow(process.MainWindowHandle);
                    if (!didSomething) {
                        MessageBox.Show(currentProcess.ProcessName + " is already running.");
                    }
                    // Returning false tells Main to exit without starting anything.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Under Mono another program's ProcessName is the runtime's ("mono-sgen"); its command
        /// line names the .exe it runs.
        /// </summary>
        private static string ProgramName(Process process) {
            try {
                var commandLine = "/proc/" + process.Id + "/cmdline";
                if (!IsWindows && process.ProcessName.StartsWith("mono", StringComparison.OrdinalIgnoreCase) && File.Exists(commandLine)) {
                    // The cmdline file holds the arguments separated by NUL characters, and the
                    // first one ending in .exe is taken.
                    foreach (var argument in File.ReadAllText(commandLine).Split('\0')) {
                        if (argument.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) {
                            return Path.GetFileNameWithoutExtension(argument);
                        }
                    }
                }
                return process.ProcessName;
            } catch (Exception) {
                // Ended since it was listed (Mono then throws for its name).
                return "";
            }
        }

        [STAThread]
        static void Main(string[] args) {
            if (!CheckForOtherInstance()) {
                return;
            } 

            // The thread is created before the try so the finally block can pass it to
            // ThreadHelper.Dispose. IsBackground keeps it from holding the process open after the
            // form closes.
            var optimusThread = new Thread(OptimusRegister) {
                IsBackground = true
            };

            try {
                StartupPath.SetupCurrentPath();
                var arguments = new CommandLineParser(args);
                string branch;
                string storage;
                // TryGetValue leaves branch and storage null when an argument is absent, and
                // LauncherForm receives them that way.
                arguments.Parameters.TryGetValue("branch", out branch);
                arguments.Parameters.TryGetValue("storage", out storage);
                // The server addresses from Dornenor.Launcher.exe.config; the code's when unset.
                AuthPublicConstants.AuthServerHost = ConfigurationManager.AppSettings["AuthServerHost"] ?? AuthPublicConstants.AuthServerHost;
                AuthPublicConstants.LogServerHost = ConfigurationManager.AppSettings["LogServerHost"] ?? AuthPublicConstants.LogServerHost;

                optimusThread.Start();
                // Both settings must be made before the first window is created, which
                // Application.Run does.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new LauncherForm(branch, storage));
            } finally {
                ThreadHelper.Dispose(ref optimusThread);
            }
        }

        /// <summary>
        /// With this attribute the catch below also receives corrupted-state exceptions, such as
        /// access violations from native code, so a failed registration is logged instead of ending
        /// the process.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private static void OptimusRegister() {
            // Invariant culture keeps culture-sensitive formatting and parsing on this thread
            // independent of the user's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            try {
                NvidiaOptimus.RegisterProfile("Dornenor", "Dornenor.Client.exe", "Dornenor.Launcher.exe");
            } catch (Exception exception) {
                Logger.LogException(exception);
            }
        }
    }
}
