using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dornenor.Auth;
using Dornenor.Launcher;
using Dornenor.Services;
using Xunit;

namespace Dornenor.Tests
{
    /// <summary>
    /// Tests that show windows on the one X display, or point AuthPublicConstants' server
    /// addresses at a stand-in, run one at a time.
    /// </summary>
    [CollectionDefinition("Server addresses and windows")]
    public class ServerAddressesAndWindows
    {
    }

    [Collection("Server addresses and windows")]
    public class LauncherTests
    {
        [Fact]
        public void StartOpensOneWindowWithItsBackgroundAndStatusLine()
        {
            var storage = TestPaths.NewTempDir();
            Ui.Run(() =>
            {
                using (var form = new LauncherForm(null, storage))
                {
                    var statuses = Ui.Statuses(form);
                    form.Show();
                    Ui.Pump(() => statuses.Count > 0);
                    Assert.NotNull(form.BackgroundImage);
                    Assert.Equal("Not logged in.", statuses[0]);
                }
            });

            // A second launcher finds the first, says so (its message box is answered) and ends. A
            // wrapper naming the launcher's .exe (xvfb-run, timeout) is no launcher.
            var before = XWindows.Shown();
            var wrapper = Process.Start(new ProcessStartInfo("sh", "-c \"read x\" \"" + Path.Combine(TestPaths.Bin, "Dornenor.Launcher.exe") + "\"") { UseShellExecute = false, RedirectStandardInput = true });
            var first = StartLauncher(storage);
            try
            {
                Assert.NotEqual(IntPtr.Zero, XWindows.WaitForNew("Dornenor Launcher", before));
                before = XWindows.Shown();
                var second = StartLauncher(storage);
                Assert.True(XWindows.PressReturnInNew("", before));
                Assert.True(second.WaitForExit(60000));
                Assert.Equal(0, second.ExitCode);
                Assert.Equal(1, XWindows.CountTitled("Dornenor Launcher"));
                Assert.False(first.HasExited);
            }
            finally
            {
                if (!first.HasExited)
                    first.Kill();
                first.WaitForExit();
                wrapper.Kill();
            }
        }

        [Fact]
        public void AccountButtonsShowTheAnswersOrTheAuthKeyCheckThatStopsThem()
        {
            var storage = TestPaths.NewTempDir();
            AuthTests.WriteWeakCredentials(storage, "ann", "uid-1");
            var host = AuthPublicConstants.AuthServerHost;
            var port = AuthTests.FreePort();
            using (var server = new AuthServer(port))
            {
                server.Start();
                AuthPublicConstants.AuthServerHost = "http://127.0.0.1:" + port;
                try
                {
                    Ui.Run(() =>
                    {
                        using (var form = new LauncherForm(null, storage))
                        {
                            var statuses = Ui.Statuses(form);
                            form.Show();
                            Ui.Pump(() => statuses.Count > 0);
                            Assert.Equal("Logged in as ann.", statuses.Last());
                            Ui.Find<TextBox>(form, "emailTextBox").Text = "Ann@Example.org";
                            Ui.Find<TextBox>(form, "passwordTextBox").Text = "secret1";
                            Ui.Find<TextBox>(form, "usernameTextBox").Text = "ann";
                            Ui.Find<TextBox>(form, "productKeyTextBox").Text = "AAAA-BBBB-CCCC";

                            Ui.Click(form, "claimKeyButton");
                            Assert.Equal("DornenorKey is not valid.", statuses.Last());
                            Ui.Click(form, "logOutButton");
                            Assert.Equal("Logged out.", statuses.Last());
                            Assert.False(File.Exists(Path.Combine(storage, AuthPublicConstants.PrivateCredentialsFilename)));
                            Ui.Click(form, "claimKeyButton");
                            Assert.Equal("Log in to claim a product key for your account.", statuses.Last());
                            // The password is encrypted to the auth server's key, which is empty.
                            Ui.Click(form, "loginButton");
                            Assert.Contains("public key is empty", statuses.Last());
                            Ui.Click(form, "createAccountButton");
                            Assert.Contains("public key is empty", statuses.Last());
                            Ui.Click(form, "resetPasswordButton");
                            Assert.Equal("Account not found.", statuses.Last());
                        }
                    });
                }
                finally
                {
                    AuthPublicConstants.AuthServerHost = host;
                }
            }
        }

