using System;
using System.IO;
using System.Linq;
using Dornenor.ValueSource;
using Lansatia.Base;
using NetMQ;
using NetMQ.Sockets;
using Xunit;

namespace Dornenor.Tests
{
    /// <summary>
    /// The test plays the remote tool: a request socket on the library's port sending the
    /// connector's Blob commands (list, set, addConsoleLine, consolePoll).
    /// </summary>
    public class ValueSourceTests
    {
        public ValueSourceTests()
        {
            ValueContainer.Enabled = true;
        }

        private static Blob Request(string command, params (string Key, object Value)[] fields)
        {
            var request = BlobAllocator.Blob(true);
            request.SetString("command", command);
            foreach (var (key, value) in fields)
            {
                if (value is string text)
                    request.SetString(key, text);
                else
                    request.SetDouble(key, Convert.ToDouble(value));
            }
            var stream = new MemoryStream();
            request.WriteFull(stream);

            using (var tool = new RequestSocket())
            {
                tool.Options.Linger = TimeSpan.Zero;
                tool.Connect("tcp://127.0.0.1:5677");
                Assert.True(tool.TrySendFrame(TimeSpan.FromSeconds(10), stream.ToArray()));
                Assert.True(tool.TryReceiveFrameBytes(TimeSpan.FromSeconds(10), out var replyBytes), "no reply from the value source");
                // Blob reads strings from the stream's buffer, so the stream must be one that exposes it.
                var replyStream = new MemoryStream();
                replyStream.Write(replyBytes, 0, replyBytes.Length);
                replyStream.Position = 0;
                var reply = BlobAllocator.Blob(false);
                reply.Read(replyStream);
                return reply;
            }
        }

        private static Blob Listed(string group, string key)
        {
            return Request("list").GetList("list").Select(e => e.Blob()).Single(b => b.GetString("group") == group && b.GetString("key") == key);
        }

        [Fact]
        public void ReadWithoutOverrideGivesItsDefaultAndIsListed()
        {
            Assert.Equal(0.75, ValueContainer.Read("test.defaults", "gain", 0.75, 0, 2));
            Assert.Equal(3.5, ValueContainer.Read("test.defaults", "limit", 3.5));

            var gain = Listed("test.defaults", "gain");
            Assert.Equal(0.75, gain.GetDouble("value"));
            Assert.Equal(0, gain.GetDouble("min"));
            Assert.Equal(2, gain.GetDouble("max"));
        }

        [Fact]
        public void ToolSetChangesTheNextRead()
        {
            Assert.Equal(1, ValueContainer.Read("test.set", "speed", 1, 0, 10));
            Listed("test.set", "speed");

            Request("set", ("group", "test.set"), ("key", "speed"), ("value", 4.5));
            Assert.Equal(4.5, ValueContainer.Read("test.set", "speed", 1, 0, 10));

            // The range is only the tool's slider range: a value outside it reads as set.
            Request("set", ("group", "test.set"), ("key", "speed"), ("value", 12));
            Assert.Equal(12, ValueContainer.Read("test.set", "speed", 1, 0, 10));
        }

        [Fact]
        public void ConsoleLinesGoBothWays()
        {
            var console = RemoteConsole.Fetch("test.console");
            console.AddOutboundLine("hello tool");

            var lines = Request("consolePoll").GetList("consoleLines").Select(e => e.Blob()).ToList();
            Assert.Contains(lines, b => b.GetString("id") == "test.console" && b.GetString("line") == "hello tool");

            Request("addConsoleLine", ("id", "test.console"), ("line", "hello game"));
            Assert.True(console.DequeueInboundLine(out var line));
            Assert.Equal("hello game", line);
            Assert.False(console.DequeueInboundLine(out line));
        }
    }
}
