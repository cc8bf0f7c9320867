/*
 * Wraps a named operating-system mutex so that separate processes using the same identifier
 * exclude each other. The constructor opens or creates the mutex, first trying an access rule that
 * gives everyone full control and falling back to default security if that throws, then acquires
 * and releases it once. Acquire waits with growing timeouts, and on an abandoned or long-stuck
 * mutex it releases every hold this thread has before retrying. Release must follow on the thread
 * that acquired the mutex.
 */
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Lansatia.Base
{
    public class GlobalMutex
    {
        private readonly Mutex _mutex;
        private readonly string _identifier;

        public GlobalMutex(string identifier)
        {
            _identifier = identifier;

            try
            {
                bool gotHandle;
                MutexSecurity security = new MutexSecurity();
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                security.AddAccessRule(new MutexAccessRule(everyone, 
                                                           MutexRights.FullControl,
                                                           AccessControlType.Allow));
                _mutex = new Mutex(false, identifier, out gotHandle, security);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                // Fallback without an access-control list when building or applying the rule
                // throws; the error is only logged.
                _mutex = new Mutex(false, identifier);
            }
            // One acquire/release pair right away means any abandoned state left by a dead owner
            // is handled during construction.
            Acquire();
            Release();
        }
   
        public void Acquire()
        {
            // lock(this) makes the threads of this process go through the wait loop one at a time;
            // Release takes no such lock.
            lock (this)
            {
                // The timeout doubles on each pass: 2, 4, 8, 16 seconds and onward. When the
                // 16-second wait fails with no debugger attached, a reset is forced through the
                // catch below and waiting continues. The loop exits only by acquiring the mutex.
                double timeout = 2.0; // 2 seconds
                while (true)
                {
                    try
                    {
                        if (_mutex.WaitOne(TimeSpan.FromSeconds(timeout)))
                            return;

                        Console.Error.WriteLine("Timeout on aquiring global lock '" + _identifier + "'. retrying.");

                        if (!Debugger.IsAttached && timeout > 10)
                            throw new AbandonedMutexException();
                    }
                    catch (AbandonedMutexException)
                    {
                        Console.Error.WriteLine("Resetting global lock '" + _identifier + "'. retrying.");
                        try
                        {
                            // When WaitOne throws AbandonedMutexException, this thread owns the
                            // mutex. Releasing until ReleaseMutex throws drops every nested hold,
                            // and the 10000 cap bounds the loop.
                            for (int i = 0; i < 10000; i++)
                                _mutex.ReleaseMutex();
                        }
                        catch
                        {
                            // our catch is to ensure we are the only one owning it.
                            // mutexes can be reentrant so we release until we no longer
                            // can.
                        }
                    }
                    timeout *= 2;
                }
            }
        }

        public void Release()
        {
            // Must run on the thread that called Acquire, because mutex ownership belongs to a
            // thread; each Acquire needs one Release.
            _mutex.ReleaseMutex();
        }
    }
}
