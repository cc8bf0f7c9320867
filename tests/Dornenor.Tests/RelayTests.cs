using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dornenor.Auth;
using Dornenor.DornenorNet;
using Dornenor.Services;
using Lansatia.Base;
using Xunit;

namespace Dornenor.Tests
{
    /// <summary>The relay channels library against the relay stand-in on a free 127.0.0.1 port.</summary>
    public class RelayTests : IDisposable
    {
        private readonly int _defaultPort = Constants.DefaultRelayPortNumber;
        private readonly RelayServer _relay;

        public RelayTests()
        {
            var port = AuthTests.FreePort();
            _relay = new RelayServer(port);
            _relay.Start();
            Constants.DefaultRelayPortNumber = port;
        }

        public void Dispose()
        {
            Constants.DefaultRelayPortNumber = _defaultPort;
            _relay.Dispose();
        }

        [Fact]
        public void HostCreatesLoopbackChannelPingsAndDisposesCleanly()
        {
            var host = new ChannelHost("Meadow!lo", "code-1");
            WaitFor(() => _relay.Hosts("meadow!lo") && _relay.Pongs > 0);
            Assert.Null(host.PollNewConnection());
            host.Dispose();
            // The worker has ended and closed its socket: the relay drops the channel.
            WaitFor(() => !_relay.Hosts("meadow!lo"));
        }

        [Fact]
        public void JoinStopsAtTheLoginCheckAndPairWithUnknownSessionGetsTheRelaysCloseReason()
        {
            var dir = TestPaths.NewTempDir();
            Assert.Throws<ArgumentException>(() => new ChannelClient("meadow!lo", null, null));
            using (var credentials = new ClientAuth(dir))
            {
                var login = Assert.Throws<AuthException>(() => new ChannelClient("meadow!lo", credentials, null));
                Assert.Equal("Not logged in.", login.Message);
            }
            // A weak (unsigned) identity passes the local check; its claim is no signed one, so the relay refuses the join.
            AuthTests.WriteWeakCredentials(dir, "ann", "uid-1");
            using (var credentials = new ClientAuth(dir))
            {
                var join = new ChannelClient("meadow!lo", credentials, null);
                Assert.Equal("Not logged in.", Assert.Throws<DornenorNetException>(() => join.SetupConnection()).Code);
            }
            var pair = new ChannelClient("Meadow!lo", null, "no-such-session");
            var closed = Assert.Throws<DornenorNetException>(() => pair.SetupConnection());
            Assert.Equal("Unknown session.", closed.Code);
            Assert.Equal("Relay requested close. Reason:Unknown session.", closed.Message);
        }

        [Fact]
        public void HelpersConnectAndFrameCommandsAsLittleEndianLengthThenBody()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                using (var client = DornenorNetHelper.MakeConnection("127.0.0.1", port))
                using (var peer = listener.AcceptTcpClient())
                {
                    var buffer = new MemoryStream();
                    var cmd = new MemoryStream();
                    cmd.WriteString("ping");
                    cmd.Flip();
                    DornenorNetHelper.SendCommand(buffer, client.Client, cmd);
                    var raw = new byte[9];
                    for (var read = 0; read < raw.Length;)
                        read += peer.GetStream().Read(raw, read, raw.Length - read);
                    Assert.Equal(new byte[] { 5, 0, 0, 0, 4, (byte)'p', (byte)'i', (byte)'n', (byte)'g' }, raw);

                    peer.GetStream().Write(new byte[] { 8, 0, 0, 0, 5, (byte)'c', (byte)'l', (byte)'o', (byte)'s', (byte)'e', 1, (byte)'x' }, 0, 12);
                    string command, body;
                    DornenorNetHelper.ReceiveCommand(buffer, client.Client, out command, out body);
                    Assert.Equal("close", command);
                    Assert.Equal("x", body);

                    // A frame arriving in pieces (the length prefix two bytes at a time, the body in halves) is read whole.
                    var frame = new byte[] { 8, 0, 0, 0, 5, (byte)'c', (byte)'l', (byte)'o', (byte)'s', (byte)'e', 1, (byte)'y' };
                    peer.NoDelay = true;
                    var writer = new Thread(() => { foreach (var at in new[] { 0, 2, 4, 8 }) { Thread.Sleep(100); peer.GetStream().Write(frame, at, at < 4 ? 2 : 4); } });
                    writer.Start();
                    DornenorNetHelper.ReceiveCommand(buffer, client.Client, out command, out body);
                    writer.Join();
                    Assert.Equal("close", command);
                    Assert.Equal("y", body);

                    // A length above MaxMessageSize (here 2^17) is refused before anything more is read.
                    peer.GetStream().Write(new byte[] { 0, 0, 2, 0 }, 0, 4);
                    var malformed = Assert.Throws<Exception>(() => DornenorNetHelper.ReceiveCommand(buffer, client.Client, out command, out body));
                    Assert.Equal("Malformed message.", malformed.Message);
                }
                var scheme = Assert.Throws<Exception>(() => DornenorNetHelper.MakeConnection("udp://127.0.0.1", 1));
                Assert.Contains("Unsupported protocol 'udp'", scheme.Message);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ChannelNamesAreAcceptedAndRefusedAsTheHelpersSay()
        {
            Assert.Equal("localhost", DornenorNetHelper.ParseRelayFromChannel("m!lo"));
            Assert.Equal("relay-eu2.gamerelay.example", DornenorNetHelper.ParseRelayFromChannel("meadow!eu2"));
            // Nothing before '!', no '!', no relay, a relay over 8 characters, or other than [0-9a-z].
            foreach (var channel in new[] { "!lo", "meadow", "meadow!", "meadow!abcdefghi", "meadow!LO", "meadow!e-u" })
                Assert.Equal("Invalid channel name.", Assert.Throws<Exception>(() => DornenorNetHelper.ParseRelayFromChannel(channel)).Message);

            foreach (var channel in new[] { "My-Meadow_1!lo", "mead!EU-2" })
                Assert.True(DornenorNetHelper.IsValidChannel(channel), channel);
            // Fewer than four characters before '!', no relay or one over 8, a second '!', a space.
            foreach (var channel in new[] { "", " ", "mea!lo", "meadow", "meadow!", "meadow!abcdefghi", "meadow!lo!x", "my meadow!lo" })
                Assert.False(DornenorNetHelper.IsValidChannel(channel), channel);
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
