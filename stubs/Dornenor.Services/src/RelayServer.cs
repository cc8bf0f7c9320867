// Stand-in for the game's channel relay (the server DornenorNet's ChannelHost and ChannelClient reach
// at relay-<name>.gamerelay.example, or localhost for a channel ending in "!lo"), on 127.0.0.1 (and
// ::1, where localhost may resolve). Every message is framed as DornenorNetHelper frames it: a
// little-endian int32 body length, then the body, its fields in the Wire string format.
//   create <channel> <access code>  the connection hosts the channel (no reply); another connection
//                                    may take it over only with the same access code
//   ping                             -> pong
//   join <claim> <channel>           the claim (a substream) is checked with PublicCredentials against
//                                    AuthPublicConstants.AuthPublicKey and must be a full, signed one;
//                                    then the host gets "session <id>" and the joiner waits for it
//   pair <channel> <session>         -> "connected" to both sides, then bytes are copied between them
// What it refuses gets "close <reason>" and the connection ends. Replies are <command> <body>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dornenor.Auth;
using Lansatia.Base.Crypto;

namespace Dornenor.Services
{
    public sealed class RelayServer : IDisposable
    {
        public const int MaxMessageSize = 65536;

        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly Dictionary<string, Connection> _channels = new Dictionary<string, Connection>();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private int _pongs;

        public RelayServer(int port)
        {
            _listeners.Add(new TcpListener(IPAddress.Loopback, port));
            if (Socket.OSSupportsIPv6)
                _listeners.Add(new TcpListener(IPAddress.IPv6Loopback, port));
        }

        /// <summary>How many pings were answered.</summary>
        public int Pongs => _pongs;

        public bool Hosts(string channel)
        {
            lock (_channels)
                return _channels.ContainsKey(channel);
        }

        public void Start()
        {
            foreach (var listener in _listeners.ToArray())
            {
                try
                {
                    listener.Start();
                }
                catch (SocketException)
                {
                    if (listener.LocalEndpoint.AddressFamily != AddressFamily.InterNetworkV6)
                        throw;
                    _listeners.Remove(listener); // no IPv6 loopback here
                    continue;
                }
                new Thread(() => Accept(listener)) { IsBackground = true, Name = "relay stand-in" }.Start();
            }
        }

