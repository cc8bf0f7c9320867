using System.Threading;

namespace Lansatia.Base
{
    public static class ThreadHelper
    {
        /// <summary>Waits for the thread to end and clears the reference.</summary>
        public static void Dispose(ref Thread thread)
        {
            if (thread == null)
                return;
            thread.Join();
            thread = null;
        }
    }
}
