using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Dornenor.ContentBuilder;
using Lansatia.Base;
using Newtonsoft.Json;
using Xunit;

namespace Dornenor.Tests
{
    /// <summary>The content builder's .wav compression (silent /csr run) and dialogue tagging (the dialoguetag button).</summary>
    [Collection("ContentBuilder")]
    public class WavDialogueTests
    {
        [Fact]
        public void CsrRunCompressesEveryWaveAndDeletesIt()
        {
            var root = ContentBuilderTests.NewContentRoot();
            var waves = new[] { "sfx/step.wav", "sfx/deep/bell.wav" };
            WriteWave(Path.Combine(root, waves[0]), Enumerable.Range(0, 100000).Select(x => (byte)(x % 7)).ToArray());
            WriteWave(Path.Combine(root, waves[1]), new byte[] { 1, 2, 3 });
            var encoded = waves.Select(x => CustomWaveCoder.Encode(new MemoryStream(File.ReadAllBytes(Path.Combine(root, x)))).ToArray()).ToArray();

            var (code, output) = TestPaths.Run(ContentBuilderTests.ProgramCopy.Value, "/silent /csr \"" + root + "\"");

            Assert.True(code == 0, output);
            Assert.Empty(Directory.GetFiles(root, "*.wav", SearchOption.AllDirectories));
            for (var i = 0; i < waves.Length; i++)
            {
                var csr = File.ReadAllBytes(Path.Combine(root, waves[i] + ".csr"));
                var input = new MemoryStream(csr, 0, csr.Length, false, true);
                Assert.Equal(encoded[i].Length, input.ReadInt());
                var payload = new MemoryStream();
                LZ4ToMemoryDecompressStream.Decompress(input, payload);
                Assert.Equal(encoded[i], payload.ToArray());
            }
        }

        [Fact]
        public void DialogueTagTagsTheUntaggedLinesAndWritesTheLanguageFile()
        {
            var root = ContentBuilderTests.NewContentRoot();
            var nodes = new[]
            {
                new { title = "Start", tags = "", body = "Hello, $player;!\n<<set $met to true>>\nHow are you? #line:10000100\n// asks first\n-> Fine\nFine, thanks.\n[[Leave|End]]" },
                new { title = "End", tags = "", body = "Goodbye." }
            };
            ContentBuilderTests.Write(root, "dialogue/greet.json", JsonConvert.SerializeObject(nodes));
            ContentBuilderTests.Write(root, "dialogue/greet.dialogue", "{\"code\":\"greet\",\"dialogue\":\"dialogue/greet.json\"}");
            var json = Path.Combine(root, "dialogue/greet.json");

            TagThroughTheButton(root, Path.Combine(root, "dialogue/greet.dialogue"));

            var tagged = File.ReadAllText(json);
            Assert.Equal(new[] { "10000010", "10000100", "10000200", "10000300" }, Regex.Matches(tagged, "#line:(\\d+)").Cast<Match>().Select(x => x.Groups[1].Value));
            Assert.Equal(new[]
            {
                "language.code=en-GB",
                "language=English",
                "greet.line:10000010=Hello, {0-player}!",
                "greet.line:10000100=How are you?",
                "greet.line:10000200=Fine, thanks.",
                "greet.line:10000300=Goodbye."
            }, File.ReadAllLines(Path.Combine(root, "dialogue/greet_en_GB.lang")));

            // Every line is tagged now: a second run leaves the dialogue as it is.
            TagThroughTheButton(root, Path.Combine(root, "dialogue/greet.dialogue"));
            Assert.Equal(tagged, File.ReadAllText(json));

            // When the tagged line is the last, the lines before it are numbered below it.
            ContentBuilderTests.Write(root, "dialogue/last.json", JsonConvert.SerializeObject(new[] { new { title = "Start", tags = "", body = "First.\nSecond.\nThird. #line:10000100" } }));
            ContentBuilderTests.Write(root, "dialogue/last.dialogue", "{\"code\":\"last\",\"dialogue\":\"dialogue/last.json\"}");
            TagThroughTheButton(root, Path.Combine(root, "dialogue/last.dialogue"));
            Assert.Equal(new[] { "10000010", "10000020", "10000100" }, Regex.Matches(File.ReadAllText(Path.Combine(root, "dialogue/last.json")), "#line:(\\d+)").Cast<Match>().Select(x => x.Groups[1].Value));
        }

        /// <summary>Clicks "Tag dialogue and generate language file", picks the file in the dialog it opens and waits for the job.</summary>
        private static void TagThroughTheButton(string root, string file)
        {
            Assert.Null(ContentBuilderTests.RunForm(root, form =>
            {
                var button = (Button)form.Controls["dialoguetag"];
                var dialog = (FileDialog)typeof(ContentBuilderForm).GetField("openFileDialog1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                using (var timer = new Timer { Interval = 50 })
                {
                    // Mono draws the dialog itself: type the name into its box and press Open.
                    timer.Tick += (s, e) =>
                    {
                        var window = (Form)typeof(CommonDialog).GetField("form", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                        if (!window.Visible)
                            return;
                        timer.Stop();
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = file;
                        ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
                    };
                    timer.Start();
                    button.PerformClick();
                }
                ContentBuilderTests.PumpUntil(() => button.Enabled);
            }));
        }

        private static void WriteWave(string path, byte[] sound)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new BinaryWriter(File.Create(path), Encoding.ASCII))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + sound.Length);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);      // PCM
                writer.Write((short)1);      // mono
                writer.Write(8000);          // samples per second
                writer.Write(8000);          // bytes per second
                writer.Write((short)1);      // block align
                writer.Write((short)8);      // bits per sample
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(sound.Length);
                writer.Write(sound);
            }
        }
    }
}
