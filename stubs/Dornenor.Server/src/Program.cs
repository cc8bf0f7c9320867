// Stand-in for the game server (Dornenor.Server.exe): the server itself (world, players, network)
// is not part of this project. It only reports that it was started and with which arguments, one
// per line, as the program got them.
using System;

namespace Dornenor.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Dornenor server started with " + args.Length + " arguments:");
            foreach (var argument in args)
                Console.WriteLine("  " + argument);
            return 0;
        }
    }
}
