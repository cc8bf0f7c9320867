using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Dornenor.AssetManager;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dornenor.Tests
{
    /// <summary>
    /// The animal and character asset windows, opened from the main window's Windows menu on a
    /// content root made by hand, and the code pickers in a property grid (AssetManagerTests'
    /// window helpers; dialogs are answered by ModManagerUi).
    /// </summary>
    [Collection("AssetManager")]
    public class AssetWindowTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir();
        private string Root => Path.Combine(_dir, "content");

        public AssetWindowTests()
        {
            Write("animals/cow.farmanimal", "{\"code\": \"cow\", \"model\": \"cattle\", \"sound\": \"moo\"}");
            Write("animals/sheep.farmanimal", "{\"code\": \"sheep\", \"model\": \"cattle\"}");
            Write("animals/cat.pet", "{\"code\": \"cat\", \"model\": \"feline\"}");
            Write("characters/human.bodytype", "{\"code\": \"human\"}");
            Write("characters/elf.bodytype", "{\"code\": \"elf\"}");
            Write("characters/villager.species", "{\"code\": \"villager\", \"male\": {\"bodyType\": \"human\", \"height\": 2}, \"female\": {\"bodyType\": \"human\"}}");
            Write("characters/hat.accessory", "{\"code\": \"hat\", \"bodyType\": [\"human\"], \"price\": 5}");
            ModManagerUi.Seen.Clear();
        }

        public void Dispose()
        {
            ModManagerUi.Answer = null;
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // ---- helpers ----

        private void Write(string relative, string text)
        {
            var path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private JObject Read(string relative) => JObject.Parse(File.ReadAllText(Path.Combine(Root, relative)));

        private static T Field<T>(object target, string name) => AssetManagerTests.Field<T>(target, name);

        /// <summary>Opens the window from the Windows menu and gives its control.</summary>
        private static AssetFormControl Open(AssetManagerForm form, AssetForm.AssetWindowType type)
        {
            AssetManagerTests.OpenFromMenu(form, type);
            return AssetManagerTests.InternalForms(form).Single(f => f.WindowType == type).AssetControl;
        }

        /// <summary>Clicks an item of the asset window's menus (they belong to AssetFormControl).</summary>
        private static void Click(AssetFormControl control, string item)
        {
            ((ToolStripItem)typeof(AssetFormControl).GetField(item, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control)).PerformClick();
            Application.DoEvents();
        }

        private static string[] Codes(ListBox list) => list.Items.Cast<KeyValuePair<string, Asset>>().Select(pair => pair.Key).ToArray();

        private static void Select(ListBox list, string code)
        {
            list.ClearSelected();
            list.SelectedIndex = Codes(list).ToList().IndexOf(code);
        }

        /// <summary>The grid's entry of the property path ("Male.BodyType").</summary>
        private static GridItem Entry(PropertyGrid grid, string path)
        {
            var item = grid.SelectedGridItem;
            while (item.Parent != null)
                item = item.Parent;
            foreach (var label in path.Split('.'))
                item = Descendants(item).First(i => i.Label == label);
            return item;
        }

        private static IEnumerable<GridItem> Descendants(GridItem item) =>
            item.GridItems.Cast<GridItem>().SelectMany(child => new[] { child }.Concat(child.GridItemType == GridItemType.Category ? Descendants(child) : new GridItem[0]));

        /// <summary>Sets a value in the property grid, as typed into it.</summary>
        private static void SetInGrid(PropertyGrid grid, string path, object value)
        {
            var entry = Entry(grid, path);
            var args = new object[] { value, null };
            Assert.True((bool)entry.GetType().GetMethod("SetValue", new[] { typeof(object), typeof(string).MakeByRefType() }).Invoke(entry, args), (string)args[1]);
            Application.DoEvents();
        }

        /// <summary>Answers the next new-asset dialog with the code and file, as typed and confirmed.</summary>
        private void AnswerAddDialog(string code, string file, int count = 1)
        {
            ModManagerUi.Answer = dialog =>
            {
                if (!(dialog is AddAssetDialog))
                    return false;
                Field<TextBox>(dialog, "tbCode").Text = code;
                Field<TextBox>(dialog, "tbFile").Text = Path.Combine(Root, file);
                Field<NumericUpDown>(dialog, "nudCount").Value = count;
                Field<Button>(dialog, "bOk").PerformClick();
                return true;
            };
        }

        // ---- tests ----

        [Fact]
        public void AnimalWindowListsEachKindAndSavesAnEditedValueKeepingTheFilesOtherKeys()
        {
            AssetManagerTests.WithWindow(Root, form =>
            {
                var control = Open(form, AssetForm.AssetWindowType.AnimalAssets);
                var list = Field<ListBox>(control, "lbAssets");
                var view = Field<ComboBox>(control, "cbViewMode");
                Assert.Equal(new[] { "cow", "sheep" }, Codes(list));
                view.SelectedIndex = 1;
                Assert.Equal(new[] { "cat" }, Codes(list));
                view.SelectedIndex = 0;

                Select(list, "cow");
                var grid = Field<PropertyGrid>(control, "pgFarmAnimal");
                SetInGrid(grid, "Model", "bovine");
                var cow = list.Items.Cast<KeyValuePair<string, Asset>>().Single(pair => pair.Key == "cow").Value;
                Assert.Equal(AssetState.Edited, cow.State);
                Assert.True(cow.RequiresSaving);

                Click(control, "miSaveAsset");
                Assert.Equal(AssetState.Saved, cow.State);
            });
            var saved = Read("animals/cow.farmanimal");
            Assert.Equal("bovine", (string)saved["model"]);
            Assert.Equal("moo", (string)saved["sound"]);
        }

        [Fact]
        public void CharacterTreeFollowsAChangedBodyTypeAndTheFileGetsIt()
        {
            Write("characters/orc.species", "{\"code\": \"orc\", \"male\": {\"bodyType\": \"goblin\"}, \"female\": {\"bodyType\": \"goblin\"}}");
            AssetManagerTests.WithWindow(Root, form =>
            {
                var control = Open(form, AssetForm.AssetWindowType.CharacterAssets);
                var tree = Field<TreeView>(control, "tvAssets");
                Func<string, string> under = bodyType =>
                {
                    var node = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == bodyType);
                    return string.Join(" ", node.Nodes.Cast<TreeNode>().Select(group => group.Text + ":" + string.Join(",", group.Nodes.Cast<TreeNode>().Select(n => n.Text))));
                };
                Assert.Equal(new[] { "elf", "human" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal("Species: Accessories:", under("elf"));
                Assert.Equal("Species:villager Accessories:hat", under("human"));

                tree.SelectedNode = tree.Nodes[1].Nodes[0].Nodes[0];
                Application.DoEvents();
                SetInGrid(Field<PropertyGrid>(control, "pgSpecies"), "Male.BodyType", "elf");
                Assert.Equal("Species:villager Accessories:", under("elf"));
                Assert.Equal("Species:villager Accessories:hat", under("human"));

                Assert.Equal("villager", tree.SelectedNode.Text);
                Click(control, "miSaveAsset");

                // A species under no body type loses its file: the window takes it, and Content System Live (opened after) follows.
                ModManagerUi.Click(form, "miContentSystemLive");
                var characters = Field<TreeView>(Field<ContentSystemLiveForm>(form, "_contentSystemLive"), "tvContent").Nodes[0].Nodes["characters"];
                File.Delete(Path.Combine(Root, "characters/orc.species"));
                ContentBuilderTests.PumpUntil(() => characters.Nodes["orc.species"] == null);
            });
            var male = Read("characters/villager.species")["male"];
            Assert.Equal("elf", (string)male["bodyType"]);
            Assert.Equal(2, (int)male["height"]);
        }

        [Fact]
        public void NewCloneAndRemoveChangeTheFilesAndTheListAndClosingOffersToSave()
        {
            AssetManagerTests.WithWindow(Root, form =>
            {
                var control = Open(form, AssetForm.AssetWindowType.AnimalAssets);
                var list = Field<ListBox>(control, "lbAssets");

                AnswerAddDialog("goat", "animals/goat.farmanimal");
                Click(control, "miAddNew");
                Assert.Equal(new[] { "cow", "goat", "sheep" }, Codes(list));
                Assert.Equal("goat", ((KeyValuePair<string, Asset>)list.SelectedItem).Key);

                Select(list, "cow");
                AnswerAddDialog("calf", "animals/calf.farmanimal");
                Click(control, "miAddClone");
                Assert.Equal(new[] { "calf", "cow", "goat", "sheep" }, Codes(list));

                ModManagerUi.Answer = null;
                Select(list, "goat");
                Click(control, "miAssetRemove");
                Assert.Equal(new[] { "calf", "cow", "sheep" }, Codes(list));

                // An unsaved edit: closing the window asks, and Yes saves it; an asset that cannot be saved keeps the window open.
                Select(list, "calf");
                SetInGrid(Field<PropertyGrid>(control, "pgFarmAnimal"), "Code", "cow");
                Select(list, "sheep");
                SetInGrid(Field<PropertyGrid>(control, "pgFarmAnimal"), "Model", "ovine");
                control.Owner.Close();
                Application.DoEvents();
                Assert.False(control.IsDisposed);
                Select(list, "calf");
                SetInGrid(Field<PropertyGrid>(control, "pgFarmAnimal"), "Code", "calf");
                control.Owner.Close();
                Application.DoEvents();
            });
            Assert.Equal(new[] { "Remove Animal", "Save Animals", "Error", "Save Animals" }, ModManagerUi.Seen);
            Assert.False(File.Exists(Path.Combine(Root, "animals/goat.farmanimal")));
            var calf = Read("animals/calf.farmanimal");
            Assert.Equal(new[] { "calf", "cattle", "moo" }, new[] { "code", "model", "sound" }.Select(key => (string)calf[key]));
            Assert.Equal("ovine", (string)Read("animals/sheep.farmanimal")["model"]);
        }

        [Fact]
        public void ViewSourceFileGivesTheEditorThePathAsOneArgument()
        {
            var root = Path.Combine(_dir, "my content");
            var file = Path.Combine(root, "animals", "cow.farmanimal");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "{\"code\": \"cow\"}");
            var editor = Path.Combine(_dir, "editor");
            var output = Path.Combine(_dir, "args.txt");
            File.WriteAllText(editor, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + output + ".part' && mv '" + output + ".part' '" + output + "'\n");
            Process.Start("chmod", "+x " + editor).WaitForExit();
            AssetManagerTests.WithWindow(root, form =>
            {
                Preferences.EditorPath = editor;
                Preferences.EditorArgs = "";
                var control = Open(form, AssetForm.AssetWindowType.AnimalAssets);
                Select(Field<ListBox>(control, "lbAssets"), "cow");
                Click(control, "miSourceFile");
            });
            for (var i = 0; i < 100 && !File.Exists(output); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(new[] { file }, File.ReadAllLines(output));
        }

        [Fact]
        public void BatchCloneWritesTheCountChosen()
        {
            AssetManagerTests.WithWindow(Root, form =>
            {
                var control = Open(form, AssetForm.AssetWindowType.AnimalAssets);
                Select(Field<ListBox>(control, "lbAssets"), "cow");
                AnswerAddDialog("calf", "animals/calf.farmanimal", 3);
                Click(control, "miBatchClone");
            });
            Assert.Equal(new[] { "calf1", "calf2", "calf3" }, new[] { 1, 2, 3 }.Select(i => (string)Read("animals/calf" + i + ".farmanimal")["code"]));
        }

        /// <summary>Stands in for the property grid's drop-down: shows nothing, picks the given codes.</summary>
        private sealed class DropDown : IWindowsFormsEditorService
        {
            private readonly string[] _pick;
            public string[] Offered;

            public DropDown(params string[] pick) => _pick = pick;

            public void DropDownControl(Control control)
            {
                var list = (ListBox)control;
                Offered = list.Items.Cast<object>().Select(item => item.ToString()).ToArray();
                foreach (var code in _pick)
                {
                    var index = Array.IndexOf(Offered, code);
                    if (list is CheckedListBox)
                        ((CheckedListBox)list).SetItemChecked(index, !((CheckedListBox)list).GetItemChecked(index));
                    else
                        list.SelectedIndex = index;
                }
                if (!(list is CheckedListBox))
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
            }

            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form dialog) => DialogResult.Cancel;
        }

        private const string Design = "Dornenor.AssetManager.Bindings.Design.";

        private class AnimalPicks
        {
            [Editor(Design + "AnimalRefTypeEditor, Dornenor.AssetManager", typeof(UITypeEditor))]
            public string Pet { get; set; }

            [Editor(Design + "AnimalRefTypeEditor`3[[System.String[], mscorlib],[" + Design + "BoolTypeTrue, Dornenor.AssetManager],[" + Design + "BoolTypeTrue, Dornenor.AssetManager]], Dornenor.AssetManager", typeof(UITypeEditor))]
            public string[] Herd { get; set; } = { "sheep", "yak" };
        }

        [Fact]
        public void AnimalPickerListsTheFarmAnimalsAndPetsAndKeepsTheOrderChosen()
        {
            var picks = new AnimalPicks();
            AssetManagerTests.WithWindow(Root, form =>
            {
                using (var window = new Form())
                {
                    var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = picks };
                    window.Controls.Add(grid);
                    window.Show();
                    Application.DoEvents();
                    Func<string, DropDown, bool> edit = (property, dropDown) =>
                    {
                        var entry = Entry(grid, property);
                        return (bool)entry.GetType().GetMethod("EditValue").Invoke(entry, new object[] { dropDown });
                    };

                    var single = new DropDown("cat");
                    Assert.True(edit("Pet", single));
                    Assert.Equal(new[] { "cat", "cow", "sheep" }, single.Offered);

                    // Unchecking sheep and checking it again puts it after cow; yak, not offered, is kept.
                    Assert.True(edit("Herd", new DropDown("sheep", "cow", "sheep")));
                }
            });
            Assert.Equal("cat", picks.Pet);
            Assert.Equal(new[] { "yak", "cow", "sheep" }, picks.Herd);
        }
    }
}
