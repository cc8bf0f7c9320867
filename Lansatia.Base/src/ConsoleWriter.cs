using System;

namespace Lansatia.Base
{
    /// <summary>Console output shared by the logger and the databases, one line at a time.</summary>
    public static class ConsoleWriter
    {
        private static readonly object Lock = new object();

        public static void WriteLine(string message)
        {
            lock (Lock)
                Console.WriteLine(message);
        }

        public static void Flush()
        {
            lock (Lock)
                Console.Out.Flush();
        }
    }
}
