using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Lansatia.Base {
	/// <summary>
	/// Log lines are queued by callers and written by one background thread, so callers never block
	/// on file I/O.
	/// </summary>
	public sealed class LogFileWriter {

		private static SpinLock _lock = new SpinLock();
		private static readonly Queue<string> _pending = new Queue<string>();
		private static readonly ManualResetEvent _pendingEvent = new ManualResetEvent(false);
		private static Thread _worker;
		private static string _logfilename;
		private static bool _ended;

		public static void Setup(string logfilename) {
			_logfilename = logfilename;
			_worker = new Thread(Worker);
			_worker.IsBackground = true;
			_worker.Start();
		}

		private static void Worker() {
			try {
				using (StreamWriter fileWriter = new StreamWriter(new FileStream(_logfilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, 4096, FileOptions.SequentialScan))) {
					fileWriter.AutoFlush = false;
					while (true) {
						_pendingEvent.WaitOne();
						// Reset happens before draining, so a Set arriving during the drain
						// triggers another pass instead of being lost.
						_pendingEvent.Reset();
						bool consoleProcessed = false;
						while(true) {
							bool taken = false;
							// Enter waits for a writer or Flush to let go, so the worker never stops
							// draining with entries pending.
							_lock.Enter(ref taken);
							if(_pending.Count == 0) {
								_lock.Exit();
								break;
							}
							string entry = _pending.Dequeue();
							_lock.Exit();
							consoleProcessed = true;
							fileWriter.Write(entry);
						}
						if (consoleProcessed) {
							fileWriter.Flush();
						}
					}
				}
			} catch (ThreadAbortException) {
				// The runtime aborts this background thread when the program ends: no error.
			} catch (Exception e) {
				Console.Error.WriteLine(e);
				// Nothing writes the queue any more: drop it, and callers stop queueing.
				bool taken = false;
				_lock.Enter(ref taken);
				_ended = true;
				_pending.Clear();
				_lock.Exit();
			}
		}

		public static void Write(string str) {
			bool taken = false;
			// Enter waits while another writer or the worker holds the lock, so no text is lost.
			_lock.Enter(ref taken);
			if(_ended) {
				_lock.Exit();
				return;
			}
			_pending.Enqueue(str);
			_lock.Exit();
			_pendingEvent.Set();
		}

		public static void WriteLine(string str) {
			bool taken = false;
			_lock.Enter(ref taken);
			if (_ended) {
				_lock.Exit();
				return;
			}
			_pending.Enqueue(str);
			// The text and its newline are queued in the same lock, so other writers cannot split
			// them.
			_pending.Enqueue("\n");
			_lock.Exit();
			_pendingEvent.Set();
		}

		/// <summary>
		/// Waits up to about 100 ms for the queue to empty. An empty queue can still mean the last
		/// entry is being written and not yet flushed.
		/// </summary>
		public static void Flush() {
			int loops = 100;
			while (true) {
				bool taken = false;
				_lock.TryEnter(ref taken);
				if (taken) {
					bool empty = _pending.Count == 0;
					_lock.Exit();
					if (empty) {
						break;
					}
				}

				if (loops-- <= 0) {
					break;
				}

				Thread.Sleep(1);
			}
		}
	}
}
