using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dornenor.ContentBuilder;
using Dornenor.Voxel;
using Lansatia.Base;
using Xunit;
using Color = Microsoft.Xna.Framework.Color;

namespace Dornenor.Tests
{
    /// <summary>
    /// The content builder's voxel buttons, clicked on its window over a content root of .qb, .sxl
    /// and .csv files (they share the content root and game context with ContentBuilderTests).
    /// </summary>
    [Collection("ContentBuilder")]
    public class VoxelTests
    {
        private static readonly Color Red = new Color(200, 40, 40, 255);

        [Fact]
        public void ConvertTurnsSproxelAndCsvModelsIntoQb()
        {
            var root = NewRoot();
            // 2 x 3 x 2, some voxels empty; the first colour's packed value is the .qb slice flag 6.
            var colors = Enumerable.Range(0, 12).Select(i => new Color(i * 20, 255 - i, 7, i % 3 == 0 ? 0 : 100 + i)).ToArray();
            colors[0] = new Color(6, 0, 0, 0);
            using (var writer = new BinaryWriter(File.Create(Path.Combine(root, "models/a.sxl"))))
            {
                writer.Write(2); writer.Write(3); writer.Write(2);
                foreach (var c in colors)
                    writer.Write(new[] { c.R, c.G, c.B, c.A });
            }
            var layers = Enumerable.Range(0, 3).Select(y => string.Join("\n", Enumerable.Range(0, 2).Select(z =>
                string.Join(",", Enumerable.Range(0, 2).Select(x => colors[x + z * 2 + y * 4]).Select(c => $"#{c.R:X2}{c.G:X2}{c.B:X2}{c.A:X2}")))));
            File.WriteAllText(Path.Combine(root, "models/b.csv"), "2,3,2\n" + string.Join("\n\n", layers) + "\n");

            // Pressed first on a fresh window, before anything loaded the game context.
            Dornenor.Core.GameContext.Deinitialize();
            ContentBuilderTests.RunForm(root, form => ((Button)form.Controls["button3"]).PerformClick());

            foreach (var name in new[] { "a", "b" })
            {
                var model = Load(Path.Combine(root, "models", name + ".qb"));
                Assert.Equal(new Vector3I(2, 3, 2), model.Dimensions);
                Assert.Equal(colors, model.ColorData);
            }
        }

        [Fact]
        public void RecompressEmptiesTheHiddenInsides()
        {
            var root = NewRoot();
            var cube = Enumerable.Repeat(Red, 27).ToArray();
            VoxelLoader.SaveQb(new Vector3I(3), cube, "rock", Path.Combine(root, "models/rock.qb"));

            ContentBuilderTests.RunForm(root, form => Click(form, "button4"));

            cube[1 + 3 + 9] = default(Color);
            Assert.Equal(cube, Load(Path.Combine(root, "models/rock.qb")).ColorData);
        }

        [Fact]
        public void FillHolesClosesAnEnclosedHoleOnly()
        {
            var root = NewRoot();
            var cube = Enumerable.Repeat(Red, 27).ToArray();
            cube[1 + 3 + 9] = default(Color);  // enclosed
            cube[0] = default(Color);          // a dent open to the outside
            VoxelLoader.SaveQb(new Vector3I(3), cube, "rock", Path.Combine(root, "models/rock.qb"));

            ContentBuilderTests.RunForm(root, form => Click(form, "button5"));

            var model = Load(Path.Combine(root, "models/rock.qb"));
            Assert.NotEqual(0, model.Read(1, 1, 1).A);
            Assert.Equal(0, model.Read(0, 0, 0).A);
        }

