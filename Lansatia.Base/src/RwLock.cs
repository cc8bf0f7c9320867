/*
 * Writer-preferring reader/writer lock: a spin lock guards three counters, and two manual-reset
 * events park threads that cannot enter yet. Readers wait while a writer holds or awaits the lock.
 * A writer enters only when no reader or writer is inside, and every woken thread rechecks the
 * counts before entering.
 */
using System;
using System.Threading;

namespace Lansatia.Base {
	public class RwLock {
		/// <summary>
		/// Owner tracking is off. The spin lock is only held for short counter updates, never while
		/// waiting on an event.
		/// </summary>
		private SpinLock _lock = new SpinLock(false);
		private readonly ManualResetEventSlim _readerEvent = new ManualResetEventSlim(true);
		private readonly ManualResetEventSlim _writerEvent = new ManualResetEventSlim(true);
		/// <summary>
		/// _writers stays 0 or 1 because a writer enters only when both counts are zero.
		/// </summary>
		private int _readers, _writers, _writersWaiting;
		private bool _disposed;

		public void EnterWriteLock() {
			bool isLocked = false;
			_lock.Enter(ref isLocked);
			if (_disposed) {
				_lock.Exit();
				throw new ObjectDisposedException("RwLock");
			}
			if (_readers == 0 && _writers == 0) {
				_writers++;
				_lock.Exit();
				return;
			}
			// The writer counts itself as waiting before releasing the spin lock, so readers
			// arriving meanwhile back off.
			_writerEvent.Reset();
			_writersWaiting++;
			_lock.Exit();

			for (;;) {
				_writerEvent.Wait();
				isLocked = false;
				_lock.Enter(ref isLocked);
				if (_disposed) {
					_lock.Exit();
					throw new ObjectDisposedException("RwLock");
				}
				_writersWaiting--;
				if (_readers == 0 && _writers == 0) {
					_writers++;
					break;
				}
				_writerEvent.Reset();
				_writersWaiting++;
				_lock.Exit();
			}
			_lock.Exit();
		}

		public void ExitWriteLock() {
			bool isLocked = false;
			_lock.Enter(ref isLocked);
			if (_disposed) {
				_lock.Exit();
				throw new ObjectDisposedException("RwLock");
			}
			_writers--;
			// Readers are released only when no writer waits, which gives writers priority.
			_writerEvent.Set();
			if (_writersWaiting == 0) {
				_readerEvent.Set();
			}
			_lock.Exit();
		}

		public void EnterReadLock() {
			for (;;) {
				bool isLocked = false;
				_lock.Enter(ref isLocked);
				if (_disposed) {
					_lock.Exit();
					throw new ObjectDisposedException("RwLock");
				}
				if (_writers == 0 && _writersWaiting == 0) {
					_readers++;
					_lock.Exit();
					return;
				}
				_readerEvent.Reset();
				_lock.Exit();
				_readerEvent.Wait();
			}
		}

		public void ExitReadLock() {
			bool isLocked = false;
			_lock.Enter(ref isLocked);
			if (_disposed) {
				_lock.Exit();
				throw new ObjectDisposedException("RwLock");
			}
			_readers--;
			// Only the last reader to leave signals a waiting writer.
			if (_readers == 0 && _writers == 0 && _writersWaiting > 0) {
				_writerEvent.Set();
			}
			_lock.Exit();
		}

		/// <summary>
		/// The events are disposed only when no thread is inside or waiting.
		/// </summary>
		public void Dispose() {
			bool isLocked = false;
			_lock.Enter(ref isLocked);
			if (_disposed) {
				_lock.Exit();
				throw new ObjectDisposedException("RwLock");
			}
			_disposed = true;

			// The lock is released before these throw; any later call gets ObjectDisposedException.
			if (_readers > 0) {
				_lock.Exit();
				throw new Exception("Readers active during dispose");
			}
			if (_writers > 0) {
				_lock.Exit();
				throw new Exception("Writers active during dispose");
			}
			if (_writersWaiting > 0) {
				_lock.Exit();
				throw new Exception("Writers waiting during dispose");
			}
			_lock.Exit();

			_writerEvent.Dispose();
			_readerEvent.Dispose();
		}
	}
}
