// Stand-in for the game itself: the real client (engine, renderer, world) is not part of this project.
// It only reports that the game was started and with which arguments.
using System;

namespace Dornenor.Client
{
    public static class Program
    {
        public static int RunGame(string[] args)
        {
            Console.WriteLine("Dornenor game started with arguments: " + string.Join(" ", args));
            return 0;
        }
    }
}
