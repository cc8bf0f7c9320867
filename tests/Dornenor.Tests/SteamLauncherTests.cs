using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Auth;
using Dornenor.Services;
using Dornenor.SteamLauncher;
using Lansatia.Base;
using Xunit;

namespace Dornenor.Tests
{
    [Collection("Server addresses and windows")]
    public class SteamLauncherTests
    {
        [Fact]
        public void StartListsMissingFilesOrSendsCrashLogsRunsTheModCheckAndStartsTheClient()
        {
            // From bin/ as it is: the game files not built here are listed (the box answered), exit 1.
            var before = XWindows.Shown();
            var answer = XWindows.AnswerLater("Missing game files", before);
            var (code, output) = Run(TestPaths.Bin, "");
            Assert.True(answer.Result);
            Assert.Equal(1, code);
            Assert.Contains("These game files are missing:", output);
            Assert.Contains("\nCefSharp.dll\n", output);
            Assert.DoesNotContain("\nDornenor.Client.exe\n", output);

            // From a folder holding every critical file: the built programs, empty placeholders for
            // the rest, and in the mod manager's place the client stand-in, which prints what it gets.
            var bin = Directory.CreateDirectory(Path.Combine(TestPaths.NewTempDir(), "bin")).FullName;
            foreach (var file in Directory.GetFiles(TestPaths.Bin).Where(f => f.EndsWith(".exe") || f.EndsWith(".dll") || f.EndsWith(".config")))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            foreach (var file in CriticalFileCheck.GetCriticalFiles(bin).Where(f => !File.Exists(f)))
                File.WriteAllBytes(file, new byte[0]);
            File.Copy(Path.Combine(TestPaths.Bin, "Dornenor.Client.exe"), Path.Combine(bin, "Dornenor.ModManager.exe"), true);
            Directory.CreateDirectory(Path.Combine(bin, "content"));
            File.WriteAllText(Path.Combine(bin, "content", "version.txt"), "Test 1.2.3 (240101a)");
            var crashLogs = Directory.CreateDirectory(Path.Combine(bin, "crashlogs")).FullName;
            File.WriteAllText(Path.Combine(crashLogs, "game.crash"), "crash");
            var received = TestPaths.NewTempDir();
            var port = AuthTests.FreePort();
            var config = Path.Combine(bin, "Dornenor.SteamLauncher.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://log.game.example", "http://127.0.0.1:" + port));
            using (var server = new LogServer(port, received))
            {
                server.Start();
                before = XWindows.Shown();
                answer = XWindows.AnswerLater("Crash logs", before);
                (code, output) = Run(bin, "one \"two words\"");
                Assert.True(answer.Result);
            }
            Assert.Equal(0, code);
            var check = output.IndexOf("arguments: /steamLauncherCheck=Test 1.2.3 (240101a)\n", StringComparison.Ordinal);
            var client = output.IndexOf("arguments: one two words\n", StringComparison.Ordinal);
            Assert.True(check >= 0 && client > check, output);
            Assert.Contains("logs/game.crash", LauncherTests.ZipEntries(Directory.GetFiles(received).Single()));
            Assert.False(File.Exists(Path.Combine(crashLogs, "game.crash")));
        }

        /// <summary>
        /// Runs the Steam launcher from folder under Mono: its exit code, and its output with that
        /// of the programs it starts. A run still going after two minutes is stopped.
        /// </summary>
        private static (int, string) Run(string folder, string arguments)
        {
            var start = new ProcessStartInfo("mono", "--debug \"" + Path.Combine(folder, "Dornenor.SteamLauncher.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = folder
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("Dornenor.SteamLauncher.exe " + arguments);
                }
                Assert.True(output.Wait(60000) && errors.Wait(60000));
                return (process.ExitCode, output.Result + errors.Result);
            }
        }

        [Fact]
        public void CriticalFileCheckGivesTheMissingFilesOfABinFolder()
        {
            var bin = TestPaths.NewTempDir();
            var critical = CriticalFileCheck.GetCriticalFiles(bin);
            foreach (var file in critical.Where(f => Path.GetFileName(f) != "FNA.dll" && Path.GetFileName(f) != "Dornenor.Client.exe"))
                File.WriteAllBytes(file, new byte[0]);
            Assert.Equal(new[] { Path.Combine(bin, "Dornenor.Client.exe"), Path.Combine(bin, "FNA.dll") },
                CriticalFileCheck.MissingCriticalFiles(bin).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal(critical.Count, CriticalFileCheck.MissingCriticalFiles(Path.Combine(bin, "absent")).Count);
        }

        [Fact]
        public void CrashLogClientSendsTheLogsOrSaysWhyNot()
        {
            var storage = TestPaths.NewTempDir();
            var crashLogs = Directory.CreateDirectory(Path.Combine(storage, "bin", "crashlogs")).FullName;
            File.WriteAllText(Path.Combine(crashLogs, "a.crash"), "crash a");
            var user = BlobAllocator.Blob(true);
            user.SetString("name", "ann");
            var received = TestPaths.NewTempDir();
            var host = AuthPublicConstants.LogServerHost;
            var port = AuthTests.FreePort();
            AuthPublicConstants.LogServerHost = "http://127.0.0.1:" + port;
            try
            {
                string error;
                Assert.True(CrashLogClient.HasCrashlogsToSend(storage));
                using (var server = new LogServer(port, received))
                {
                    server.Start();
                    Assert.True(CrashLogClient.SendCrashLogs(user, storage, out error), error);
                }
                Assert.False(CrashLogClient.HasCrashlogsToSend(storage));
                var zip = Directory.GetFiles(received).Single();
                Assert.Equal(new[] { "loginfo.txt", "logs/a.crash" }, LauncherTests.ZipEntries(zip));
                using (var archive = ZipFile.OpenRead(zip))
                using (var reader = new StreamReader(archive.GetEntry("loginfo.txt").Open()))
                    Assert.Contains("\"ann\"", reader.ReadToEnd());

                // The server is gone: the log stays for the next attempt.
                File.WriteAllText(Path.Combine(crashLogs, "b.crash"), "crash b");
                Assert.False(CrashLogClient.SendCrashLogs(user, storage, out error));
                Assert.Equal("Failed to contact http://127.0.0.1:" + port, error);
                Assert.True(File.Exists(Path.Combine(crashLogs, "b.crash")));
            }
            finally
            {
                AuthPublicConstants.LogServerHost = host;
            }
        }
    }
}
