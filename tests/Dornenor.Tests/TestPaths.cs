using System;
using System.Diagnostics;
using System.IO;

// The windows' tests answer any modal dialog of the process and the server tests move shared
// addresses, so test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
// Mono's WinForms sends a window's awaits to the first thread that ever made a WinForms
// synchronization context: the mod manager's window thread lives for the whole run and must be
// that thread, so the launchers' short-lived window threads come last.
[assembly: Xunit.TestCollectionOrderer("Dornenor.Tests.LaunchersLast", "Dornenor.Tests")]

namespace Dornenor.Tests
{
    public sealed class LaunchersLast : Xunit.ITestCollectionOrderer
    {
        public System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> collections)
        {
            return System.Linq.Enumerable.OrderBy(collections, c => c.DisplayName == "Server addresses and windows" ? 1 : 0);
        }
    }

    /// <summary>Where the built programs are (bin/ at the root), and how to run one under Mono.</summary>
    internal static class TestPaths
    {
        public static readonly string Root = FindRoot();
        public static readonly string Bin = Path.Combine(Root, "bin");

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Dornenor.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("Dornenor.sln not found");
        }

        public static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dornenor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs a program from bin/ (or the path given) under Mono; gives exit code and output.</summary>
        public static (int ExitCode, string Output) Run(string exe, string args, string workingDir = null, int timeoutMs = 120000)
        {
            var psi = new ProcessStartInfo("mono", "--debug \"" + (Path.IsPathRooted(exe) ? exe : Path.Combine(Bin, exe)) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDir ?? Bin
            };
            using (var p = Process.Start(psi))
            {
                var stderr = p.StandardError.ReadToEndAsync();
                var stdout = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(timeoutMs))
                {
                    p.Kill();
                    throw new TimeoutException(exe + " " + args);
                }
                return (p.ExitCode, stdout + stderr.Result);
            }
        }
    }
}