        [Fact]
        public void MaterialFromTileWritesTheSheetBesideTheTile()
        {
            var root = NewRoot();
            var tile = Path.Combine(root, "models/rock.qb");
            VoxelLoader.SaveQb(new Vector3I(16), Enumerable.Repeat(Red, 16 * 16 * 16).ToArray(), "rock", tile);

            ContentBuilderTests.RunForm(root, form => ClickWithFile(form, "btnMaterialFromTile", tile));

            var sheet = Load(tile + ".material.qb");
            Assert.Equal(new Vector3I(304, 112, 48), sheet.Dimensions);
            // The tile sits in the core cell and is copied into the shapes; its insides are emptied.
            Assert.True(SameRgb(Red, sheet.Read(208, 16, 16)));
            Assert.True(SameRgb(Red, sheet.Read(256, 16, 16)));
            Assert.Equal(0, sheet.Read(215, 23, 23).A);
        }

        [Fact]
        public void RebuildFromCorePresetWritesTheProcessedTileAndItsReference()
        {
            var root = NewRoot();
            var core = new VoxelObject(new Vector3I(16), Vector3I.Zero, Vector3I.Zero, new Vector3I(16), Enumerable.Repeat(Red, 16 * 16 * 16).ToArray(), false);
            var sheet = VoxelHelper.BuildMaterialFromCoreTile(core);
            // The core cell is then edited: the rebuild carries the edit into every copy.
            var blue = new Color(30, 60, 220, 255);
            for (var i = 0; i < 16 * 16 * 16; i++)
                sheet.Write(208 + i % 16, 16 + i / 256, 16 + i / 16 % 16, blue);
            var file = Path.Combine(root, "models/rock.material.qb");
            VoxelLoader.SaveQb(sheet.Dimensions, sheet.ColorData, "material", file);
            File.WriteAllText(Path.Combine(root, "tilelayout.config"),
                "{\"coreOffset\":[208,16,16],\"layout\":{" + string.Join(",", Enumerable.Range(0, 256).Select(c => "\"" + c + "\":[]")) + "}}");
            File.WriteAllText(Path.Combine(root, "contextlayout.config"), "{\"regions\":[{\"from\":[208,16,16],\"size\":[16,16,16],\"to\":[[0,64,0]]}]}");

            ContentBuilderTests.RunForm(root, form => ClickWithFile(form, "btnRebuildFromCore", file));

            var result = Load(file);
            Assert.Equal(new Vector3I(304, 112, 48), result.Dimensions);
            Assert.True(SameRgb(blue, result.Read(208, 16, 16)));  // the core cell
            Assert.True(SameRgb(blue, result.Read(256, 16, 16)));  // a core shape copy
            Assert.True(SameRgb(blue, result.Read(0, 64, 0)));     // the context region copy
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(file + ".reference.qb"));
        }

        private static string NewRoot()
        {
            var root = Path.Combine(TestPaths.NewTempDir(), "content");
            Directory.CreateDirectory(Path.Combine(root, "models"));
            return root;
        }

        private static VoxelObject Load(string path)
        {
            return VoxelObject.Load(path, x => AtomicFile.ReadStream(x, true), Vector3I.Zero, new Vector3I(int.MaxValue));
        }

        private static bool SameRgb(Color expected, Color actual)
        {
            return expected.R == actual.R && expected.G == actual.G && expected.B == actual.B && actual.A != 0;
        }

        /// <summary>Clicks a button whose job works on the content root's files, over the loaded game context.</summary>
        private static void Click(ContentBuilderForm form, string button)
        {
            ContentBuilderForm.JustInit();
            ((Button)form.Controls[button]).PerformClick();
        }

        /// <summary>
        /// Clicks a button that asks for a file, answering the form's open-file dialog with the file:
        /// Mono draws the dialog as a form of its own whose accept button is Open.
        /// </summary>
        private static void ClickWithFile(ContentBuilderForm form, string button, string file)
        {
            var dialog = (OpenFileDialog)typeof(ContentBuilderForm).GetField("openFileDialog1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            dialog.FileName = file;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    var shown = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "DialogForm" && x.Visible && !x.IsDisposed);
                    if (shown == null)
                        return;
                    timer.Stop();
                    shown.AcceptButton.PerformClick();
                };
                timer.Start();
                ((Button)form.Controls[button]).PerformClick();
            }
        }
    }
}
