/*
 * Entry point that passes command-line arguments to the shared game runner and returns its exit
 * code.
 */
using System;

namespace Dornenor.Client.DotNet
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            return Dornenor.Client.Program.RunGame(args);
        }
    }
}
