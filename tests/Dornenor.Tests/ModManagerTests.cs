using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Dornenor.ModManager;
using Dornenor.Platform;
using Dornenor.ToolUtilities.Forms;
using Xunit;

namespace Dornenor.Tests
{
    /// <summary>
    /// The mod manager on a content root made by hand: command-line actions run the program under
    /// Mono; window jobs drive ModManagerForm on one UI thread, where every modal prompt is answered
    /// Yes and its caption recorded. Packages are made by the window's Create New Mod.
    /// </summary>
    public class ModManagerTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir();
        private string Root => Path.Combine(_dir, "game", "root");
        private string Mods => Path.Combine(Root, "mods");
        private string Packages => Path.Combine(_dir, "game", "LocalContent", "packages");
        private string Workshop => Path.Combine(_dir, "workshop");

        public ModManagerTests()
        {
            Directory.CreateDirectory(Mods);
            Directory.CreateDirectory(Packages);
            File.WriteAllText(Path.Combine(Root, "version.txt"), "1.0");
            PlatformManager.WorkshopFolder = Workshop;
            ModManagerUi.Seen.Clear();
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // ---- helpers ----

        /// <summary>Writes the files under mods/ and makes their package with the window's Create New Mod.</summary>
        private string CreateMod(string name, params string[] files)
        {
            foreach (var file in files)
                WriteFile(Path.Combine(Mods, file), "content of " + file);
            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Click(form, "miNewCreateNew");
                var dialog = Application.OpenForms.OfType<CreateModDialog>().Single();
                dialog.Controls["tbName"].Text = name;
                dialog.Controls["tbAuthor"].Text = "Tester";
                dialog.Controls["tbTags"].Text = "test, tools";
                ((Button)dialog.Controls["btnOk"]).PerformClick();
            });
            return Path.Combine(Packages, name + ".sxlmod");
        }

        private static void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static string[] Entries(string package)
        {
            using (var zip = ZipFile.OpenRead(package))
                return zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        private static string EntryText(string package, string name)
        {
            using (var zip = ZipFile.OpenRead(package))
            using (var reader = new StreamReader(zip.GetEntry(name).Open()))
                return reader.ReadToEnd();
        }

        private string[] ModFiles()
        {
            return Directory.GetFiles(Mods, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(Mods.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        private (int ExitCode, string Output) RunManager(string args)
        {
            return TestPaths.Run("Dornenor.ModManager.exe", args + " \"/path=" + Root + "\"");
        }

        /// <summary>
        /// A package made here by Create New Mod, moved out of packages/ and its folder cleared, as a
        /// package brought to another installation.
        /// </summary>
        private string MakePackage(string name, params string[] files)
        {
            var made = CreateMod(name, files);
            var package = Path.Combine(_dir, name + ".sxlmod");
            File.Move(made, package);
            Directory.Delete(Path.Combine(Mods, name), true);
            File.Delete(Path.Combine(Mods, name + ".manifest"));
            return package;
        }

        private static PackageInstallationState State(ModManagerForm form, string name)
        {
            return (PackageInstallationState)ModManagerUi.List(form).Items.Cast<ListViewItem>().Single(item => item.SubItems[1].Text == name).Tag;
        }

        /// <summary>Runs the job with the current directory at bin/, where the builder sits beside the mod manager.</summary>
        private static void InBin(Action job)
        {
            var old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = TestPaths.Bin;
            try { job(); }
            finally { Environment.CurrentDirectory = old; }
        }

        // ---- tests ----

        [Fact]
        public void CreateNewModPacksTheModFolderWithBackslashEntries()
        {
            var package = CreateMod("MyMod", "MyMod/notes.txt", "MyMod/sub/data.txt");

            Assert.Equal(new[] { @"MyMod\notes.txt", @"MyMod\sub\data.txt", "manifest" }, Entries(package));
            var manifest = EntryText(package, "manifest");
            Assert.Contains("\"MyMod/sub/data.txt\"", manifest);
            Assert.Contains("\"Tester\"", manifest);
            Assert.Empty(ModManagerUi.Seen);
        }

        // ---- command line ----

        [Fact]
        public void InstallModInstallsTheFilesWritesTheManifestAndRunsTheBuilder()
        {
            var package = MakePackage("MyMod", "MyMod/notes.txt", "MyMod/sub/data.txt");

            var (code, output) = RunManager("/installMod \"" + package + "\"");

            Assert.Equal(0, code);
            Assert.Contains("Running Content Builder.", output);
            Assert.Contains("Successfully installed " + package, output);
            Assert.Equal(new[] { "MyMod.manifest", "MyMod/notes.txt", "MyMod/sub/data.txt" }, ModFiles());
            Assert.True(File.Exists(Path.Combine(Packages, "MyMod.sxlmod")));
        }

        [Fact]
        public void InstallModReportsMissingAndInvalidPackagesAndInstallsNothing()
        {
            var missing = Path.Combine(_dir, "missing.sxlmod");
            var (code, output) = RunManager("/installMod \"" + missing + "\"");
            Assert.Equal(0, code);
            Assert.Contains(missing + ": ", output);

            // A file the manifest does not list, and an entry climbing out of mods/, are refused.
            var extra = MakePackage("Extra", "Extra/a.txt");
            using (var zip = ZipFile.Open(extra, ZipArchiveMode.Update))
                zip.CreateEntry(@"Extra\unlisted.txt");
            output = RunManager("/installMod \"" + extra + "\"").Output;
            Assert.Contains("Manifest does not match mod files!", output);
            var climbing = Path.Combine(_dir, "Climbing.zip");
            using (var zip = ZipFile.Open(climbing, ZipArchiveMode.Create))
                zip.CreateEntry(@"Climbing\..\..\escaped.txt");
            output = RunManager("/installMod \"" + climbing + "\"").Output;
            Assert.Contains("Parent directory traversal not allowed", output);

            Assert.DoesNotContain("Running Content Builder", output);
            Assert.Empty(ModFiles());
            Assert.False(File.Exists(Path.Combine(Packages, "Extra.sxlmod")));
        }

        [Fact]
        public void InstallModOfAPlainZipGeneratesItsManifest()
        {
            var zipPath = Path.Combine(_dir, "Plain.zip");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("Plain/readme.txt").Open()))
                    writer.Write("plain");

            var output = RunManager("/installMod \"" + zipPath + "\" /buildOnInstall=false").Output;

            Assert.Contains("Successfully installed", output);
            Assert.Equal(new[] { "Plain.manifest", "Plain/readme.txt" }, ModFiles());
            Assert.Contains("\"Plain/readme.txt\"", EntryText(Path.Combine(Packages, "Plain.sxlmod"), "manifest"));
        }

        [Fact]
        public void BuildOnInstallFalseSkipsTheBuilder()
        {
            var package = MakePackage("MyMod", "MyMod/notes.txt");

            var output = RunManager("/installMod \"" + package + "\" /buildOnInstall=false").Output;

            Assert.Contains("Successfully installed", output);
            Assert.DoesNotContain("Running Content Builder", output);
            Assert.Equal(new[] { "MyMod.manifest", "MyMod/notes.txt" }, ModFiles());
        }

        [Fact]
        public void InstallFolderInstallsEveryTopLevelPackageThenBuildsOnce()
        {
            var folder = Path.Combine(_dir, "incoming");
            Directory.CreateDirectory(Path.Combine(folder, "nested"));
            File.Move(MakePackage("One", "One/a.txt"), Path.Combine(folder, "One.sxlmod"));
            File.Move(MakePackage("Two", "Two/b.txt"), Path.Combine(folder, "Two.sxlmod"));
            File.Move(MakePackage("Deep", "Deep/c.txt"), Path.Combine(folder, "nested", "Deep.sxlmod"));

            var (code, output) = RunManager("/installFolder \"" + folder + "\"");

            Assert.Equal(0, code);
            Assert.Contains("Successfully installed all mods in the folder", output);
            Assert.Single(output.Split(new[] { "Running Content Builder." }, StringSplitOptions.None).Skip(1));
            Assert.Equal(new[] { "One.manifest", "One/a.txt", "Two.manifest", "Two/b.txt" }, ModFiles());
        }

        [Fact]
        public void RemoveModRemovesExactlyTheUnchangedInstalledFiles()
        {
            var package = MakePackage("MyMod", "MyMod/notes.txt", "MyMod/sub/data.txt");
            RunManager("/installMod \"" + package + "\" /buildOnInstall=false");
            File.WriteAllText(Path.Combine(Mods, "MyMod", "notes.txt"), "edited by the user");
            File.WriteAllText(Path.Combine(Mods, "MyMod", "extra.txt"), "added by the user");

            var (code, output) = RunManager("/removeMod MyMod");

            Assert.Equal(0, code);
            Assert.Contains("Successfully removed the mod: MyMod.", output);
            Assert.Equal(new[] { "MyMod/extra.txt", "MyMod/notes.txt" }, ModFiles());

            output = RunManager("/removeMod Unknown").Output;
            Assert.Contains("Error occured when removing the mod: Unknown", output);
            Assert.DoesNotContain("Running Content Builder", output);
        }

        [Fact]
        public void RemoveAllModsEmptiesTheModsFolder()
        {
            RunManager("/installMod \"" + MakePackage("MyMod", "MyMod/notes.txt") + "\" /buildOnInstall=false");
            File.WriteAllText(Path.Combine(Mods, "MyMod", "extra.txt"), "added by the user");

            var (code, output) = RunManager("/removeAllMods");

            Assert.Equal(0, code);
            Assert.Contains("Successfully removed all mods.", output);
            Assert.True(Directory.Exists(Mods));
            Assert.Empty(ModFiles());
        }

        [Fact]
        public void UpdateModsDownloadsEverySubscribedWorkshopItem()
        {
            // The program's workshop folder is its default, "Workshop" beside the exe.
            var workshop = Path.Combine(TestPaths.Bin, "Workshop");
            var package = MakePackage("FromWorkshop", "FromWorkshop/a.txt");
            try
            {
                Directory.CreateDirectory(Path.Combine(workshop, "items", "7", "content"));
                File.Copy(package, Path.Combine(workshop, "items", "7", "content", "FromWorkshop.sxlmod"));

                var (code, output) = RunManager("/updateMods");

                Assert.Equal(0, code);
                Assert.Contains("Status: Downloaded 1 workshop items.", output);
                Assert.True(File.Exists(Path.Combine(workshop, "downloads", "7", "FromWorkshop.sxlmod")));
            }
            finally
            {
                Directory.Delete(workshop, true);
            }
        }

        [Fact]
        public void SteamLauncherCheckRebuildsForANewVersionAndRecordsIt()
        {
            RunManager("/installMod \"" + MakePackage("MyMod", "MyMod/notes.txt") + "\" /buildOnInstall=false");
            var record = Path.Combine(Packages, "sxlmods.manifest");
            File.WriteAllText(record, "{ \"version\": \"1\", \"needToRunContentBuilder\": false, \"packages\": [ \""
                + Root + "/../LocalContent/packages/MyMod.sxlmod\" ] }");

            var (code, output) = RunManager("/steamLauncherCheck=2");

            Assert.Equal(0, code);
            Assert.Contains("Saving version file.", output);
            var text = File.ReadAllText(record);
            Assert.Contains("\"version\": \"2\"", text);
            Assert.Contains("\"needToRunContentBuilder\": false", text);
        }

        [Fact]
        public void TranslationModIsRefusedForAnyoneButTheTranslationUploader()
        {
            var folder = Path.Combine(_dir, "translation");
            WriteFile(Path.Combine(folder, "modDetails.txt"), "{ \"translated\": true, \"Name\": \"German\", \"Author\": \"T\", \"Description\": \"D\" }");
            WriteFile(Path.Combine(folder, "preview.png"), "png");
            WriteFile(Path.Combine(folder, "strings", "de.txt"), "hallo");

            var (code, output) = RunManager("/translationMod \"" + folder + "\"");

            Assert.Equal(0, code);
            Assert.Contains("You do not have permission to upload this file.", output);
            Assert.Empty(Directory.GetFiles(folder, "*.sxlmod"));
        }

        [Fact]
        public void ShortcutInstallInstallsBuildsAndReportsByDialog()
        {
            var package = MakePackage("MyMod", "MyMod/notes.txt");
            var install = typeof(ModManagerForm).Assembly.GetType("Dornenor.ModManager.Program")
                .GetMethod("InstallPackageFile", BindingFlags.Static | BindingFlags.NonPublic);

            ModManagerUi.Run(() => InBin(() =>
            {
                using (var form = new ModManagerForm(Root, false))
                    install.Invoke(null, new object[] { form, package, false });
            }));

            Assert.Equal(new[] { "Dornenor Sxlmod Installation" }, ModManagerUi.Seen);
            Assert.Equal(new[] { "MyMod.manifest", "MyMod/notes.txt" }, ModFiles());
        }

        // ---- window ----

        [Fact]
        public void WindowListsThePackagesWithTheirStates()
        {
            CreateMod("Installed", "Installed/a.txt");
            CreateMod("Modified", "Modified/a.txt");
            CreateMod("OutOfDate", "OutOfDate/a.txt");
            File.Move(MakePackage("NotInstalled", "NotInstalled/a.txt"), Path.Combine(Packages, "NotInstalled.sxlmod"));
            File.WriteAllText(Path.Combine(Mods, "Modified", "a.txt"), "edited");
            File.WriteAllText(Path.Combine(Mods, "OutOfDate.manifest"), File.ReadAllText(Path.Combine(Mods, "OutOfDate.manifest")).Replace("Tester", "Someone"));

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Click(form, "miModReloadMods");
                Assert.Equal(4, ModManagerUi.List(form).Items.Count);
                Assert.Equal(PackageInstallationState.Local, State(form, "Installed"));
                Assert.Equal(PackageInstallationState.External, State(form, "Modified"));
                Assert.Equal(PackageInstallationState.RequiresUpdate, State(form, "OutOfDate"));
                Assert.Equal(PackageInstallationState.Invalid, State(form, "NotInstalled"));
            });
        }

        [Fact]
        public void DroppedFilesAreAddedAsPackagesAndOthersReported()
        {
            var zipPath = Path.Combine(_dir, "Dropped.zip");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                zip.CreateEntry(@"Dropped\a.txt");
            var text = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(text, "not a package");

            ModManagerUi.WithForm(Root, form =>
            {
                var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { zipPath, text }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
                typeof(ModManagerForm).GetMethod("lvMods_DragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, drop });
                Assert.Equal(PackageInstallationState.Invalid, State(form, "Dropped"));
            });

            Assert.Equal(new[] { "Error while adding Existing Sxlmods" }, ModManagerUi.Seen);
            Assert.Contains(@"Dropped\a.txt", Entries(Path.Combine(Packages, "Dropped.sxlmod")));
        }

        [Fact]
        public void InstallInstallsTheSelectedPackages()
        {
            File.Move(MakePackage("MyMod", "MyMod/a.txt", "MyMod/sub/b.txt"), Path.Combine(Packages, "MyMod.sxlmod"));

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Select(form, "MyMod.sxlmod");
                ModManagerUi.Click(form, "miModInstallPackages");
                Assert.Equal(PackageInstallationState.Local, State(form, "MyMod"));
            });

            Assert.Equal(new[] { "MyMod.manifest", "MyMod/a.txt", "MyMod/sub/b.txt" }, ModFiles());
        }

        [Fact]
        public void UninstallRemovesTheUnchangedFilesOfTheSelectedPackages()
        {
            CreateMod("MyMod", "MyMod/a.txt", "MyMod/sub/b.txt");
            CreateMod("Other", "Other/a.txt");
            File.WriteAllText(Path.Combine(Mods, "MyMod", "mine.txt"), "added by the user");

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Select(form, "MyMod.sxlmod", "Other.sxlmod");
                ModManagerUi.Click(form, "miModUninstallMods");
                // Other reads Not Installed; MyMod's folder stays with the user's file, so Modified.
                Assert.Equal(PackageInstallationState.Invalid, State(form, "Other"));
                Assert.Equal(PackageInstallationState.External, State(form, "MyMod"));
            });

            Assert.Equal(new[] { "MyMod/mine.txt" }, ModFiles());
            Assert.True(File.Exists(Path.Combine(Packages, "MyMod.sxlmod")));
        }

        [Fact]
        public void DeleteUninstallsAndDeletesTheSelectedPackages()
        {
            CreateMod("MyMod", "MyMod/a.txt");
            CreateMod("Other", "Other/a.txt");

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Select(form, "MyMod.sxlmod");
                ModManagerUi.Click(form, "miModDeletePackages");
                Assert.Single(ModManagerUi.List(form).Items);
            });

            Assert.Equal(new[] { "Deleting Sxlmods" }, ModManagerUi.Seen);
            Assert.Equal(new[] { "Other.sxlmod" }, Directory.GetFiles(Packages).Select(Path.GetFileName));
            Assert.Equal(new[] { "Other.manifest", "Other/a.txt" }, ModFiles());
        }

        [Fact]
        public void ChangeDetailsRewritesThePackageAndInstallManifests()
        {
            var package = CreateMod("MyMod", "MyMod/a.txt");
            // Selected too: a package another user uploaded, which opens no dialog.
            using (var zip = ZipFile.Open(CreateMod("Theirs", "Theirs/a.txt"), ZipArchiveMode.Update))
            {
                string manifest;
                using (var reader = new StreamReader(zip.GetEntry("manifest").Open()))
                    manifest = reader.ReadToEnd();
                zip.GetEntry("manifest").Delete();
                using (var writer = new StreamWriter(zip.CreateEntry("manifest").Open()))
                    writer.Write(manifest.Replace("\"userID\": 0", "\"userID\": 2"));
            }

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Select(form, "MyMod.sxlmod", "Theirs.sxlmod");
                ModManagerUi.Click(form, "miModUpdatePackage");
                var dialog = Application.OpenForms.OfType<CreateModDialog>().Single();
                Assert.Equal("Tester", dialog.Controls["tbAuthor"].Text);
                dialog.Controls["tbAuthor"].Text = "New Author";
                ((Button)dialog.Controls["btnOk"]).PerformClick();
                Assert.Equal(PackageInstallationState.Local, State(form, "MyMod"));
                // The one dialog closed: the menus work again.
                Assert.True(((Control)ModManagerUi.Field(form, "mainMenu")).Enabled);
            });

            Assert.Contains("\"New Author\"", EntryText(package, "manifest"));
            Assert.Contains("\"New Author\"", File.ReadAllText(Path.Combine(Mods, "MyMod.manifest")));
        }

        [Fact]
        public void RemakeRepacksThePackageFromItsInstallFolder()
        {
            var package = CreateMod("MyMod", "MyMod/a.txt");
            File.WriteAllText(Path.Combine(Mods, "MyMod", "a.txt"), "edited");
            WriteFile(Path.Combine(Mods, "MyMod", "sub", "new.txt"), "new");

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Select(form, "MyMod.sxlmod");
                ModManagerUi.Click(form, "updateSxlmodsToolStripMenuItem");
                Assert.Equal(PackageInstallationState.Local, State(form, "MyMod"));
            });

            Assert.Equal(new[] { "Remaking Sxlmods from Install", "Update From Mod Installation" }, ModManagerUi.Seen);
            Assert.Equal(new[] { @"MyMod\a.txt", @"MyMod\sub\new.txt", "manifest" }, Entries(package));
            Assert.Equal("edited", EntryText(package, @"MyMod\a.txt"));
        }

        [Fact]
        public void ViewContentsShowsThePackageTree()
        {
            CreateMod("MyMod", "MyMod/a.txt", "MyMod/sub/b.txt");

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Select(form, "MyMod.sxlmod");
                ModManagerUi.Click(form, "miViewModContents");
                var tabs = (TabControl)ModManagerUi.Field(form, "tcPackageContents");
                var root = ((TreeView)tabs.TabPages.Cast<TabPage>().Single().Controls[0]).Nodes.Cast<TreeNode>().Single();
                Assert.Equal("MyMod", root.Text);
                Assert.Equal(new[] { "a.txt", "sub" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(n => n));
                Assert.Equal("b.txt", root.Nodes.Cast<TreeNode>().Single(n => n.Text == "sub").Nodes[0].Text);
            });
        }

        [Fact]
        public void OpeningAFolderDoesNotCrashTheWindow()
        {
            CreateMod("MyMod", "MyMod/a.txt");

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Select(form, "MyMod.sxlmod");
                foreach (var item in new[] { "miViewPackageDirectory", "miViewModDirectory", "cmsModOpenModDirs", "openSxlmodDirectoryToolStripMenuItem" })
                    ModManagerUi.Click(form, item);
            });

            Assert.All(ModManagerUi.Seen, caption => Assert.Equal("Error while opening Directory", caption));

            // A package not installed is reported by name: the folder looked up is mods/<name>, not mods/ itself.
            File.Move(MakePackage("Other", "Other/a.txt"), Path.Combine(Packages, "Other.sxlmod"));
            var texts = new List<string>();
            ModManagerUi.Answer = dialog => { texts.AddRange(dialog.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Select(c => c.Text)); return false; };
            try { ModManagerUi.WithForm(Root, form => { ModManagerUi.Select(form, "Other.sxlmod"); ModManagerUi.Click(form, "cmsModOpenModDirs"); }); }
            finally { ModManagerUi.Answer = null; }
            Assert.Equal("Error while opening Directory", ModManagerUi.Seen.Last());
            Assert.DoesNotContain("An error occurred while opening the mod's directory:", texts);
        }

        [Fact]
        public void RunContentBuilderRunsItWithAndWithoutValidationChecks()
        {
            CreateMod("MyMod", "MyMod/a.txt");

            ModManagerUi.WithForm(Root, form => InBin(() =>
            {
                ModManagerUi.Click(form, "runContentBuilderToolStripMenuItem");
                ModManagerUi.Click(form, "runContentBuilderWithValidationChecksToolStripMenuItem");
            }), build: true);

            Assert.Equal(new[] { "Run Content Builder", "Run Content Builder" }, ModManagerUi.Seen);
        }

        [Fact]
        public void RemoveAllModdedFilesEmptiesTheModsFolder()
        {
            CreateMod("MyMod", "MyMod/a.txt");

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Click(form, "removeAllModdedFilesToolStripMenuItem");
                Assert.Equal(PackageInstallationState.Invalid, State(form, "MyMod"));
            });

            Assert.Empty(ModFiles());
        }

        [Fact]
        public void UploadToWorkshopPutsThePackageIntoTheWorkshopFolder()
        {
            var package = CreateMod("MyMod", "MyMod/a.txt", "MyMod/preview.png");

            ModManagerUi.WithForm(Root, form =>
            {
                ModManagerUi.Select(form, "MyMod.sxlmod");
                ModManagerUi.Click(form, "cmsModUploadToSteamWorkshop");
            });

            Assert.Equal(new[] { "Uploading Sxlmods" }, ModManagerUi.Seen);
            var item = Path.Combine(Workshop, "items", "1");
            Assert.True(File.Exists(Path.Combine(item, "content", "MyMod.sxlmod")));
            Assert.True(File.Exists(Path.Combine(item, "preview.png")));
            Assert.Contains("\"title\":\"MyMod\"", File.ReadAllText(Path.Combine(item, "item.json")));
            var manifest = EntryText(package, "manifest");
            Assert.Contains("\"fileId\": 1", manifest);
            Assert.Contains("\"userID\": 1", manifest);
        }

        [Fact]
        public void UnsubscribeFromAllClearsTheSubscriptions()
        {
            Directory.CreateDirectory(Path.Combine(Workshop, "items", "1"));
            Directory.CreateDirectory(Path.Combine(Workshop, "items", "2"));

            ModManagerUi.WithForm(Root, form => ModManagerUi.Click(form, "unsubscribeFromAllToolStripMenuItem"));

            Assert.Equal(new[] { "Unsubscribe from all items.", "" }, ModManagerUi.Seen);
            Assert.Equal(new[] { "1", "2" }, File.ReadAllLines(Path.Combine(Workshop, "unsubscribed.txt")).OrderBy(l => l));
        }

        [Fact]
        public void ReloadRemovesInstallsWhosePackageIsGoneAndBannedWorkshopItems()
        {
            CreateMod("Kept", "Kept/a.txt");
            var orphan = CreateMod("Orphan", "Orphan/a.txt");
            var banned = Path.Combine(Workshop, "items", "3");
            Directory.CreateDirectory(Path.Combine(banned, "content"));
            File.WriteAllText(Path.Combine(banned, "item.json"), "{\"banned\":true}");
            File.Move(CreateMod("Banned", "Banned/a.txt"), Path.Combine(banned, "content", "Banned.sxlmod"));
            var download = Path.Combine(Workshop, "downloads", "3");
            Directory.CreateDirectory(download);
            File.Copy(Path.Combine(banned, "content", "Banned.sxlmod"), Path.Combine(download, "Banned.sxlmod"));
            File.Delete(orphan);
            ModManagerUi.Seen.Clear();

            ModManagerUi.WithForm(Root, form => ModManagerUi.Click(form, "miModReloadMods"));

            Assert.Contains("Found Banned/Broken mods", ModManagerUi.Seen);
            Assert.Contains("Sxlmod file no longer exists", ModManagerUi.Seen);
            Assert.Equal(new[] { "Kept.manifest", "Kept/a.txt" }, ModFiles());
            Assert.False(File.Exists(Path.Combine(download, "Banned.sxlmod")));
            Assert.Equal(new[] { "3" }, File.ReadAllLines(Path.Combine(Workshop, "unsubscribed.txt")));
        }

        [Fact]
        public void OpeningTheWindowDownloadsWorkshopItemsAndInstallsNewPackages()
        {
            File.Move(MakePackage("New", "New/a.txt"), Path.Combine(Packages, "New.sxlmod"));
            var item = Path.Combine(Workshop, "items", "5", "content");
            Directory.CreateDirectory(item);
            File.Move(MakePackage("Shared", "Shared/a.txt"), Path.Combine(item, "Shared.sxlmod"));

            ModManagerUi.Run(() =>
            {
                using (var form = new ModManagerForm(Root, true) { BuildOnInstall = false })
                {
                    form.Show();
                    Application.DoEvents();
                    Assert.Equal(PackageInstallationState.Local, State(form, "New"));
                    Assert.Equal(PackageInstallationState.Local, State(form, "Shared"));
                    form.Close();
                }
            });

            Assert.Equal(new[] { "Found new Sxlmods" }, ModManagerUi.Seen);
            Assert.Equal(new[] { "New.manifest", "New/a.txt", "Shared.manifest", "Shared/a.txt", "settings.txt" }, ModFiles());
            Assert.Contains("\"version\": \"1.0\"", File.ReadAllText(Path.Combine(Packages, "sxlmods.manifest")));
        }
    }

    /// <summary>
    /// One STA thread for every window test (WinForms wants one GUI thread). Modal dialogs other
    /// than the progress dialogs (closed by their own jobs) are answered Yes by a timer that ticks
    /// inside their modal loop, so no prompt blocks and the code under test stays as it is.
    /// </summary>
    internal static class ModManagerUi
    {
        public static readonly List<string> Seen = new List<string>();
        /// <summary>A test's own answer to a modal form: true when it took the form, which is then not answered Yes.</summary>
        public static Func<Form, bool> Answer;
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static ModManagerUi()
        {
            var thread = new Thread(Loop) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, args) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Modal || !form.Visible || form is ProgressDialog || form is UploadProgressDialog)
                        continue;
                    if (Answer != null && Answer(form))
                        continue;
                    Seen.Add(form.Text);
                    form.DialogResult = DialogResult.Yes;
                }
            };
            timer.Start();
            foreach (var action in Work.GetConsumingEnumerable())
                action();
        }

        public static void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromMinutes(2)))
                    throw new TimeoutException("The window job did not finish.");
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Opens the manager window on the content root, runs the job on it, closes it.</summary>
        public static void WithForm(string root, Action<ModManagerForm> job, bool build = false)
        {
            Run(() =>
            {
                using (var form = new ModManagerForm(root, false) { BuildOnInstall = build })
                {
                    form.Show();
                    Application.DoEvents();
                    form.ReloadMods(false);
                    job(form);
                    Application.DoEvents();
                    foreach (var open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        open.Close();
                    form.Close();
                }
            });
        }

        /// <summary>Clicks a menu item of the window, as the user would.</summary>
        public static void Click(Form form, string item)
        {
            ((ToolStripItem)Field(form, item)).PerformClick();
            Application.DoEvents();
        }

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static ListView List(ModManagerForm form) => (ListView)Field(form, "lvMods");

        /// <summary>Selects the rows whose package file name is given (none: every row).</summary>
        public static void Select(ModManagerForm form, params string[] packages)
        {
            foreach (ListViewItem item in List(form).Items)
                item.Selected = packages.Length == 0 || packages.Contains(Path.GetFileName(item.SubItems[item.SubItems.Count - 1].Text));
        }
    }
}
