using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dornenor.ContentBuilder;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dornenor.Tests
{
    [CollectionDefinition("ContentBuilder", DisableParallelization = true)]
    public class ContentBuilderCollection
    {
    }

    /// <summary>
    /// The content builder's jobs: the command line through the exe under Mono, the window jobs
    /// through ContentBuilderForm in this process (they share the static content root and game
    /// context, and the price export writes to the working directory, so they run alone).
    /// </summary>
    [Collection("ContentBuilder")]
    public class ContentBuilderTests
    {
        // A copy of bin/ three folders down, so that the program's ..\..\..\version.json and the
        // ModException.txt it writes beside itself land in this test's own folder.
        internal static readonly Lazy<string> ProgramCopy = new Lazy<string>(() =>
        {
            var dir = Path.Combine(TestPaths.NewTempDir(), "a", "b", "c");
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(TestPaths.Bin).Where(x => x.EndsWith(".exe") || x.EndsWith(".dll") || x.EndsWith(".config")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return Path.Combine(dir, "Dornenor.ContentBuilder.exe");
        });

        internal static string ProgramDir => Path.GetDirectoryName(ProgramCopy.Value);

        internal static string NewContentRoot()
        {
            var root = Path.Combine(TestPaths.NewTempDir(), "content");
            Directory.CreateDirectory(root);
            return root;
        }

        internal static void Write(string root, string relative, string text)
        {
            var path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static string Item(string code, string pricing, string searchable = "true")
        {
            return "{\"code\":\"" + code + "\",\"searchable\":" + searchable + (pricing == null ? "" : ",\"pricing\":" + pricing) + "}";
        }

        [Fact]
        public void VersionBumpsTheVersionFileAndWritesTheVersionText()
        {
            var top = Path.GetFullPath(Path.Combine(ProgramDir, "..", "..", ".."));
            var root = NewContentRoot();
            Directory.CreateDirectory(Path.Combine(root, "dornenor", "ui"));
            File.WriteAllText(Path.Combine(top, "version.json"), "{\"codeName\":\"Thorn\",\"major\":1,\"mid\":2,\"minor\":3,\"dateCode\":\"200101\",\"datePoint\":4}");
            Write(top, "Libraries/steamsdk/tools/ContentBuilder/scripts/dornenor_build_405710.vdf", "\"appbuild\"\n{\n\t\"desc\" \"old\"\n}\n");

            var (code, output) = TestPaths.Run(ProgramCopy.Value, "/version /silent \"" + root + "\"");

            Assert.True(code == 0, output);
            var version = JObject.Parse(File.ReadAllText(Path.Combine(top, "version.json")));
            var today = DateTime.UtcNow.ToString("yyMMdd");
            Assert.Equal(4, (long)version["minor"]);
            Assert.Equal(today, (string)version["dateCode"]);
            Assert.Equal(1, (long)version["datePoint"]);
            var buildName = "Thorn 1.2.4 (" + today + "a)";
            Assert.Equal(buildName, File.ReadAllText(Path.Combine(root, "version.txt")));
            Assert.Equal(buildName, File.ReadAllText(Path.Combine(root, "dornenor", "ui", "version.html")));
            Assert.Contains("\t\"desc\" \"" + buildName + "\"", File.ReadAllLines(Path.Combine(top, "Libraries/steamsdk/tools/ContentBuilder/scripts/dornenor_build_405710.vdf")));
        }

        [Fact]
        public void RemoveUnusedCacheDeletesCachesWhoseFileIsGone()
        {
            var root = NewContentRoot();
            Write(root, "tiles/rock.qb", "qb");
            Write(root, "tiles/rock.qb.cache", "cache");
            Write(root, "tiles/gone.qb.cache", "cache");

            var (code, output) = TestPaths.Run(ProgramCopy.Value, "/silent /removedUnusedCache \"" + root + "\"");

            Assert.True(code == 0, output);
            Assert.True(File.Exists(Path.Combine(root, "tiles/rock.qb.cache")));
            Assert.False(File.Exists(Path.Combine(root, "tiles/gone.qb.cache")));
        }

        [Fact]
        public void SilentValidationPassesGoodContentAndFailsOnDuplicateCodesAndBrokenMods()
        {
            var root = NewContentRoot();
            Write(root, "items/apple.item", Item("test.apple", "{\"value\":10,\"buyable\":true}"));
            Write(root, "tiles/rock.tile", Item("test.rock", "{\"value\":5,\"buyable\":true}"));
            Write(root, "tiles/rock.qb", "qb");
            Write(root, "tiles/rock.qb.cache", "cache");
            Write(root, "tiles/stale.qb.cache", "cache");

            // Good content: exit 0, and the old cache (its base file gone) is removed.
            var (code, output) = TestPaths.Run(ProgramCopy.Value, "/silent \"" + root + "\"");
            Assert.True(code == 0, output);
            Assert.Contains("Completed Revalidation", output);
            Assert.True(File.Exists(Path.Combine(root, "tiles/rock.qb.cache")));
            Assert.False(File.Exists(Path.Combine(root, "tiles/stale.qb.cache")));

            // Two buyable items with one code.
            Write(root, "items/apple2.item", Item("test.apple", "{\"value\":12,\"buyable\":true}"));
            (code, output) = TestPaths.Run(ProgramCopy.Value, "/silent \"" + root + "\"");
            Assert.Equal(1, code);
            Assert.Contains("Two items exist with the code: test.apple", output);
            File.Delete(Path.Combine(root, "items/apple2.item"));

            // A broken file of a mod, as the mod manager runs it: ModException.txt names the mod.
            Write(root, "mods/badmod/items/broken.item", "{ \"code\": ");
            (code, output) = TestPaths.Run(ProgramCopy.Value, "/silent /modmanager \"" + root + "\"");
            Assert.Equal(1, code);
            Assert.Equal("badmod", File.ReadAllLines(Path.Combine(ProgramDir, "ModException.txt"))[0]);
        }

        [Fact]
        public void WindowOpensAndClosesOnTheWindowManagersClose()
        {
            RunWindowUntilClosed(ProgramCopy.Value, "\"" + NewContentRoot() + "\"", "Content Builder");
        }

        /// <summary>Runs a program of the copy under Mono, waits for its window and closes it as a window manager does; the program must end with exit code 0.</summary>
        internal static void RunWindowUntilClosed(string program, string arguments, string title)
        {
            var before = X11.FindWindows(title);
            var psi = new ProcessStartInfo("mono", "--debug \"" + program + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(program)
            };
            using (var process = Process.Start(psi))
            {
                try
                {
                    IntPtr window = IntPtr.Zero;
                    for (var i = 0; i < 300 && window == IntPtr.Zero && !process.HasExited; i++)
                    {
                        Thread.Sleep(100);
                        window = X11.FindWindows(title).Except(before).FirstOrDefault();
                    }
                    Assert.True(window != IntPtr.Zero, "no window");

                    X11.SendClose(window);
                    Assert.True(process.WaitForExit(30000), "window did not close");
                    if (process.ExitCode != 0)
                        Assert.Fail(process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd());
                }
                finally
                {
                    if (!process.HasExited)
                        process.Kill();
                }
            }
        }

        [Fact]
        public void ExportWritesAPriceRowPerItem()
        {
            var root = NewContentRoot();
            Write(root, "items/apple.item", Item("test.apple", "{\"value\":100,\"sellPrice\":60,\"buyable\":true}"));
            Write(root, "tiles/rock.tile", Item("test.rock", "{\"value\":8,\"sellPrice\":3,\"buyable\":false}", "false"));
            Write(root, "items/stick.item", Item("test.stick", null));
            var csv = Path.GetFullPath("pricedata.csv");
            File.Delete(csv);

            var reported = RunForm(root, form =>
            {
                // The window opens with all its buttons shown.
                Assert.All(form.Controls.OfType<Button>(), x => Assert.True(x.Visible, x.Name));
                var export = (Button)form.Controls["btnGeneratePrices"];
                export.PerformClick();
                PumpUntil(() => export.Enabled);
            });

            try
            {
                Assert.Null(reported);
                Assert.Equal(new[] { "test.apple,100,60,True,True", "test.rock,8,3,False,False", "test.stick,-1,-1,True,False" }, File.ReadAllLines(csv));
            }
            finally
            {
                File.Delete(csv);
            }
        }

        [Fact]
        public void ImportRewritesThePricingOfEachListedItem()
        {
            var root = NewContentRoot();
            Write(root, "items/apple.item", Item("test.apple", "{\"value\":100,\"sellPrice\":60,\"buyable\":true}"));
            Write(root, "tiles/rock.tile", Item("test.rock", "{\"value\":8,\"sellPrice\":3,\"buyable\":false}", "false"));
            var csv = Path.Combine(TestPaths.NewTempDir(), "prices.csv");
            File.WriteAllLines(csv, new[] { "test.apple,150,90,True,True", "test.rock,-1,-1,False,False" });

            Assert.Null(RunForm(root, form => RunJob(() => form.ProcessPriceImport(null, csv))));

            var apple = JObject.Parse(File.ReadAllText(Path.Combine(root, "items/apple.item")));
            Assert.Equal(150, (long)apple["pricing"]["value"]);
            Assert.Equal(90, (long)apple["pricing"]["sellPrice"]);
            Assert.True((bool)apple["pricing"]["buyable"]);
            Assert.True((bool)apple["searchable"]);
            var rock = JObject.Parse(File.ReadAllText(Path.Combine(root, "tiles/rock.tile")));
            Assert.Null(rock["pricing"]);
            Assert.False((bool)rock["searchable"]);
        }

        [Fact]
        public void ImportReportsAMalformedLineOrAnUnknownCode()
        {
            var root = NewContentRoot();
            var apple = Item("test.apple", "{\"value\":100,\"sellPrice\":60,\"buyable\":true}");
            Write(root, "items/apple.item", apple);
            var csv = Path.Combine(TestPaths.NewTempDir(), "prices.csv");

            // The whole file is checked before any item file is written.
            File.WriteAllLines(csv, new[] { "test.apple,150,90,True,True", "test.apple,lots,90,True,True" });
            var reported = RunForm(root, form => RunJob(() => form.ProcessPriceImport(null, csv)));
            Assert.Contains("Invalid csv price format at line: 2: test.apple,lots,90,True,True", reported);
            Assert.Equal(apple, File.ReadAllText(Path.Combine(root, "items/apple.item")));

            File.WriteAllLines(csv, new[] { "test.nothing,1,1,True,True" });
            reported = RunForm(root, form => RunJob(() => form.ProcessPriceImport(null, csv)));
            Assert.Contains("No such item: test.nothing", reported);
        }

        [Fact]
        public void CatalogueListHoldsTheBuyableItemsNotUnlockedFromStart()
        {
            var root = NewContentRoot();
            Write(root, "items/apple.item", Item("test.apple", "{\"value\":10,\"buyable\":true,\"appearsInCatalogue\":true}"));
            Write(root, "items/pear.item", Item("test.pear", "{\"value\":10,\"buyable\":true,\"appearsInCatalogue\":true,\"catalogueUnlockedFromStart\":true}"));
            Write(root, "items/plum.item", Item("test.plum", "{\"value\":10,\"buyable\":false,\"appearsInCatalogue\":true}"));
            Write(root, "items/fig.item", Item("test.fig", "{\"value\":10,\"buyable\":true,\"appearsInCatalogue\":false}"));
            Write(root, "tiles/rock.tile", Item("test.rock", "{\"value\":10,\"buyable\":true,\"appearsInCatalogue\":true}", "false"));
            var list = Path.Combine(TestPaths.NewTempDir(), "catalogue.csv");

            // button8's handler asks for the file and runs FindAllItems with it in the background.
            var findAllItems = typeof(ContentBuilderForm).GetMethod("FindAllItems", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Null(RunForm(root, form => RunJob(() => findAllItems.Invoke(form, new object[] { null, list }))));

            Assert.Equal(new[] { "test.apple", "test.rock" }, File.ReadAllLines(list).OrderBy(x => x, StringComparer.Ordinal));
        }

        /// <summary>
        /// Opens the window on this thread over the content root, runs the job and disposes the
        /// window (closing it would start the form's exit timer, which ends the process). Gives
        /// the text of the message box the job reported with, null if none.
        /// </summary>
        internal static string RunForm(string root, Action<ContentBuilderForm> job)
        {
            Properties.SetContentRoot(root);
            var form = new ContentBuilderForm();
            try
            {
                form.Show();
                Application.DoEvents();
                return CloseMessageBoxWhile(() => job(form));
            }
            finally
            {
                form.Dispose();
            }
        }

        /// <summary>Runs a job's worker method in the background, as the buttons do, while this (UI) thread serves its Invoke.</summary>
        private static void RunJob(Action job)
        {
            var task = Task.Run(job);
            PumpUntil(() => task.IsCompleted);
            task.GetAwaiter().GetResult();
        }

        internal static void PumpUntil(Func<bool> done)
        {
            var deadline = DateTime.UtcNow.AddMinutes(2);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < deadline, "job did not finish");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs the action; a message box it shows on this thread is read and closed. Mono draws
        /// the box as a form of its own, holding the text in its field msgbox_text.
        /// </summary>
        private static string CloseMessageBoxWhile(Action action)
        {
            string text = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // A box closed earlier can stay listed for a while, hidden.
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "MessageBoxForm" && x.Visible && !x.IsDisposed);
                    if (box == null)
                        return;
                    timer.Stop();
                    text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                    box.Close();
                };
                timer.Start();
                action();
            }
            return text;
        }

        /// <summary>Finds top-level windows by title and asks one to close, as a window manager does (WM_DELETE_WINDOW).</summary>
        internal static class X11
        {
            private const string Lib = "libX11.so.6";

            [DllImport(Lib)] private static extern IntPtr XOpenDisplay(IntPtr name);
            [DllImport(Lib)] private static extern int XCloseDisplay(IntPtr display);
            [DllImport(Lib)] private static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport(Lib)] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            [DllImport(Lib)] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
            [DllImport(Lib)] private static extern int XFree(IntPtr data);
            [DllImport(Lib)] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
            [DllImport(Lib)] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref ClientMessage message);
            [DllImport(Lib)] private static extern int XFlush(IntPtr display);

            [StructLayout(LayoutKind.Sequential)]
            private struct ClientMessage
            {
                public int Type;
                public IntPtr Serial;
                public int SendEvent;
                public IntPtr Display;
                public IntPtr Window;
                public IntPtr MessageType;
                public int Format;
                public IntPtr L0, L1, L2, L3, L4;
            }

            public static List<IntPtr> FindWindows(string title)
            {
                var display = XOpenDisplay(IntPtr.Zero);
                Assert.True(display != IntPtr.Zero, "no X display (run under xvfb-run)");
                try
                {
                    var result = new List<IntPtr>();
                    Collect(display, XDefaultRootWindow(display), title, result);
                    return result;
                }
                finally
                {
                    XCloseDisplay(display);
                }
            }

            private static void Collect(IntPtr display, IntPtr window, string title, List<IntPtr> result)
            {
                IntPtr name;
                if (XFetchName(display, window, out name) != 0 && name != IntPtr.Zero)
                {
                    if (Marshal.PtrToStringAnsi(name) == title)
                        result.Add(window);
                    XFree(name);
                }
                IntPtr root, parent, children;
                int count;
                if (XQueryTree(display, window, out root, out parent, out children, out count) == 0 || children == IntPtr.Zero)
                    return;
                for (var i = 0; i < count; i++)
                    Collect(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), title, result);
                XFree(children);
            }

            public static void SendClose(IntPtr window)
            {
                var display = XOpenDisplay(IntPtr.Zero);
                try
                {
                    var message = new ClientMessage
                    {
                        Type = 33, // ClientMessage
                        Window = window,
                        MessageType = XInternAtom(display, "WM_PROTOCOLS", false),
                        Format = 32,
                        L0 = XInternAtom(display, "WM_DELETE_WINDOW", false)
                    };
                    XSendEvent(display, window, false, IntPtr.Zero, ref message);
                    XFlush(display);
                }
                finally
                {
                    XCloseDisplay(display);
                }
            }
        }
    }
}
