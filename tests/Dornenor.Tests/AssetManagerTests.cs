using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dornenor.AssetManager;
using Dornenor.AssetManager.Bindings.Design;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dornenor.Tests
{
    [CollectionDefinition("AssetManager", DisableParallelization = true)]
    public class AssetManagerCollection
    {
    }

    /// <summary>
    /// The asset manager's jobs: its start under Mono, the rest through AssetManagerForm on the
    /// window-test thread (ModManagerUi), working in the copy of bin/ (config.cfg, and the programs
    /// it starts, sit there). Two plain windows, on window types that have none of their own, list
    /// the files of one extension under the content root (the real ones: AssetWindowTests). They
    /// run alone: the settings and the working directory are the process's.
    /// </summary>
    [Collection("AssetManager")]
    public class AssetManagerTests : IDisposable
    {
        private const AssetForm.AssetWindowType PlainType = AssetForm.AssetWindowType.VillagerAssets;
        private const AssetForm.AssetWindowType OtherType = AssetForm.AssetWindowType.StructureAssets;

        private readonly string _dir = TestPaths.NewTempDir();
        private string Root => Path.Combine(_dir, "content");
        private static string ProgramDir => ContentBuilderTests.ProgramDir;
        private static string ConfigFile => Path.Combine(ProgramDir, "config.cfg");

        static AssetManagerTests()
        {
            AssetManagerForm.RegisterAssetWindow(PlainType, "Plain Assets", (owner, content) => new PlainControl(owner, content, PlainType, ".plain"), content => new PlainData(content, ".plain"));
            AssetManagerForm.RegisterAssetWindow(OtherType, "Other Assets", (owner, content) => new PlainControl(owner, content, OtherType, ".other"), content => new PlainData(content, ".other"));
        }

        public AssetManagerTests()
        {
            Write("items/apple.item", "{}");
            Write("plain/alpha.plain", "{}");
            Write("plain/beta.plain", "{}");
            Write("other/gamma.other", "{}");
            File.Delete(ConfigFile);
            ModManagerUi.Seen.Clear();
        }

        public void Dispose()
        {
            ModManagerUi.Answer = null;
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // ---- helpers ----

        private sealed class PlainAsset : Asset
        {
        }

        private sealed class PlainData : AssetControlData
        {
            private readonly string _extension;

            public PlainData(ContentSystem content, string extension) : base(content)
            {
                _extension = extension;
            }

            public override string GetAssetTypeName() => "Plain Asset";

            public override bool ReloadAssets()
            {
                Assets.Clear();
                foreach (var path in Content.Paths.Where(p => p.EndsWith(_extension)))
                    Assets[Path.GetFileNameWithoutExtension(path)] = new PlainAsset { Code = Path.GetFileNameWithoutExtension(path), Source = Content.CreatePathFromRoot(path) };
                return true;
            }
        }

        private sealed class PlainControl : AssetFormControl
        {
            public readonly List<string> Selected = new List<string>();

            public PlainControl(AssetForm owner, ContentSystem content, AssetForm.AssetWindowType type, string extension)
                : base(owner, new PlainData(content, extension))
            {
                WindowType = type;
                SearchControl = new SearchMenuForm(owner, WindowType);
                AssetData.ReloadAssets();
            }

            protected override void SelectAsset(Asset asset) => Selected.Add(asset.Code);
        }

        private void Write(string relative, string text)
        {
            var path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private void WithWindow(Action<AssetManagerForm> job, bool defaults = true) => WithWindow(Root, job, defaults);

        /// <summary>Default settings on the content root, then the job on the main window (closed afterwards, which saves config.cfg).</summary>
        internal static void WithWindow(string root, Action<AssetManagerForm> job, bool defaults = true)
        {
            if (defaults)
            {
                Configuration.SetDefaults();
                Preferences.ContentPathRoot = root;
            }
            ModManagerUi.Run(() =>
            {
                var old = Environment.CurrentDirectory;
                Environment.CurrentDirectory = ProgramDir;
                try
                {
                    using (var form = new AssetManagerForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        job(form);
                        form.Close();
                    }
                }
                finally
                {
                    Environment.CurrentDirectory = old;
                }
            });
        }

        internal static T Field<T>(object target, string name) => (T)ModManagerUi.Field(target, name);

        internal static InternalForm[] InternalForms(AssetManagerForm form) => Field<FormPanel>(form, "fpAssets").Controls.OfType<InternalForm>().ToArray();

        private static PopoutForm[] PopoutForms() => Application.OpenForms.OfType<PopoutForm>().Where(f => f.Visible).ToArray();

        /// <summary>Clicks an item of an asset window's own menu (Pop-out, Pop-in), as the user would.</summary>
        private static ToolStripItem WindowMenuItem(AssetForm form, string name)
        {
            return form.AssetControl.Controls.OfType<MenuStrip>().Single().Items.OfType<ToolStripMenuItem>().SelectMany(menu => menu.DropDownItems.Find(name, false)).Single();
        }

        /// <summary>Opens an asset window from the main window's Windows menu.</summary>
        internal static void OpenFromMenu(AssetManagerForm form, AssetForm.AssetWindowType type)
        {
            Field<ToolStripMenuItem>(form, "windowsToolStripMenuItem").DropDownItems["miWindows" + type].PerformClick();
            Application.DoEvents();
        }

        private static void ClickWindowMenu(AssetForm form, string name)
        {
            WindowMenuItem(form, name).PerformClick();
            Application.DoEvents();
        }

        /// <summary>Answers Mono's file dialog (a form of its own) with the file name, as typed and confirmed.</summary>
        private static bool AnswerFileDialog(Form form, string fileName)
        {
            var dialogForm = typeof(CommonDialog).GetNestedType("DialogForm", BindingFlags.NonPublic);
            if (!dialogForm.IsInstanceOfType(form))
                return false;
            var dialog = dialogForm.GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            Func<string, object> field = name => typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
            ((ComboBox)field("fileNameComboBox")).Text = fileName;
            ((Button)field("openSaveButton")).PerformClick();
            return true;
        }

        // ---- tests ----

        [Fact]
        public void ProgramStartsWithoutAndWithConfig()
        {
            var program = Path.Combine(ProgramDir, "Dornenor.AssetManager.exe");

            ContentBuilderTests.RunWindowUntilClosed(program, "", "Asset Manager");
            var saved = JObject.Parse(File.ReadAllText(ConfigFile));
            Assert.Equal("", (string)saved["Preferences"]["ContentPathRoot"]);
            Assert.Empty(saved["OpenAssetWindows"]);

            saved["Preferences"]["ContentPathRoot"] = Root;
            File.WriteAllText(ConfigFile, saved.ToString());
            ContentBuilderTests.RunWindowUntilClosed(program, "", "Asset Manager");
            Assert.Equal(Root, (string)JObject.Parse(File.ReadAllText(ConfigFile))["Preferences"]["ContentPathRoot"]);
        }

        [Fact]
        public void AssetWindowsOpenPopOutAndInCloseAndComeBackOnTheNextStart()
        {
            Rectangle popoutBounds = Rectangle.Empty;
            WithWindow(form =>
            {
                OpenFromMenu(form, PlainType);
                OpenFromMenu(form, OtherType);
                var plain = InternalForms(form).Single(f => f.WindowType == PlainType);
                Assert.Equal("Plain Assets", plain.Text);
                Assert.IsType<PlainControl>(plain.AssetControl);

                ClickWindowMenu(plain, "miWindowPopout");
                var popout = PopoutForms().Single();
                Assert.Equal(PlainType, popout.WindowType);
                Assert.Equal(OtherType, InternalForms(form).Single().WindowType);

                ClickWindowMenu(popout, "miWindowPopin");
                Assert.Empty(PopoutForms());
                plain = InternalForms(form).Single(f => f.WindowType == PlainType);
                plain.Location = new Point(40, 30);
                plain.Minimized = true;
                Assert.NotEqual(new Point(40, 30), plain.Location);

                ClickWindowMenu(InternalForms(form).Single(f => f.WindowType == OtherType), "miWindowPopout");
                popoutBounds = new Rectangle(120, 110, 400, 300);
                PopoutForms().Single().Bounds = popoutBounds;
            });

            // The next start brings both back: one inside, one on its own (offering Pop-in).
            Configuration.Load();
            WithWindow(form =>
            {
                var plain = InternalForms(form).Single();
                Assert.Equal(PlainType, plain.WindowType);
                Assert.True(plain.Minimized);
                plain.Minimized = false;
                Assert.Equal(new Point(40, 30), plain.Location);
                var popout = PopoutForms().Single();
                Assert.Equal(OtherType, popout.WindowType);
                Assert.Equal(popoutBounds, popout.Bounds);
                Assert.True(WindowMenuItem(popout, "miWindowPopin").Enabled);

                popout.Close();
                Application.DoEvents();
            }, defaults: false);

            var windows = JObject.Parse(File.ReadAllText(ConfigFile))["OpenAssetWindows"];
            Assert.Equal(new[] { (int)PlainType }, windows.Select(w => (int)w["Type"]));
        }

        [Fact]
        public void PreferencesOkWritesConfigAndStartsTheNamedPrograms()
        {
            var registry = Path.Combine(_dir, "registry");
            var marker = Path.Combine(ProgramDir, "elevatedsetup1.dat");
            File.Delete(marker);
            Configuration.SetDefaults();
            Preferences.AssociateStxlmodFiles = false;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            ModManagerUi.Answer = dialog =>
            {
                if (!(dialog is PreferencesForm))
                    return false;
                Field<TextBox>(dialog, "tbContentRoot").Text = Root;
                Field<TextBox>(dialog, "tbEditorPath").Text = "/usr/bin/editor";
                Field<TextBox>(dialog, "tbEditorArgs").Text = "-n $(fpath)";
                Field<CheckBox>(dialog, "cbBuildMods").Checked = false;
                Field<CheckBox>(dialog, "cbAssociateModFiles").Checked = true;
                Field<Button>(dialog, "bOk").PerformClick();
                return true;
            };
            try
            {
                WithWindow(form =>
                {
                    ModManagerUi.Click(form, "miFilePreferences");
                    // The game library and the content system now work on the new root.
                    Assert.Equal(Root + "/", Properties.ContentRoot);
                    Assert.Equal("Content System: " + Root, Field<ToolStripStatusLabel>(form, "tsContentSystem").Text);

                    var preferences = JObject.Parse(File.ReadAllText(ConfigFile))["Preferences"];
                    Assert.Equal(Root, (string)preferences["ContentPathRoot"]);
                    Assert.Equal("/usr/bin/editor", (string)preferences["EditorPath"]);
                    Assert.Equal("-n $(fpath)", (string)preferences["EditorArgs"]);
                    Assert.False((bool)preferences["BuildModsOnInstall"]);
                    Assert.True((bool)preferences["AssociateStxlmodFiles"]);

                    ModManagerUi.Click(form, "miToolsModManager");
                }, defaults: false);

                // The elevated setup associated the files and left the firewall alone.
                for (var i = 0; i < 600 && !File.Exists(marker); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.True(Directory.Exists(Path.Combine(registry, "ClassesRoot", ".sxlmod")));
                Assert.False(File.Exists(Path.Combine(ProgramDir, "firewall.rules")));

                var modManager = FindProcess("Dornenor.ModManager.exe /buildOnInstall=false");
                Assert.NotNull(modManager);
                modManager.Kill();
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
            }
        }

        /// <summary>The process whose command line ends with the program of the copy and the arguments given, waited for a while; null if none.</summary>
        private static Process FindProcess(string programAndArguments)
        {
            var wanted = Path.Combine(ProgramDir, programAndArguments);
            for (var i = 0; i < 300; i++)
            {
                foreach (var dir in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
                {
                    try
                    {
                        if (File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' ').TrimEnd().EndsWith(wanted))
                            return Process.GetProcessById(int.Parse(Path.GetFileName(dir)));
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
                System.Threading.Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void ContentSystemLiveCreatesAndDeletesFilesAndFollowsTheDisk()
        {
            WithWindow(form =>
            {
                ModManagerUi.Click(form, "miContentSystemLive");
                var live = Application.OpenForms.OfType<ContentSystemLiveForm>().Single();
                var tree = Field<TreeView>(live, "tvContent");
                var root = tree.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("content", root.Text);
                var items = root.Nodes["items"];
                Func<string[]> itemNames = () => items.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                Assert.Equal(new[] { "apple.item" }, itemNames());

                // A file made on disk appears.
                Write("items/pear.item", "{}");
                ContentBuilderTests.PumpUntil(() => itemNames().Contains("pear.item"));

                // Create File in the folder's menu.
                var plum = Path.Combine(Root, "items", "plum.item");
                ModManagerUi.Answer = dialog => AnswerFileDialog(dialog, plum);
                tree.SelectedNode = items;
                ModManagerUi.Click(live, "miPathCreateFile");
                Assert.True(File.Exists(plum));
                ContentBuilderTests.PumpUntil(() => itemNames().Contains("plum.item"));

                // Delete File on a file, confirmed.
                ModManagerUi.Answer = null;
                tree.SelectedNode = items.Nodes["apple.item"];
                ModManagerUi.Click(live, "miPathDeleteFile");
                Assert.False(File.Exists(Path.Combine(Root, "items", "apple.item")));
                ContentBuilderTests.PumpUntil(() => !itemNames().Contains("apple.item"));

                Assert.Equal(new[] { "pear.item", "plum.item" }, itemNames());
                Assert.Contains("File created: items/pear.item", Field<ListBox>(live, "lbMessages").Items.Cast<string>());

                // A file's menu offers no Delete Directory.
                typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(items.Nodes["pear.item"], MouseButtons.Right, 1, 0, 0) });
                var menu = Field<ContextMenuStrip>(live, "cmsPath");
                Assert.Equal(new[] { "Create File...", "Create Directory...", "Delete File" }, menu.Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text));
                menu.Close();

                // In a renamed folder, Delete File deletes the file under its new path.
                Directory.Move(Path.Combine(Root, "items"), Path.Combine(Root, "fruit"));
                ContentBuilderTests.PumpUntil(() => root.Nodes["fruit"] != null);
                tree.SelectedNode = root.Nodes["fruit"].Nodes["pear.item"];
                ModManagerUi.Click(live, "miPathDeleteFile");
                Assert.False(File.Exists(Path.Combine(Root, "fruit", "pear.item")));

                // A folder made while open shows the files made in it; Delete Directory deletes it under the root only.
                Directory.CreateDirectory(Path.Combine(ProgramDir, "fresh"));
                Directory.CreateDirectory(Path.Combine(Root, "fresh"));
                ContentBuilderTests.PumpUntil(() => root.Nodes["fresh"] != null);
                Write("fresh/new.item", "{}");
                ContentBuilderTests.PumpUntil(() => root.Nodes["fresh"].Nodes["new.item"] != null);
                tree.SelectedNode = root.Nodes["fresh"];
                ModManagerUi.Click(live, "miPathDeleteDir");
                Assert.False(Directory.Exists(Path.Combine(Root, "fresh")));
                Assert.True(Directory.Exists(Path.Combine(ProgramDir, "fresh")));
                Directory.Delete(Path.Combine(ProgramDir, "fresh"));
            });
            Assert.Equal(new[] { "Delete File", "Delete File", "Delete Directory" }, ModManagerUi.Seen);
        }

        [Fact]
        public void SearchGoesToTheChosenAssetAcrossWindows()
        {
            WithWindow(form =>
            {
                ModManagerUi.Click(form, "miWindowsSearch");
                var search = Application.OpenForms.OfType<SearchMenuForm>().Single(f => f.Visible);
                var text = Field<TextBox>(search, "tbSearch");
                var items = Field<ComboBox>(search, "cbItems");

                text.Text = "A";
                Assert.Equal(new[] { "alpha", "beta", "gamma" }, items.Items.Cast<object>().Select(i => i.ToString()));
                text.Text = "gam";
                items.SelectedIndex = 0;
                Field<Button>(search, "bGo").PerformClick();
                Application.DoEvents();

                var window = InternalForms(form).Single();
                Assert.Equal(OtherType, window.WindowType);
                Assert.Equal(new[] { "gamma" }, ((PlainControl)window.AssetControl).Selected);
            });
        }

        private class WikiDescribed
        {
            [DescriptionWithWiki("How heavy it is.", "https://wiki.example/weight")]
            public int Weight { get; set; }
        }

        /// <summary>The asset windows' property grid (Mono lays its description pane out otherwise).</summary>
        [Fact]
        public void PropertyGridShowsTheWikiDescriptionInItsTextBox()
        {
            ModManagerUi.Run(() =>
            {
                using (var form = new Form())
                {
                    var grid = new PropertyGridWithRichTextBox { Dock = DockStyle.Fill };
                    form.Controls.Add(grid);
                    form.Show();
                    grid.SelectedObject = new WikiDescribed();
                    Application.DoEvents();
                    var box = grid.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<RichTextBox>()).Single();
                    Assert.Equal("How heavy it is.\nMore Details: https://wiki.example/weight", box.Text);
                }
            });
        }
    }
}