        [Fact]
        public void CrashLogsAreOfferedSentToTheLogServerAndRemoved()
        {
            var storage = TestPaths.NewTempDir();
            var crashLogs = Directory.CreateDirectory(Path.Combine(storage, "bin", "crashlogs")).FullName;
            File.WriteAllText(Path.Combine(crashLogs, "a.crash"), "crash a");
            File.WriteAllText(Path.Combine(crashLogs, "b.crash"), "crash b");
            var received = TestPaths.NewTempDir();
            var host = AuthPublicConstants.LogServerHost;
            var port = AuthTests.FreePort();
            using (var server = new LogServer(port, received))
            {
                server.Start();
                AuthPublicConstants.LogServerHost = "http://127.0.0.1:" + port;
                try
                {
                    var before = XWindows.Shown();
                    var answer = XWindows.AnswerLater("Crash logs", before);
                    Ui.Run(() =>
                    {
                        using (var form = new LauncherForm(null, storage))
                        {
                            var statuses = Ui.Statuses(form);
                            form.Show();
                            Ui.Pump(() => statuses.Count > 1);
                            Assert.Equal("Crash logs sent, thank you.", statuses[1]);
                        }
                    });
                    Assert.True(answer.Result);
                }
                finally
                {
                    AuthPublicConstants.LogServerHost = host;
                }
            }
            Assert.Empty(Directory.GetFiles(crashLogs, "*.crash"));
            Assert.Equal(new[] { "loginfo.txt", "logs/a.crash", "logs/b.crash" }, ZipEntries(Directory.GetFiles(received).Single()));
        }

        [Fact]
        public void PlayStartsTheClient()
        {
            var storage = TestPaths.NewTempDir();
            Ui.Run(() =>
            {
                using (var form = new LauncherForm(null, storage))
                {
                    var statuses = Ui.Statuses(form);
                    form.Show();
                    var output = ChildOutput.Capture(() => Ui.Click(form, "playButton"), "Dornenor game started");
                    Assert.Contains("Dornenor game started with arguments:", output);
                    Assert.Equal("Starting the game.", statuses.Last());
                }
            });
        }

        [Fact]
        public void ServerBoxTestsThePortStartsTheServerAndRefusesAShortName()
        {
            var hostname = CreateServerBox.ListingServerHostname;
            var listingPort = CreateServerBox.ListingServerPortNumber;
            var port = AuthTests.FreePort();
            using (var listing = new ListingServer(port))
            {
                listing.Start();
                CreateServerBox.ListingServerHostname = "127.0.0.1";
                CreateServerBox.ListingServerPortNumber = port;
                try
                {
                    Ui.Run(() =>
                    {
                        using (var form = new LauncherForm(null, TestPaths.NewTempDir()))
                        {
                            var statuses = Ui.Statuses(form);
                            form.Show();
                            Ui.Click(form, "hostServerButton");
                            var owned = Assert.IsType<CreateServerBox>(form.OwnedForms.Single());
                            // Test Port while the launcher's status line fades answers as fast as otherwise.
                            Ui.Pump(() => statuses.Count > 0);
                            var status = Ui.Find<Control>(form, "statusQueue").Controls[0];
                            var top = status.Top;
                            Ui.Pump(() => status.Top < top);
                            Ui.Find<TextBox>(owned, "portTextBox").Text = AuthTests.FreePort().ToString();
                            Ui.Find<CheckBox>(owned, "forwardPortCheckBox").Checked = false;
                            var watch = Stopwatch.StartNew();
                            TestPort(owned);
                            Assert.True(watch.ElapsedMilliseconds < 15000, watch.ElapsedMilliseconds + " ms");
                            owned.Close();
                        }
                        using (var box = new CreateServerBox())
                        {
                            box.Show();
                            Ui.Pump(() => Ui.Find<Button>(box, "StartServerButton").Enabled);
                            var statuses = new List<string>();
                            Ui.Find<Label>(box, "testPortStatusLabel").TextChanged += (sender, args) => statuses.Add(((Label)sender).Text);

                            // UPnP off: the listing stand-in calls back on the port and answers OK,
                            // while the window goes on handling its messages.
                            var serverPort = AuthTests.FreePort();
                            Ui.Find<TextBox>(box, "portTextBox").Text = serverPort.ToString();
                            Ui.Find<CheckBox>(box, "forwardPortCheckBox").Checked = false;
                            var stall = TestPort(box);
                            Assert.True(stall < 1000, stall + " ms without handling messages");
                            Assert.Equal("Test successful", statuses.Last());
                            Assert.DoesNotContain("Failed port forward", statuses);
                            Assert.Equal("127.0.0.1:" + serverPort, Ui.Find<TextBox>(box, "externalAddressTextBox").Text);

                            // UPnP on: no device is found; the port test goes on.
                            statuses.Clear();
                            Ui.Find<TextBox>(box, "portTextBox").Text = AuthTests.FreePort().ToString();
                            Ui.Find<CheckBox>(box, "forwardPortCheckBox").Checked = true;
                            TestPort(box);
                            Assert.Equal(new[] { "Forwarding port", "Failed port forward" }, statuses.Take(2));
                            Assert.Equal("Test successful", statuses.Last());

                            Ui.Find<TextBox>(box, "portTextBox").Text = serverPort.ToString();
                            Ui.Find<TextBox>(box, "storageNameTextBox").Text = "My World";
                            Ui.Find<TextBox>(box, "passwordTextBox").Text = "pass word";
                            Ui.Find<CheckBox>(box, "forwardPortCheckBox").Checked = false;
                            var output = ChildOutput.Capture(() => Ui.Click(box, "StartServerButton"), "--farmCount=1");
                            foreach (var argument in new[] { "--upnp=false", "--port=" + serverPort, "--storage=My_World", "--password=pass word", "--noPause=false" })
                                Assert.Contains("  " + argument + "\n", output);

                            Ui.Find<TextBox>(box, "storageNameTextBox").Text = "ab";
                            Assert.False(Ui.Find<Button>(box, "StartServerButton").Enabled);
                            box.Close();
                        }
                    });
                }
                finally
                {
                    CreateServerBox.ListingServerHostname = hostname;
                    CreateServerBox.ListingServerPortNumber = listingPort;
                }
            }
        }

