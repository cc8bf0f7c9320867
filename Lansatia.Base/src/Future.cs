/*
 * A one-shot result slot that one thread completes with SetResult or SetError while other threads
 * read it, block on it or get signalled by it. lock(this) guards the completion state.
 * _eventLocker lets only one reader at a time create and wait on the lazily made
 * ManualResetEventSlim, so a reader that sees completion can dispose the event while no other
 * waiter uses it. Completion also sets a registered Event, if there is one. Dispose frees the
 * event and disposes the result when it implements IDisposable.
 */
using System;

namespace Lansatia.Base
{
    public sealed class Future<T> : IDisposable
    {
        /// <summary>
        /// Held for the whole blocking wait by Wait and Result, so readers queue here while setters
        /// take only lock(this).
        /// </summary>
        private readonly object _eventLocker = new object();
        private Exception _error;
        /// <summary>
        /// Created only when a reader must block, and set on completion. DisposeEvent nulls it
        /// under lock(this), so a setter never touches a disposed instance.
        /// </summary>
        private System.Threading.ManualResetEventSlim _event;

        private T _result;

        /// <summary>
        /// Once true it stays true; a second SetResult or SetError throws.
        /// </summary>
        public bool IsCompleted;
        /// <summary>
        /// Holds only the most recent registration; a later RegisterNotificationFlag replaces an
        /// earlier one.
        /// </summary>
        private Event _notificationFlag;
        public bool HasError { get; private set; }

        public void Dispose()
        {
            Dispose(true);
        }

        [AllowBoxing]
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeEvent();

                var result = _result as IDisposable;
                if (result != null)
                    result.Dispose();
            }
        }

        private void DisposeEvent()
        {
            if (_event != null)
            {
                _event.Dispose();
                _event = null;
            }

            _notificationFlag = null;
        }

        /// <summary>
        /// Returns on completion or timeout without saying which, so callers check IsCompleted
        /// afterwards. The event is kept for a later Result call.
        /// </summary>
        public void Wait(int timeout)
        {
            lock (_eventLocker)
            {
                System.Threading.ManualResetEventSlim ev;
                lock (this)
                {
                    if (IsCompleted)
                        return;

                    if (_event == null)
                        _event = new System.Threading.ManualResetEventSlim();
                    ev = _event;
                }
                ev.Wait(timeout);
            }
        }

        /// <summary>
        /// Blocks without a timeout until completion. It then throws an AggregateException wrapping
        /// the error given to SetError, or returns the value, which stays stored for later calls.
        /// </summary>
        public T Result()
        {
            lock (_eventLocker)
            {
                System.Threading.ManualResetEventSlim ev;
                lock (this)
                {
                    if (IsCompleted)
                    {
                        DisposeEvent();
                        if (HasError)
                            throw new AggregateException(_error.Message, _error);
                        return _result;
                    }

                    if (_event == null)
                        _event = new System.Threading.ManualResetEventSlim();
                    ev = _event;
                }
                ev.Wait();

                lock (this)
                {
                    if (!IsCompleted)
                        throw new Exception("Future is not yet completed.");

                    DisposeEvent();

                    if (HasError)
                        throw new AggregateException(_error.Message, _error);

                    return _result;
                }
            }
        }

        /// <summary>
        /// Gets the result, and resets it so it can be GC'ed.
        /// </summary>
        public T TakeResult()
        {
            // Unlike Result it never blocks: an incomplete future throws.
            lock (_eventLocker)
            {
                lock (this)
                {
                    if (!IsCompleted)
                        throw new Exception("Future is not yet completed.");

                    DisposeEvent();

                    if (HasError)
                        throw new AggregateException(_error.Message, _error);

                    var v = _result;
                    // Clearing the field also stops Dispose from disposing the value handed to the
                    // caller.
                    _result = default(T);
                    return v;
                }
            }
        }


        public void SetResult(T value)
        {
            lock (this)
            {
                if (IsCompleted)
                    throw new Exception("Future is already completed.");

                IsCompleted = true;
                _result = value;
                if (_event != null)
                    _event.Set();
                if (_notificationFlag != null)
                    _notificationFlag.Set();
            }
        }

        /// <summary>
        /// If the future is completed returns the result, otherwise returns the default value.
        /// <para>Does not throw an exception even if the future was an error, it just returns the default. Useful for cancellation.</para>
        /// </summary>
        public T ResultOrDefault()
        {
            // An incomplete future gives the default at once, without waiting for _eventLocker,
            // which a reader blocked in Result holds until completion.
            lock (this)
            {
                if (!IsCompleted)
                    return default(T);
            }
            // Reached only after completion was seen; completion is checked again under lock(this)
            // before the event is disposed.
            lock (_eventLocker)
            {
                lock (this)
                {
                    if (IsCompleted)
                    {
                        DisposeEvent();
                        // After SetError, _result is still default(T), so an errored future
                        // returns the default here instead of throwing.
                        return _result;
                    }
                }
                return default(T);
            }
        }

        /// <summary>
        /// A null exception is rejected before locking, and the future stays incomplete.
        /// </summary>
        public void SetError(Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");

            lock (this)
            {
                if (IsCompleted)
                    throw new Exception("Future is already completed.");

                IsCompleted = true;
                HasError = true;
                _error = exception;
                if (_event != null)
                    _event.Set();
                if (_notificationFlag != null)
                    _notificationFlag.Set();
            }
        }

        /// <summary>
        /// Sets the specified Event after the Future completes.
        /// </summary>
        public void RegisterNotificationFlag(Event futureNotificationFlag)
        {
            lock (this)
            {
                if (IsCompleted)
                {
                    // A flag registered after completion is set at once instead of being stored,
                    // so the signal is never missed.
                    futureNotificationFlag.Set();
                    return;
                }

                _notificationFlag = futureNotificationFlag;
            }
        }
    }
}
