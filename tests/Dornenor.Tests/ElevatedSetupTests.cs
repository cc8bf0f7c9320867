using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Dornenor.Tests
{
    /// <summary>
    /// Runs Dornenor.ElevatedSetup.exe under Mono in a temp folder holding copies of what it needs.
    /// Mono keeps HKEY_CLASSES_ROOT under MONO_REGISTRY_PATH, so each run gets the folder's own
    /// registry and the machine's is never touched.
    /// </summary>
    public class ElevatedSetupTests
    {
        private static string NewSetupFolder(bool withModManager = true)
        {
            var dir = TestPaths.NewTempDir();
            foreach (var file in Directory.GetFiles(TestPaths.Bin, "*.dll"))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            File.Copy(Path.Combine(TestPaths.Bin, "Dornenor.ElevatedSetup.exe"), Path.Combine(dir, "Dornenor.ElevatedSetup.exe"));
            if (withModManager)
                File.Copy(Path.Combine(TestPaths.Bin, "Dornenor.ModManager.exe"), Path.Combine(dir, "Dornenor.ModManager.exe"));
            return dir;
        }

        private static string RunSetup(string dir, string args)
        {
            var psi = new ProcessStartInfo("mono", "--debug Dornenor.ElevatedSetup.exe " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = dir
            };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            using (var p = Process.Start(psi))
            {
                var stderr = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), "the setup did not finish");
                Assert.Equal(0, p.ExitCode);
                return output + stderr.Result;
            }
        }

        /// <summary>The default value of a HKEY_CLASSES_ROOT key as Mono stores it (one lower-case folder per key, values in values.xml), or null.</summary>
        private static string ClassesRootDefault(string dir, string key)
        {
            var file = Path.Combine(new[] { dir, "registry", "ClassesRoot" }.Concat(key.ToLowerInvariant().Split('\\')).Concat(new[] { "values.xml" }).ToArray());
            if (!File.Exists(file))
                return null;
            return XDocument.Load(file).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == "")?.Value;
        }

        /// <summary>Writes the default value of a top-level HKEY_CLASSES_ROOT key as Mono stores it.</summary>
        private static void SetClassesRootDefault(string dir, string key, string value)
        {
            var folder = Directory.CreateDirectory(Path.Combine(dir, "registry", "ClassesRoot", key.ToLowerInvariant())).FullName;
            new XElement("values", new XElement("value", new XAttribute("name", ""), new XAttribute("type", "string"), value)).Save(Path.Combine(folder, "values.xml"));
        }

        [Fact]
        public void SetupAssociatesSxlmodWithTheModManagerAndFalseRemovesIt()
        {
            var dir = NewSetupFolder();
            var modManager = "\"" + Path.Combine(dir, "Dornenor.ModManager.exe").Replace('/', '\\') + "\"";

            RunSetup(dir, "/setupFirewall=false");
            Assert.Equal("Dornenor.ModManager.sxlmod", ClassesRootDefault(dir, ".sxlmod"));
            Assert.Equal(modManager + " /shortcutInstall \"%1\"", ClassesRootDefault(dir, @"Dornenor.ModManager.sxlmod\shell\Open\command"));
            Assert.Equal(modManager + ",0", ClassesRootDefault(dir, @"Dornenor.ModManager.sxlmod\DefaultIcon"));

            RunSetup(dir, "/associatePackages=false /setupFirewall=false");
            Assert.False(Directory.Exists(Path.Combine(dir, "registry", "ClassesRoot", ".sxlmod")));
            Assert.False(Directory.Exists(Path.Combine(dir, "registry", "ClassesRoot", "dornenor.modmanager.sxlmod")));

            // .sxlmod already names another program's progid: the setup reuses it, and removal leaves it.
            dir = NewSetupFolder();
            SetClassesRootDefault(dir, ".sxlmod", "Other.sxlmod");
            SetClassesRootDefault(dir, "Other.sxlmod", "Other package");
            RunSetup(dir, "/setupFirewall=false");
            Assert.NotNull(ClassesRootDefault(dir, @"Other.sxlmod\shell\Open\command"));
            RunSetup(dir, "/associatePackages=false /setupFirewall=false");
            Assert.Equal("Other package", ClassesRootDefault(dir, "Other.sxlmod"));
        }

        [Fact]
        public void SetupOpensTheFirewallOnceForEachProgram()
        {
            var dir = NewSetupFolder();
            var rules = Path.Combine(dir, "firewall.rules");

            RunSetup(dir, "/setupFirewall=false");
            Assert.False(File.Exists(rules));

            RunSetup(dir, "");
            RunSetup(dir, "");
            var lines = File.ReadAllLines(rules);
            Assert.Equal(new[] { "Dornenor Client", "Dornenor Server", "Dornenor Server NoConsole" }, lines.Select(l => l.Split('\t')[0]));
            Assert.Equal(Path.Combine(dir, "Dornenor.Server.exe"), lines[1].Split('\t')[1]);
        }

        [Fact]
        public void SetupWritesTheMarkerEvenWhenTheAssociationFails()
        {
            var dir = NewSetupFolder(withModManager: false);

            var output = RunSetup(dir, "/setupFirewall=false");

            Assert.Contains("Missing sxlmod installer", output);
            Assert.DoesNotContain("ThreadAbortException", output); // the log writer's end at exit is no error
            Assert.Null(ClassesRootDefault(dir, ".sxlmod"));
            Assert.Equal("Elevated Setup done upto version 201710271436", File.ReadAllText(Path.Combine(dir, "elevatedsetup1.dat")));
        }
    }
}