        private void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                new Thread(() => Serve(new Connection(client))) { IsBackground = true }.Start();
            }
        }

        private void Serve(Connection connection)
        {
            string hosted = null;
            try
            {
                while (true)
                {
                    var body = connection.Receive();
                    switch (Wire.ReadString(body))
                    {
                        case "create":
                        {
                            var channel = Wire.ReadString(body);
                            var code = Wire.ReadString(body);
                            lock (_channels)
                            {
                                Connection other;
                                if (_channels.TryGetValue(channel, out other) && other != connection && other.AccessCode != code)
                                {
                                    connection.Close("Channel is in use.");
                                    return;
                                }
                                connection.AccessCode = code;
                                _channels[channel] = connection;
                            }
                            hosted = channel;
                            break;
                        }
                        case "ping":
                            connection.Send("pong", "");
                            Interlocked.Increment(ref _pongs);
                            break;
                        case "join":
                        {
                            var claim = ReadSubStream(body);
                            var channel = Wire.ReadString(body);
                            if (!FullClaim(claim))
                            {
                                connection.Close("Not logged in.");
                                return;
                            }
                            Connection host;
                            lock (_channels)
                                _channels.TryGetValue(channel, out host);
                            if (host == null)
                            {
                                connection.Close("Channel not found.");
                                return;
                            }
                            var id = Guid.NewGuid().ToString("N");
                            var session = new Session { Channel = channel, Joiner = connection };
                            lock (_sessions)
                                _sessions[id] = session;
                            host.Send("session", id);
                            if (!session.Paired.WaitOne(30000))
                            {
                                lock (_sessions)
                                    _sessions.Remove(id);
                                connection.Close("Host did not answer.");
                                return;
                            }
                            Copy(connection, session.Partner);
                            return;
                        }
                        case "pair":
                        {
                            var channel = Wire.ReadString(body);
                            var id = Wire.ReadString(body);
                            Session session;
                            lock (_sessions)
                            {
                                if (!_sessions.TryGetValue(id, out session) || session.Channel != channel)
                                {
                                    connection.Close("Unknown session.");
                                    return;
                                }
                                _sessions.Remove(id);
                            }
                            session.Joiner.Send("connected", "");
                            connection.Send("connected", "");
                            session.Partner = connection;
                            session.Paired.Set();
                            Copy(connection, session.Joiner);
                            return;
                        }
                        default:
                            connection.Close("Unknown command.");
                            return;
                    }
                }
            }
            catch (Exception)
            {
                // the peer went away or sent a malformed message
            }
            finally
            {
                if (hosted != null)
                    lock (_channels)
                    {
                        Connection current;
                        if (_channels.TryGetValue(hosted, out current) && current == connection)
                            _channels.Remove(hosted);
                    }
                connection.Client.Close();
            }
        }

        /// <summary>True only for a claim signed with the auth key and not expired (a weak one is no claim).</summary>
        private static bool FullClaim(MemoryStream claim)
        {
            try
            {
                using (var authKey = new RsaPublic(AuthPublicConstants.AuthPublicKey))
                {
                    var credentials = new PublicCredentials(claim, authKey, null);
                    return credentials.Valid && !credentials.Weak;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static MemoryStream ReadSubStream(MemoryStream body)
        {
            var length = Wire.ReadVlqu(body);
            if (length > (ulong)(body.Length - body.Position))
                throw new EndOfStreamException("Substream runs past the end of the message.");
            var data = new byte[length];
            body.Read(data, 0, data.Length);
            return new MemoryStream(data, 0, data.Length, true, true);
        }

        /// <summary>Copies what one side sends to the other until either ends, then ends both.</summary>
        private static void Copy(Connection from, Connection to)
        {
            var buffer = new byte[8192];
            try
            {
                int read;
                while ((read = from.Stream.Read(buffer, 0, buffer.Length)) > 0)
                    to.Stream.Write(buffer, 0, read);
            }
            catch (Exception)
            {
            }
            to.Client.Close();
        }

        public void Dispose()
        {
            foreach (var listener in _listeners)
                listener.Stop();
            lock (_channels)
            {
                foreach (var connection in _channels.Values)
                    connection.Client.Close();
                _channels.Clear();
            }
        }

        private sealed class Session
        {
            public string Channel;
            public Connection Joiner;
            public Connection Partner;
            public readonly ManualResetEvent Paired = new ManualResetEvent(false);
        }

        private sealed class Connection
        {
            public readonly TcpClient Client;
            public readonly NetworkStream Stream;
            public string AccessCode;

            public Connection(TcpClient client)
            {
                Client = client;
                Client.NoDelay = true;
                Stream = client.GetStream();
            }

            /// <summary>One framed message: the int32 length (little-endian), then that many bytes.</summary>
            public MemoryStream Receive()
            {
                var prefix = ReadExactly(4);
                var length = prefix[0] | (prefix[1] << 8) | (prefix[2] << 16) | (prefix[3] << 24);
                if (length < 0 || length > MaxMessageSize)
                    throw new InvalidDataException("Malformed message.");
                var data = ReadExactly(length);
                return new MemoryStream(data, 0, data.Length, false, true);
            }

            public void Send(string command, string body)
            {
                var message = new MemoryStream();
                message.Write(new byte[4], 0, 4);
                Wire.WriteString(message, command);
                Wire.WriteString(message, body);
                var length = (int)message.Length - 4;
                var data = message.GetBuffer();
                data[0] = (byte)length;
                data[1] = (byte)(length >> 8);
                data[2] = (byte)(length >> 16);
                data[3] = (byte)(length >> 24);
                lock (this)
                    Stream.Write(data, 0, (int)message.Length);
            }

            public void Close(string reason)
            {
                try
                {
                    Send("close", reason);
                }
                catch (Exception)
                {
                }
            }

            private byte[] ReadExactly(int count)
            {
                var data = new byte[count];
                var offset = 0;
                while (offset < count)
                {
                    var read = Stream.Read(data, offset, count - offset);
                    if (read <= 0)
                        throw new EndOfStreamException("Disconnected");
                    offset += read;
                }
                return data;
            }
        }
    }
}
