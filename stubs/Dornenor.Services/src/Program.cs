// Starts one of the loopback stand-ins for the game's servers on 127.0.0.1:
//   Dornenor.Services.exe auth <port>     the sign-in (auth) server, POST /api.php
//   Dornenor.Services.exe relay <port>    the channel relay (TCP, framed commands)
//   Dornenor.Services.exe logs <port>     the crash-log server, POST /logapi.php; keeps the zips in the working directory
//   Dornenor.Services.exe listing <port>  the server-listing server's port test (ping_v2), TCP
// It runs until the process is stopped.
using System;
using System.Threading;

namespace Dornenor.Services
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[1], out port))
                return Usage();
            switch (args[0])
            {
                case "auth":
                    using (var server = new AuthServer(port))
                    {
                        server.Start();
                        Console.WriteLine("auth stand-in listening on http://127.0.0.1:" + port + "/api.php");
                        Thread.Sleep(Timeout.Infinite);
                    }
                    return 0;
                case "relay":
                    using (var server = new RelayServer(port))
                    {
                        server.Start();
                        Console.WriteLine("relay stand-in listening on 127.0.0.1:" + port);
                        Thread.Sleep(Timeout.Infinite);
                    }
                    return 0;
                case "logs":
                    using (var server = new LogServer(port, Environment.CurrentDirectory))
                    {
                        server.Start();
                        Console.WriteLine("crash-log stand-in listening on http://127.0.0.1:" + port + "/logapi.php, keeping the logs in " + Environment.CurrentDirectory);
                        Thread.Sleep(Timeout.Infinite);
                    }
                    return 0;
                case "listing":
                    using (var server = new ListingServer(port))
                    {
                        server.Start();
                        Console.WriteLine("listing stand-in listening on 127.0.0.1:" + port);
                        Thread.Sleep(Timeout.Infinite);
                    }
                    return 0;
                default:
                    return Usage();
            }
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: Dornenor.Services.exe auth|relay|logs|listing <port>");
            return 2;
        }
    }
}
