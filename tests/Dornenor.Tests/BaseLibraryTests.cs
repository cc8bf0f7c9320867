using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lansatia.Base;
using Xunit;

namespace Dornenor.Tests
{
    public interface ILoaderProbe
    {
    }

    public sealed class LoaderProbe : ILoaderProbe
    {
    }

    public class BaseLibraryTests
    {
        private static MemoryStream Stream(params byte[] data)
        {
            var stream = new MemoryStream();
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void AtomicFileWritesReplacesAndReadsBack()
        {
            var dir = TestPaths.NewTempDir();
            var file = Path.Combine(dir, "a.txt");
            AtomicFile.WriteText(file, "first");
            AtomicFile.WriteText(file, "second");
            Assert.Equal("second", AtomicFile.ReadText(file));
            Assert.Equal(0, AtomicFile.ReadStream(Path.Combine(dir, "missing")).Length);
            Assert.ThrowsAny<IOException>(() => AtomicFile.ReadStream(Path.Combine(dir, "missing"), true));
            AtomicFile.Move(file, file + ".moved");
            Assert.False(File.Exists(file));
            AtomicFile.Delete(file + ".moved");
            Assert.False(File.Exists(file + ".moved"));
        }

        [Fact]
        public void LockFileRefusesALiveHolderAndTakesOverAnEndedOne()
        {
            var file = Path.Combine(TestPaths.NewTempDir(), "server.lock");
            using (var other = System.Diagnostics.Process.Start("sleep", "30"))
            {
                File.WriteAllText(file, "Dornenor Server Lockfile\nProcessId: " + other.Id + "\nTime: now");
                var error = Assert.Throws<IOException>(() => new LockFile(file).Lock());
                Assert.StartsWith("Failed to acquire lock file '" + file + "' because it is being used by", error.Message);
                other.Kill();
                other.WaitForExit();
            }
            var lockFile = new LockFile(file);
            lockFile.Lock();
            Assert.Contains("ProcessId: " + System.Diagnostics.Process.GetCurrentProcess().Id, File.ReadAllText(file));
            lockFile.Unlock();
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void BinBlobDbKeepsValuesAcrossAReopen()
        {
            var path = Path.Combine(TestPaths.NewTempDir(), "store");
            var db = new BinBlobDb(path, false);
            db.Initialize(false);
            db.Set(1, Stream(1, 2, 3));
            db.Set(2, Stream(4));
            db.Set(1, Stream(9, 9));
            db.Remove(2);
            var written = Stream(0, 0, 1, 2, 3, 4, 5, 6, 7, 8);
            written.Position = 2;
            db.Set(3, written);
            db.Dispose();
            // Records past the last commit, as a crash leaves them, ending in a commit the value file can't back yet.
            using (var keys = new BinaryWriter(File.Open(path + BinBlobDb.KeyFileExtension, FileMode.Append)))
            {
                for (int i = 0; i < 3; i++) { keys.Write(4UL); keys.Write(unchecked((long)0xF100000000000001UL)); }
                keys.Write(new FileInfo(path + BinBlobDb.ValueFileExtension).Length + 100); keys.Write(-2L);
            }

            db = new BinBlobDb(path, false);
            db.Initialize(false);
            var read = new MemoryStream();
            Assert.True(db.TryGetStream(1, read));
            Assert.Equal(new byte[] { 9, 9 }, read.ToArray());
            Assert.False(db.Contains(2));
            Assert.True(db.TryGetStream(3, read = new MemoryStream()));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, read.ToArray());
            db.Set(5, Stream(new byte[200]));
            db.Dispose();
            db = new BinBlobDb(path, false);
            db.Initialize(false);
            Assert.False(db.Contains(4));
            Assert.True(db.TryGetStream(5, read = new MemoryStream()));
            db.Dispose();

            var failed = new BinBlobDb(Path.Combine(TestPaths.NewTempDir(), "missing", "store"), false);
            Assert.Throws<DirectoryNotFoundException>(() => failed.Initialize(false));
            Assert.Throws<Exception>(() => failed.Contains(1));
            Assert.True(Task.Run(() => failed.Dispose()).Wait(5000));
        }

        [Fact]
        public void RwLockDisposedWhileHeldStillAnswers()
        {
            var rwLock = new RwLock();
            rwLock.EnterReadLock();
            Assert.Throws<Exception>(() => rwLock.Dispose());
            Assert.True(Task.Run(() => Assert.Throws<ObjectDisposedException>(() => rwLock.ExitReadLock())).Wait(5000));
        }

        [Fact]
        public void LoaderFindsARegisteredImplementation()
        {
            Loader.RegisterAssembly(typeof(LoaderProbe).Assembly);
            var found = Loader.Instance<ILoaderProbe>();
            Assert.Single(found);
            Assert.IsType<LoaderProbe>(found[0]);
            Assert.Throws<Exception>(() => Loader.Instance<LoaderProbe>());
        }

        [Fact]
        public void CommandLineParserReadsEverySwitchForm()
        {
            var parser = new CommandLineParser(new[] { "/silent", "/path=C:\\x", "/mode:fast", "--port=2000", "/flag=false", "/home/user/content" });
            Assert.True(parser.BoolParameter("silent", false));
            Assert.False(parser.BoolParameter("flag", true));
            Assert.True(parser.BoolParameter("absent", true));
            Assert.Equal("C:\\x", parser.Parameters["path"]);
            Assert.Equal("fast", parser.Parameters["mode"]);
            Assert.Equal("2000", parser.Parameters["port"]);
            Assert.True(parser.HasArguments());
            Assert.Equal("/home/user/content", parser.LastArgument());
            Assert.False(new CommandLineParser(new[] { "/installMod" }).HasArguments());
        }

        [Fact]
        public void StreamExtensionsRoundTripNumbersAndStrings()
        {
            var ms = new MemoryStream();
            foreach (var value in new[] { 0L, -1L, 63L, -64L, 300L, long.MaxValue, long.MinValue })
                ms.WriteVlq(value);
            ms.WriteString("héllo");
            ms.Position = 0;
            foreach (var value in new[] { 0L, -1L, 63L, -64L, 300L, long.MaxValue, long.MinValue })
                Assert.Equal(value, ms.ReadVlq());
            Assert.Equal("héllo", ms.ReadString());
            Assert.Equal(2, ms.VlqByteCount(64));
        }

        [Fact]
        public void Lz4ChunkStreamDecompressesBack()
        {
            var data = new byte[200000];
            for (var i = 0; i < data.Length; i++)
                data[i] = (byte)(i % 7 == 0 ? i : 'a');
            var compressed = new MemoryStream();
            var context = LZ4Net.LZ4EncodeContextAllocator.Allocate();
            LZ4Net.Compression.Compress(context, Stream(data), compressed);
            Assert.True(compressed.Length < data.Length);
            compressed.Position = 0;
            var output = new MemoryStream();
            LZ4ToMemoryDecompressStream.Decompress(compressed, output);
            Assert.Equal(data, output.ToArray());
        }

        [Fact]
        public void MakePathRelativeAndProcessAddress()
        {
            var root = TestPaths.NewTempDir();
            var relative = Extensions.MakePathRelative(Path.Combine(root, "a", "b"), Path.Combine(root, "c", "d.txt"));
            Assert.Equal(Path.Combine("..", "..", "c", "d.txt"), relative);

            "[::1]:2001".ProcessAddress(100, out var scheme, out var host, out var port, out var hadScheme, out var family, out var ip);
            Assert.Equal(("tcp", "::1", 2001, false, AddressFamily.InterNetworkV6), (scheme, host, port, hadScheme, family));
            "udp://127.0.0.1".ProcessAddress(100, out scheme, out host, out port, out hadScheme, out family, out ip);
            Assert.Equal(("udp", "127.0.0.1", 100, true), (scheme, host, port, hadScheme));
        }

        [Fact]
        public void FutureAndLockedQueueHandOverAcrossThreads()
        {
            var future = new Future<int>();
            var flag = new Event();
            future.RegisterNotificationFlag(flag);
            new Thread(() => future.SetResult(42)).Start();
            Assert.Equal(42, future.Result());
            Assert.True(flag.Wait(1000));

            // Cancellation code gets the default at once while a reader is blocked in Result.
            var pending = new Future<int>();
            new Thread(() => pending.Result()) { IsBackground = true }.Start();
            Thread.Sleep(100);
            var cancel = System.Threading.Tasks.Task.Run(() => pending.ResultOrDefault());
            var returned = cancel.Wait(1000);
            pending.SetResult(1);
            Assert.True(returned);
            Assert.Equal(0, cancel.Result);

            var queue = new LockedQueue<int>();
            queue.Enqueue(1);
            queue.Enqueue(2);
            Assert.False(queue.WaitForNotFullQueue(1, 10));
            Assert.True(queue.TryDequeue(out var first));
            Assert.Equal(1, first);
            Assert.True(queue.WaitForNotFullQueue(1, 10));
        }
    
        [Fact]
        public void LoggerWritesLinesToItsSessionLog()
        {
            var line = "logged " + Guid.NewGuid();
            Logger.WriteLine(line);
            LogFileWriter.Flush();
            Thread.Sleep(200);
            // The session log sits in crashlogs/ of the folder current when the logger started.
            var log = (string)typeof(LogFileWriter).GetField("_logfilename", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Matches(@"crashlogs[\\/]output_[0-9_]+\.log$", log);
            Assert.Contains(line, AtomicFile.ReadText(log));

            // Lines logged from several threads at once, while another flushes, all reach the file.
            var tag = "threaded " + Guid.NewGuid();
            var writers = new Thread[4];
            for (var n = 0; n < writers.Length; n++)
            {
                writers[n] = new Thread(() =>
                {
                    for (var i = 0; i < 2000; i++)
                        LogFileWriter.WriteLine(tag);
                });
                writers[n].Start();
            }
            var flushing = true;
            var flushers = new Thread[2];
            for (var n = 0; n < flushers.Length; n++)
            {
                flushers[n] = new Thread(() =>
                {
                    while (flushing)
                        LogFileWriter.Flush();
                });
                flushers[n].Start();
            }
            foreach (var writer in writers)
                writer.Join();
            flushing = false;
            foreach (var flusher in flushers)
                flusher.Join();
            var count = 0;
            for (var wait = 0; wait < 50 && count < 8000; wait++)
            {
                Thread.Sleep(100);
                count = AtomicFile.ReadText(log).Split(new[] { tag }, StringSplitOptions.None).Length - 1;
            }
            Assert.Equal(8000, count);
        }

        [Fact]
        public void LoggerWriteLogsKeepsEachFieldInItsPlace()
        {
            Logger.SetOptionsString("/fast");
            var crashlogs = PathFacade.GetFullPath("crashlogs");
            var before = Directory.GetFiles(crashlogs, "*.log");
            Logger.WriteLogs();
            Logger.SetOptionsString("");
            var dump = Array.Find(Directory.GetFiles(crashlogs, "*.log"), f => Array.IndexOf(before, f) < 0);
            using (var stream = AtomicFile.ReadStream(dump))
            {
                Assert.Equal("pbcl1h", stream.ReadString());
                stream.ReadString();
                Assert.Equal("", stream.ReadString());
                Assert.Equal("/fast", stream.ReadString());
            }
        }
    }
}
