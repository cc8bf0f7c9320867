/*
 * Takes an exclusive lock on a path by creating the file, holding it open for shared reading only
 * and writing the owner's process id into it. The lock is released by closing and deleting the
 * file. A file already at the path is treated as stale and deleted first. The exceptions are a
 * delete that fails because the file is held, and, off Windows, a file that names another running
 * process. All instances share one named mutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Lansatia.Base {
	public class LockFile {
		private static readonly GlobalMutex Mutex;

		static LockFile() {
			Mutex = new GlobalMutex("Global\\Lansatia_6AEB82D6-00F4-4D36-8C1D-4FB12E009CF0");
		}

		public LockFile(string file) {
			_file = PathFacade.GetFullPath(file);
		}

		public void Lock() {
			InnerLock();
		}

		public void Unlock() {
			Mutex.Acquire();
			try {
				if (_lockFile != null) {
					_lockFile.Dispose();
				}
				// Up to 20 tries 100 ms apart, about two seconds; if every try fails, the file
				// stays and the next InnerLock treats it as stale.
				for (int attempt = 0;attempt<20;attempt++) {
					try {
						if (PathFacade.FileExists(_file)) {
							System.IO.File.Delete(_file);
						}
						break;
					} catch (Exception) {
						// Continue to retry after a pause.
						Thread.Sleep(100);
					}
				}
				_lockFile = null;
			} finally {
				Mutex.Release();
			}
		}

		public bool TryLock() {
			try {
				InnerLock();
				return true;
			} catch (Exception e) {
				Logger.LogException("Failed to acquire lock file.", e);
				return false;
			}
		}

		public void InnerLock() {
			Mutex.Acquire();
			try {
				if (_lockFile != null) {
					throw new Exception("Already locked");
				}
				if (PathFacade.FileExists(_file)) {
					if (HeldByAnotherLiveProcess()) {
						throw new IOException("Failed to acquire lock file '" + _file + "' because it is being used by " + FileUtil.DescribeWhoIsLocking(_file));
					}
					try {
						System.IO.File.Delete(_file);
					} catch (IOException e) {
						if (e.HResult == -2147024864 || e.HResult == -2147024891) {
							throw new IOException("Failed to acquire lock file '" + _file + "' because it is being used by " + FileUtil.DescribeWhoIsLocking(_file));
						} else {
							throw new Exception("Failed to delete existing lock file, failing to take lockfile.", e);
						}
					} catch (Exception e) {
						throw new Exception("Failed to delete existing lock file, failing to take lockfile.", e);
					}
				}
				try {
					// FileShare.Read lets others read the owner details but not write the file
					// while this handle stays open until Unlock.
					_lockFile = System.IO.File.Open(_file, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
				} catch (IOException e) {
					if (e.HResult == -2147024864 || e.HResult == -2147024891 ) {
						throw new IOException("Failed to acquire lock file '" + _file + "' because it is being used by " + FileUtil.DescribeWhoIsLocking(_file));
					} else {
						throw new Exception("Failed to acquire lock file.", e);
					}
				} catch (Exception e) {
					throw new Exception("Failed to acquire lock file.", e);
				}

				_lockFile.WriteString("Dornenor Server Lockfile\nProcessId: " + Process.GetCurrentProcess().Id + "\nTime: " + DateTime.UtcNow.ToString());
				// Flushed to disk so that another process checking the file sees the id at once.
				_lockFile.Flush(true);
			} finally {
				Mutex.Release();
			}
		}

		// Off Windows an open file can be deleted, so an active holder is found by the process id
		// its lock file names.
		private bool HeldByAnotherLiveProcess() {
			// On Windows, the holder's open handle makes the delete in InnerLock fail instead.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
				return false;
			}
			try {
				using (var reader = new StreamReader(new FileStream(_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))) {
					string line;
					while ((line = reader.ReadLine()) != null) {
						if (line.StartsWith("ProcessId: ")) {
							int id = int.Parse(line.Substring("ProcessId: ".Length));
							// "ProcessId: 4242" gives 4242; the file counts as held only when that
							// id isn't this process and that process is still running.
							return id != Process.GetCurrentProcess().Id && Process.GetProcessById(id) != null;
						}
					}
				}
			} catch (ArgumentException) {
				// GetProcessById: that process has ended.
			}
			return false;
		}

		private readonly string _file;
		private FileStream _lockFile;
	}
}