        [Fact]
        public void StatusLineWrapsLongWordsAndFadesEveryMessageOut()
        {
            Ui.Run(() =>
            {
                using (var form = new Form())
                {
                    // Two lines fit.
                    var queue = new MessageQueue { Size = new Size(200, 30), ItemFadeoutSpeed = 5, ItemVisibleTime = 100 };
                    form.Controls.Add(queue);
                    form.Show();
                    // A word too wide for a line, after a break: every character once.
                    var message = "Could not open http://log.game.example/crashlogs/upload/averyveryverylongname now";
                    queue.PushMessage(message, Color.White, Color.Black);
                    Assert.Equal(message, string.Concat(Lines(queue.Controls[0])));

                    // A message longer than the panel fades out like the others.
                    queue.PushMessage("one two three four five six seven eight nine ten eleven twelve", Color.White, Color.Black);
                    Ui.Pump(() => queue.Controls.Count == 0);

                    // A push that drops the fading message leaves the next one where it is.
                    queue.PushMessage("first", Color.White, Color.Black);
                    var first = queue.Controls[0];
                    var top = first.Top;
                    Ui.Pump(() => first.Top < top);
                    queue.ItemVisibleTime = 60000;
                    queue.PushMessage("second", Color.White, Color.Black);
                    queue.PushMessage("third", Color.White, Color.Black);
                    var watch = Stopwatch.StartNew();
                    Ui.Pump(() => watch.ElapsedMilliseconds > 1000);
                    Assert.Equal(new[] { "second", "third" }, queue.Controls.Cast<Control>().Select(label => label.Text));
                }
            });
        }

        /// <summary>The wrapped lines of a status message.</summary>
        private static IEnumerable<string> Lines(Control message)
        {
            var lines = (System.Collections.IEnumerable)message.GetType().GetField("Lines").GetValue(message);
            return lines.Cast<object>().Select(line => (string)line.GetType().GetProperty("Text").GetValue(line));
        }

        [Fact]
        public void ServerNamesAndPasswordsFollowTheirLengthAndCharacterRules()
        {
            Assert.True(Checks.IsValidServername("abc"));
            Assert.True(Checks.IsValidServername("sixteen_chars_ok"));
            Assert.False(Checks.IsValidServername("ab"));
            Assert.False(Checks.IsValidServername("seventeen_chars_x"));
            Assert.False(Checks.IsValidServername("why?"));
            Assert.False(Checks.IsValidServername("a/b/c"));
            Assert.True(Checks.IsValidServerPassword("abc"));
            Assert.True(Checks.IsValidServerPassword(new string('x', 64)));
            Assert.False(Checks.IsValidServerPassword("ab"));
            Assert.False(Checks.IsValidServerPassword(new string('x', 65)));
        }

