// Stand-in for the game's server-listing server (the launcher's port test), a TCP server on
// 127.0.0.1. Every message is a frame: a 4-byte little-endian size that counts itself, then the
// payload (strings as in Wire, ints as 4 little-endian bytes). "ping_v2" with a port: the server
// connects back to the caller's address on that port, sends "test.ok" and reads the caller's
// "test.ok"; then it answers on the first connection "OK" and the caller's address as it sees it,
// "fail.port" for a port out of range or "fail.general" when the call back failed.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Dornenor.Services
{
    public sealed class ListingServer : IDisposable
    {
        private const int MaxFrameSize = 4096;
        private const int TimeoutMilliseconds = 30000;

        private readonly TcpListener _listener;
        private Thread _thread;

        public ListingServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "listing stand-in" };
            _thread.Start();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(state =>
                {
                    using (client)
                    {
                        try
                        {
                            Handle(client);
                        }
                        catch (Exception exception)
                        {
                            Console.Error.WriteLine(exception);
                        }
                    }
                });
            }
        }

        private static void Handle(TcpClient client)
        {
            client.ReceiveTimeout = TimeoutMilliseconds;
            client.SendTimeout = TimeoutMilliseconds;
            var stream = client.GetStream();
            var request = ReadFrame(stream);
            var caller = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
            var answer = new MemoryStream();
            if (Wire.ReadString(request) != "ping_v2")
            {
                Wire.WriteString(answer, "fail.general");
            }
            else
            {
                var port = ReadInt(request);
                var code = port < 1 || port > 65535 ? "fail.port" : CallBack(caller, port) ? "OK" : "fail.general";
                Wire.WriteString(answer, code);
                if (code == "OK")
                    Wire.WriteString(answer, caller.ToString());
            }
            WriteFrame(stream, answer);
        }

        private static bool CallBack(IPAddress caller, int port)
        {
            try
            {
                using (var back = new TcpClient(caller.AddressFamily))
                {
                    back.ReceiveTimeout = TimeoutMilliseconds;
                    back.SendTimeout = TimeoutMilliseconds;
                    back.Connect(caller, port);
                    var stream = back.GetStream();
                    var test = new MemoryStream();
                    Wire.WriteString(test, "test.ok");
                    WriteFrame(stream, test);
                    return Wire.ReadString(ReadFrame(stream)) == "test.ok";
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static MemoryStream ReadFrame(Stream stream)
        {
            var size = ReadInt(new MemoryStream(ReadFull(stream, 4)));
            if (size < 4 || size > MaxFrameSize)
                throw new InvalidDataException("Invalid message size: " + size);
            return new MemoryStream(ReadFull(stream, size - 4));
        }

        private static void WriteFrame(Stream stream, MemoryStream payload)
        {
            var size = (int)payload.Length + 4;
            stream.Write(new[] { (byte)size, (byte)(size >> 8), (byte)(size >> 16), (byte)(size >> 24) }, 0, 4);
            stream.Write(payload.GetBuffer(), 0, (int)payload.Length);
            stream.Flush();
        }

        private static byte[] ReadFull(Stream stream, int length)
        {
            var data = new byte[length];
            for (var read = 0; read < length;)
            {
                var count = stream.Read(data, read, length - read);
                if (count <= 0)
                    throw new EndOfStreamException();
                read += count;
            }
            return data;
        }

        private static int ReadInt(Stream stream)
        {
            var bytes = new byte[4];
            if (stream.Read(bytes, 0, 4) != 4)
                throw new EndOfStreamException();
            return bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24);
        }

        public void Dispose()
        {
            _listener.Stop();
            _thread?.Join(5000);
        }
    }
}
