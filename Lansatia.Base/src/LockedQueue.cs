/*
 * A Queue behind a spin lock, plus an event that each successful dequeue sets, so a producer can
 * wait in WaitForNotFullQueue for a consumer. After Dispose there is no event, and that wait
 * returns false whenever the count is over the limit.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Lansatia.Base {
	public class LockedQueue<T> {
		private SpinLock _lock = new SpinLock(false);
		private readonly Queue<T> _queue = new Queue<T>();
		private Event _dequeueEvent = new Event();

		public void Enqueue(T entry) {
			bool taken = false;
			_lock.Enter(ref taken);
			_queue.Enqueue(entry);
			_lock.Exit();
		}

		public bool TryDequeue(out T entry) {
			bool taken = false;
			{
				_lock.Enter(ref taken);
				if (_queue.Count > 0) {
					entry = _queue.Dequeue();
					_lock.Exit();
					_dequeueEvent?.Set();
					return true;
				}
				entry = default(T);
				_lock.Exit();
				return false;
			}
		}
		
		public int Count {
			get {
				bool taken = false;
				_lock.Enter(ref taken);
				int value = _queue.Count;
				_lock.Exit();
				return value;
			}
		}

		/// <summary>
		/// The action runs with the spin lock held, so it must not call back into this queue, and
		/// other callers spin until it returns.
		/// </summary>
		public void Map(Action<T> action) {
			bool taken = false;
			_lock.Enter(ref taken);
			try {
				foreach (T entry in _queue) {
					action.Invoke(entry);
				}
			} finally {
				_lock.Exit();
			}
		}

		/// <summary>
		/// True means the count was at or below limit, or one dequeue came within timeout; the
		/// count may still exceed limit, as 12 entries with limit 10 leave 11.
		/// </summary>
		public bool WaitForNotFullQueue(int limit, int timeout) {
			bool taken = false;
			_lock.Enter(ref taken);
			if(_queue.Count <= limit) {
				_lock.Exit();
				return true;
			}
			// Cleared under the lock, so only a dequeue from now on wakes the wait.
			_dequeueEvent?.Reset();
			_lock.Exit();
			if (_dequeueEvent != null) {
				if (!_dequeueEvent.Wait(timeout)) {
					return false;
				}
				_dequeueEvent.Reset();
			} else {
				return false;
			}
			return true;
		}

		public void Dispose() {
			if (_dequeueEvent != null) {
				_dequeueEvent.Dispose();
				_dequeueEvent = null;
			}
		}
	}
}