        /// <summary>Tests the port; gives the longest time the window thread handled no messages meanwhile.</summary>
        private static long TestPort(CreateServerBox box)
        {
            var address = Ui.Find<TextBox>(box, "externalAddressTextBox");
            var watch = Stopwatch.StartNew();
            long last = 0, longest = 0;
            Ui.Click(box, "TestPortButton");
            Ui.Pump(() =>
            {
                longest = Math.Max(longest, watch.ElapsedMilliseconds - last);
                last = watch.ElapsedMilliseconds;
                return address.Text.Length > 0;
            });
            return longest;
        }

        private static Process StartLauncher(string storage)
        {
            return Process.Start(new ProcessStartInfo("mono", "--debug \"" + Path.Combine(TestPaths.Bin, "Dornenor.Launcher.exe") + "\" \"/storage=" + storage + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = TestPaths.Bin
            });
        }

        internal static string[] ZipEntries(string zip)
        {
            using (var archive = ZipFile.OpenRead(zip))
                return archive.Entries.Select(entry => entry.FullName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>Runs window code on a thread of its own, and drives the controls by name.</summary>
    internal static class Ui
    {
        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext posts to the first thread that made one, not
        /// to this test's, so the window code's awaits come back through this queue, run by Pump.
        /// </summary>
        private sealed class PumpContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                Queue.Enqueue(() => callback(state));
            }
        }

        [ThreadStatic] private static PumpContext _context;

        public static void Run(Action body)
        {
            XWindows.KeepServerUp();
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    _context = new PumpContext();
                    body();
                    // Lets the closed windows go from the display.
                    Application.DoEvents();
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        /// <summary>Handles window messages until done holds (or fails after a minute).</summary>
        public static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 60000, "timed out");
                Application.DoEvents();
                while (_context.Queue.TryDequeue(out var continuation))
                {
                    SynchronizationContext.SetSynchronizationContext(_context);
                    continuation();
                }
                Thread.Sleep(10);
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void Click(Control parent, string name)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            Find<Button>(parent, name).PerformClick();
        }

        /// <summary>Every message the launcher puts in its status line, in order.</summary>
        public static List<string> Statuses(LauncherForm form)
        {
            var statuses = new List<string>();
            Find<Control>(form, "statusQueue").ControlAdded += (sender, args) => statuses.Add(args.Control.Text);
            return statuses;
        }
    }

    /// <summary>
    /// The programs a test starts write to the test's own standard output (file 1): for a while
    /// it is sent to a file, which they inherit.
    /// </summary>
    internal static class ChildOutput
    {
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);
        [DllImport("libc")] private static extern int close(int fd);

