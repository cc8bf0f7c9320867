using System;
using System.Threading;

namespace Lansatia.Base
{
    /// <summary>A manual-reset signal: Set wakes every waiter until Reset.</summary>
    public sealed class Event : IDisposable
    {
        private readonly ManualResetEventSlim _event = new ManualResetEventSlim(false);

        public void Set()
        {
            _event.Set();
        }

        public void Reset()
        {
            _event.Reset();
        }

        /// <summary>True when the event was set within <paramref name="milliseconds"/>.</summary>
        public bool Wait(int milliseconds)
        {
            return _event.Wait(milliseconds);
        }

        public void Dispose()
        {
            _event.Dispose();
        }
    }
}