        public static string Capture(Action start, string expected)
        {
            var file = Path.Combine(TestPaths.NewTempDir(), "output.txt");
            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                Console.Out.Flush();
                var saved = dup(1);
                dup2(stream.SafeFileHandle.DangerousGetHandle().ToInt32(), 1);
                try
                {
                    start();
                }
                finally
                {
                    Console.Out.Flush();
                    dup2(saved, 1);
                    close(saved);
                }
            }
            var watch = Stopwatch.StartNew();
            string text;
            while (!(text = Read(file)).Contains(expected) && watch.ElapsedMilliseconds < 60000)
                Thread.Sleep(100);
            return text;
        }

        private static string Read(string file)
        {
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// The top-level windows on the X display xvfb-run gives, so a test can answer a message box
    /// a program shows: Return presses its default button.
    /// </summary>
    internal static class XWindows
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct XWindowAttributes
        {
            public int x, y, width, height, border_width, depth;
            public IntPtr visual, root;
            public int c_class, bit_gravity, win_gravity, backing_store;
            public IntPtr backing_planes, backing_pixel;
            public int save_under;
            public IntPtr colormap;
            public int map_installed, map_state;
            public IntPtr all_event_masks, your_event_mask, do_not_propagate_mask;
            public int override_redirect;
            public IntPtr screen;
        }

        /// <summary>
        /// Xvfb resets whenever its last client leaves, dropping any client connecting just then;
        /// this connection stays open so that never happens while the tests run.
        /// </summary>
        private static readonly IntPtr KeepServer = XOpenDisplay(IntPtr.Zero);

        private delegate int ErrorHandler(IntPtr display, IntPtr error);

        /// <summary>
        /// A window can close between listing it and asking for it; Xlib's own handler would end
        /// the process for that error, this one lets the call fail.
        /// </summary>
        private static readonly ErrorHandler IgnoreErrors = (display, error) => 0;

        static XWindows()
        {
            XSetErrorHandler(IgnoreErrors);
        }

        public static void KeepServerUp()
        {
        }

        private const int IsViewable = 2;
        private const int RevertToParent = 2;
        private const int XK_Return = 0xff0d;

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")] private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, out XWindowAttributes attributes);
        [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XFree(IntPtr data);
        [DllImport("libX11.so.6")] private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);
        [DllImport("libX11.so.6")] private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libX11.so.6")] private static extern int XSync(IntPtr display, bool discard);
        [DllImport("libX11.so.6")] private static extern IntPtr XSetErrorHandler(ErrorHandler handler);
        [DllImport("libXtst.so.6")] private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, IntPtr delay);

        /// <summary>The shown top-level windows and their titles ("" for none).</summary>
        public static Dictionary<IntPtr, string> Shown()
        {
            var display = XOpenDisplay(IntPtr.Zero);
            try
            {
                return Shown(display);
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        private static Dictionary<IntPtr, string> Shown(IntPtr display)
        {
            var result = new Dictionary<IntPtr, string>();
            if (XQueryTree(display, XDefaultRootWindow(display), out var root, out var parent, out var children, out var count) == 0)
                return result;
            for (var i = 0; i < count; i++)
            {
                var window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                if (XGetWindowAttributes(display, window, out var attributes) == 0 || attributes.map_state != IsViewable)
                    continue;
                var title = XFetchName(display, window, out var name) != 0 && name != IntPtr.Zero ? Marshal.PtrToStringAnsi(name) : "";
                if (name != IntPtr.Zero)
                    XFree(name);
                result[window] = title;
            }
            if (children != IntPtr.Zero)
                XFree(children);
            return result;
        }

        public static int CountTitled(string title)
        {
            return Shown().Values.Count(shown => shown == title);
        }

        /// <summary>Waits for a window with this title that was not shown before (none after a minute).</summary>
        public static IntPtr WaitForNew(string title, Dictionary<IntPtr, string> before)
        {
            var display = XOpenDisplay(IntPtr.Zero);
            try
            {
                return WaitForNew(display, title, before);
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        private static IntPtr WaitForNew(IntPtr display, string title, Dictionary<IntPtr, string> before)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 60000)
            {
                var window = Shown(display).Where(shown => shown.Value == title && !before.ContainsKey(shown.Key)).Select(shown => shown.Key).FirstOrDefault();
                if (window != IntPtr.Zero)
                    return window;
                Thread.Sleep(100);
            }
            return IntPtr.Zero;
        }

        /// <summary>PressReturnInNew on a thread of its own, while the test goes on.</summary>
        public static Task<bool> AnswerLater(string title, Dictionary<IntPtr, string> before)
        {
            return Task.Factory.StartNew(() => PressReturnInNew(title, before), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Waits for a window with this title that was not shown before, and presses Return in it
        /// until it closes (a press made before the program reads keys is lost).
        /// </summary>
        public static bool PressReturnInNew(string title, Dictionary<IntPtr, string> before)
        {
            var display = XOpenDisplay(IntPtr.Zero);
            try
            {
                var window = WaitForNew(display, title, before);
                var watch = Stopwatch.StartNew();
                while (window != IntPtr.Zero && watch.ElapsedMilliseconds < 60000)
                {
                    Thread.Sleep(500);
                    if (!Shown(display).ContainsKey(window))
                        return true;
                    XSetInputFocus(display, window, RevertToParent, IntPtr.Zero);
                    XSync(display, false);
                    Thread.Sleep(200);
                    var keycode = XKeysymToKeycode(display, (IntPtr)XK_Return);
                    XTestFakeKeyEvent(display, keycode, true, IntPtr.Zero);
                    XTestFakeKeyEvent(display, keycode, false, IntPtr.Zero);
                    XSync(display, false);
                    Thread.Sleep(1000);
                }
                return false;
            }
            finally
            {
                XCloseDisplay(display);
            }
        }
    }
}
