/*
 * Stores byte values under 64-bit keys in two append-only files. The value file holds
 * length-prefixed blobs. The key file holds 16-byte records that pair a key with a value-file
 * offset, a removal marker (-1), a commit marker (-2, whose key field is the committed value-file
 * length) or up to 7 bytes packed inline. Initialize must run on the constructing thread, because
 * the constructor takes the Mutex it releases. It replays the key log into 16 in-memory maps and
 * may first rewrite both files compactly. Set and Remove append records under one stream lock,
 * then update the maps under _lock. Flush commits, moving the stable read horizon that
 * TryGetStream reads within through a small cache of file windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Lansatia.Base.Platform;

namespace Lansatia.Base
{
	public sealed class BinBlobDb
	{
		/// <summary>
		/// Legacy file holding only an 8-byte key-log limit; it is read when present and deleted
		/// after a repack or the first commit written by Flush.
		/// </summary>
		public const string LimitFileExtension = ".sdbl";
		public const string KeyFileExtension = ".sdbk";
		public const string ValueFileExtension = ".sdbv";

		private const int ReadConcurrency = 2;

		/// <summary>
		/// Keys are split over 2^4 = 16 maps: the low 4 bits pick the map and the rest is stored,
		/// e.g. key 0x123 goes to map 3 as 0x12.
		/// </summary>
		private const int KeyShift = 4;
		private const int KeyCount = 1 << KeyShift;
		private const int KeyMask = KeyCount - 1;

		/// <summary>
		/// Win32 errors as seen in IOException.HResult: a CRC error makes Initialize wipe and
		/// retry, and the other two make file opens retry.
		/// </summary>
		private const int HResultCrcError = -2147024873;
		private const int HResultSharingViolation = -2147024864;
		private const int HResultAccessDenied = -2147024891;

		/// <summary>
		/// Section buffers are sized from this when each Section is created, while Read aligns and
		/// clips windows with the current value, so the two match only while it stays unchanged.
		/// </summary>
		public static long ReadBufferSize = 64*1024;

		/// <summary>
		/// One cached window of the value file. Offset is a multiple of ReadBufferSize and Length
		/// is clipped to the stable horizon. Loading means a thread is filling Buffer while holding
		/// ReadLock; Readable means Buffer matches the window. Both flags change only under the
		/// _sections lock.
		/// </summary>
		private class Section
		{
			public long Offset;
			public long Length;
			public FileStream Stream;
			public bool Readable;
			public bool Loading;
			public readonly byte[] Buffer = new byte[ReadBufferSize];
			public readonly object ReadLock = new object();
		}

		/// <summary>
		/// Kept in use order: Read moves hits to the end and reuses index 0, so the front is the
		/// next window replaced.
		/// </summary>
		private Lyst<Section> _sections = new Lyst<Section>();

		private readonly string _keyFilename;
		private readonly Wrapper<BinBlobKeyMap>[] _keys;
		private readonly string _limitFileNameBackwardCompatible;
		private readonly string _valueFilename;
		/// <summary>
		/// Set by Set and Remove and cleared by Flush, which writes a commit record only while it
		/// is set.
		/// </summary>
		private bool _changed;
		private FileStream _keyStream;
		private bool _disposed;
		private bool _initialised;
		private bool _initialisationFailed;
		private bool _disposing;
		/// <summary>
		/// Value-file length covered by the last commit; Read never loads past it and TryGetStream
		/// flushes before reading beyond it.
		/// </summary>
		private long _stableReadHorizon = 0;
		private FileStream _valueWriteStream;
		private readonly RwLock _lock = new RwLock();
		private Mutex _initializationLock = new Mutex();
		/// <summary>
		/// Serialises appends to both files so each key record follows the value bytes it points
		/// at, and guards the shared scratch buffer below.
		/// </summary>
		private readonly object _valueWriteStreamLock = new object();
		private bool _limitFileExists;

		/// <summary>
		/// Scratch for one 16-byte key record, used only under _valueWriteStreamLock or while the
		/// constructor's locks are held.
		/// </summary>
		private readonly byte[] _keyStreamLongBuffer = new byte[16];
		private readonly bool _logging;
		/// <summary>
		/// Added to both counts of the fill factor so small logs do not trigger repacks.
		/// </summary>
		public double FillFactorBias = 10001;

		public BinBlobDb(string path, bool logging)
		{
			_logging = logging;
			_keys = new Wrapper<BinBlobKeyMap>[KeyCount];
			for(int i = 0; i < _keys.Length; ++i)
			{
				_keys[i] = new Wrapper<BinBlobKeyMap>(new BinBlobKeyMap(0));
			}
			_limitFileNameBackwardCompatible = path + LimitFileExtension;
			_keyFilename = path + KeyFileExtension;
			_valueFilename = path + ValueFileExtension;
			// Both locks stay held until Initialize's finally block, so calls that take them wait
			// for initialisation; a Mutex can only be released by its owning thread.
			_initializationLock.WaitOne();
			_lock.EnterWriteLock();
		}

		public void Initialize(bool repack)
		{
			if(_disposed)
			{
				throw new ObjectDisposedException("BinBlobDb");
			}
			if(_initialised)
			{
				throw new Exception("BinBlobDb Initialize after initialisation.");
			}
			try
			{
				if(repack)
				{
					try
					{
						// Used only as a probe here: if either read throws, both files go through
						// repair before loading.
						AtomicFile.ReadStream(_keyFilename, true);
						AtomicFile.ReadStream(_valueFilename, true);
					}
					catch
					{
						Logger.WriteLine("Had trouble accessing the database fully, processing and truncating as needed : " + _keyFilename);
						AtomicFile.RepairTruncateOrDeleteFile(_keyFilename);
						AtomicFile.RepairTruncateOrDeleteFile(_valueFilename);
					}
				}
				try
				{
					InnerInitialize(repack);
				}
				catch(IOException ex)
				{
					// Only a CRC error gets a second attempt: memory state is reset, all three
					// files are repaired and InnerInitialize runs once more; a second failure
					// propagates.
					if(ex.HResult != HResultCrcError) throw;
					HardReset();
					AtomicFile.RepairTruncateOrDeleteFile(_limitFileNameBackwardCompatible);
					AtomicFile.RepairTruncateOrDeleteFile(_keyFilename);
					AtomicFile.RepairTruncateOrDeleteFile(_valueFilename);
					InnerInitialize(repack);
				}
				// Orders all setup before the flag, since EnsureInitialized's fast path reads
				// _initialised without any lock.
				Thread.MemoryBarrier();
				_initialised = true;
			}
			finally
			{
				// Releases the constructor's locks even on failure; _initialisationFailed then
				// makes later calls throw.
				_lock.ExitWriteLock();
				_initializationLock.ReleaseMutex();
			}
		}

		public void EnsureInitialized()
		{
			if(_initialised && !_disposing)
			{
				return;
			}
			// Blocks until Initialize has released the mutex, then throws through InternalFailure
			// unless initialisation succeeded.
			_initializationLock.WaitOne();
			try
			{
				if(_disposing || _disposed || _initialisationFailed || !_initialised)
				{
					InternalFailure();
				}
			}
			finally
			{
				_initializationLock.ReleaseMutex();
			}
		}

		/// <summary>
		/// Returns memory state to just-constructed (empty maps, no streams or windows, flags
		/// cleared) so InnerInitialize can run again; files are untouched.
		/// </summary>
		private void HardReset()
		{
			if(_disposed)
			{
				throw new ObjectDisposedException("BinBlobDb");
			}
			foreach(Wrapper<BinBlobKeyMap> k in _keys)
			{
				k.Value.Clear();
			}
			_changed = false;
			if(_keyStream != null)
			{
				_keyStream.Dispose();
				_keyStream = null;
			}
			_initialised = false;
			_initialisationFailed = false;
			_disposing = false;
			_stableReadHorizon = 0;
			if(_valueWriteStream != null)
			{
				_valueWriteStream.Dispose();
				_valueWriteStream = null;
			}
			_limitFileExists = false;
			for(int i = 0; i < _sections.Count; ++i)
			{
				_sections[i].Stream.Close();
			}
			_sections.Clear();
		}

		private void InnerInitialize(bool repack)
		{
			try
			{
				long keyLimit = 0;
				// A legacy limit file supplies a starting key-log limit from its first 8 bytes,
				// else 0; LoadKeys replaces it with the end of the last valid commit it finds.
				if(PathFacade.FileExists(_limitFileNameBackwardCompatible))
				{
					_limitFileExists = true;
					using(MemoryStream limitFile = AtomicFile.ReadStream(_limitFileNameBackwardCompatible, false))
					{
						if(limitFile.Length - limitFile.Position >= 8)
						{
							keyLimit = limitFile.ReadLong();
						}
					}
					if(_logging) WriteLog("using old limit file, keyLimit: " + keyLimit);
				}
				long dataLimit;
				double fillFactor;
				int activeEntriesCount;
				LoadKeys(ref keyLimit, out dataLimit, out fillFactor, out activeEntriesCount);
				_stableReadHorizon = dataLimit;
				if(_logging) WriteLog("Loaded keys, keyLimit: " + keyLimit + " dataLimit: " + dataLimit + " fillFactor: " + fillFactor + " activeEntriesCount: " + activeEntriesCount);

				// Rewrites both files on request, or when the key log holds over 1.4 times as many
				// records as live keys after bias.
				if(repack || fillFactor > 1.4)
				{
					string repackedKeyFile = _keyFilename + ".repack";
					string repackedValueFile = _valueFilename + ".repack";
					// Leftovers of an interrupted run are removed because both files are opened
					// with FileMode.CreateNew, which fails on an existing file.
					if(PathFacade.FileExists(repackedKeyFile)) AtomicFile.Delete(repackedKeyFile);
					if(PathFacade.FileExists(repackedValueFile)) AtomicFile.Delete(repackedValueFile);
					List<KeyValuePair<ulong, long>> orderedEntries = new List<KeyValuePair<ulong, long>>();
					int logLimit = _logging ? 10 : 0;
					byte[] buffer = new byte[65536];
					using(FileStream dataWriteStream = new FileStream(repackedValueFile, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096))
					{
						using(FileStream stream = new FileStream(repackedKeyFile, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096))
						{
							FileStream dataReadStream = null;
							try
							{
								Stopwatch openErrorTimer = null;
								// Retries every 10 ms on sharing violation or access denied,
								// logging the lock holder once, and rethrows after
								// AtomicFile.FileLockedRetryTimeout ms; other errors rethrow at
								// once.
								while(true)
								{
									try
									{
										dataReadStream = new FileStream(_valueFilename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.RandomAccess);
										break;
									}
									catch(SystemException ex)
									{
										if(ex.HResult != HResultSharingViolation && ex.HResult != HResultAccessDenied) throw;
										if(openErrorTimer == null)
										{
											openErrorTimer = Stopwatch.StartNew();
											Console.WriteLine("Failed to open file for reading '" + _valueFilename + "' locked by: '" + FileUtil.DescribeWhoIsLocking(_valueFilename) + "' retrying.");
										}
										else
										{
											if(openErrorTimer.ElapsedMilliseconds > AtomicFile.FileLockedRetryTimeout) throw;
										}
										Thread.Sleep(10);
									}
								}
								long dataReadStreamLength = dataReadStream.Length;
								for(int i = 0; i < KeyCount; ++i)
								{
									// Full keys are rebuilt as (stored << 4) | map index. Offsets
									// are queued for copying; negative values are inline data and
									// go straight to the new key log.
									foreach(KeyValuePair<ulong, long> entry in _keys[i].Value)
									{
										if(entry.Value >= 0)
										{
											orderedEntries.Add(new KeyValuePair<ulong, long>((entry.Key << KeyShift) | (uint)i, entry.Value));
										}
										else
										{
											stream.WriteULong((entry.Key << KeyShift) | (uint)i, _keyStreamLongBuffer);
											stream.WriteLong(entry.Value, _keyStreamLongBuffer);
										}
									}
									// Without an explicit repack, the queue is copied out past
									// 500000 entries to bound memory; this runs after map i's
									// enumeration ends, so the maps it edits are not being
									// enumerated.
									if(!repack && orderedEntries.Count > 500000)
									{
										InnerRepackEntries(orderedEntries, dataReadStreamLength, ref logLimit, dataReadStream, dataWriteStream, buffer, stream, ref activeEntriesCount);
									}
								}
								if(orderedEntries.Count > 0)
								{
									InnerRepackEntries(orderedEntries, dataReadStreamLength, ref logLimit, dataReadStream, dataWriteStream, buffer, stream, ref activeEntriesCount);
								}
							}
							catch(IOException ex)
							{
								if(ex.HResult == HResultSharingViolation)
								{
									throw new IOException("Failed to access file '" + _valueFilename + "': " + ex.Message + " Locked by: " + FileUtil.DescribeWhoIsLocking(_valueFilename), ex);
								}
								throw;
							}
							finally
							{
								if(dataReadStream != null) dataReadStream.Dispose();
							}
							// Closes the new log with a commit holding the new value-file length,
							// so LoadKeys accepts every record before it.
							stream.WriteULong((UInt64)dataWriteStream.Position, _keyStreamLongBuffer);
							stream.WriteLong(-2, _keyStreamLongBuffer);
							keyLimit = stream.Position;
							dataLimit = dataWriteStream.Position;
							_stableReadHorizon = dataLimit;
						}
					}
					// Originals are replaced only after the using blocks have written and closed
					// both new files.
					AtomicFile.Replace(_keyFilename, repackedKeyFile);
					AtomicFile.Replace(_valueFilename, repackedValueFile);
					if(_limitFileExists)
					{
						AtomicFile.Delete(_limitFileNameBackwardCompatible);
						_limitFileExists = false;
					}
					if(_logging) WriteLog("Repacked, keyLimit: " + keyLimit + " dataLimit: " + dataLimit + " activeEntriesCount: " + activeEntriesCount);
				}
				Stopwatch keyErrorTimer = null;
				while(true)
				{
					try
					{
						// Same timed retry as above, for the key log's append stream.
						_keyStream = new FileStream(_keyFilename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite, 4096);
						break;
					}
					catch(SystemException ex)
					{
						if(ex.HResult != HResultSharingViolation && ex.HResult != HResultAccessDenied) throw;
						if(keyErrorTimer == null)
						{
							keyErrorTimer = Stopwatch.StartNew();
							Console.WriteLine("Failed to open file for writing '" + _keyFilename + "' locked by: '" + FileUtil.DescribeWhoIsLocking(_keyFilename) + "' retrying.");
						}
						else
						{
							if(keyErrorTimer.ElapsedMilliseconds > AtomicFile.FileLockedRetryTimeout) throw;
						}
						Thread.Sleep(10);
					}
				}
				// New key records are appended after the last commit record. Any trailing records
				// past keyLimit are cut off.
				_keyStream.Seek(keyLimit, SeekOrigin.Begin);
				_keyStream.SetLength(keyLimit);
				{
					Stopwatch errorTimer = null;
					while(true)
					{
						try
						{
							_valueWriteStream = new FileStream(_valueFilename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite, 4096);
							break;
						}
						catch(SystemException ex)
						{
							if(ex.HResult != HResultSharingViolation && ex.HResult != HResultAccessDenied) throw;
							if(errorTimer == null)
							{
								errorTimer = Stopwatch.StartNew();
								Console.WriteLine("Failed to open file for writing '" + _valueFilename + "' locked by: '" + FileUtil.DescribeWhoIsLocking(_valueFilename) + "' retrying.");
							}
							else
							{
								if(errorTimer.ElapsedMilliseconds > AtomicFile.FileLockedRetryTimeout) throw;
							}
							Thread.Sleep(10);
						}
					}
					// Each window gets its own read stream with a 1-byte FileStream buffer, since
					// Section.Buffer does the buffering.
					for(int i = 0; i < ReadConcurrency; ++i)
					{
						Section section = new Section();
						try
						{
						section.Stream = new FileStream(_valueFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
						}
						catch(IOException ex)
						{
							if(ex.HResult == HResultSharingViolation)
							{
								throw new IOException("Failed to access file '" + _valueFilename + "': " + ex.Message + " Locked by: " + FileUtil.DescribeWhoIsLocking(_valueFilename), ex);
							}
							throw;
						}
						_sections.Add(section);
					}
					// Appends go after the value file's last byte, even where that lies past the
					// committed length.
					_valueWriteStream.Seek(0, SeekOrigin.End);
				}
			}
			catch
			{
				// Marks the instance failed and closes what was opened, so later calls throw
				// through InternalFailure.
				_initialisationFailed = true;
				if(_valueWriteStream != null)
				{
					_valueWriteStream.Close();
				}
				_valueWriteStream = null;
				if(_keyStream != null)
				{
					_keyStream.Close();
				}
				_keyStream = null;
				for(int i = 0; i < _sections.Count; ++i)
				{
					_sections[i].Stream.Close();
				}
				_sections.Clear();
				throw;
			}
		}

		/// <summary>
		/// Copies each queued blob to the end of the new value file, writes a record with its new
		/// offset and points the map at it. Entries whose data cannot be read are removed from the
		/// map and lower activeEntriesCount; logLimit caps log lines.
		/// </summary>
		private void InnerRepackEntries(List<KeyValuePair<ulong, long>> orderedEntries, long dataReadStreamLength, ref int logLimit, FileStream dataReadStream, FileStream dataWriteStream, byte[] buffer, FileStream stream, ref int activeEntriesCount)
		{
			// Sorting by old offset, then key, makes reads of the old file move forward only.
			orderedEntries.Sort(delegate(KeyValuePair<ulong, long> a, KeyValuePair<ulong, long> b) { int r = a.Value.CompareTo(b.Value); if(r == 0) r = a.Key.CompareTo(b.Key); return r; });
			foreach(KeyValuePair<ulong, long> entry in orderedEntries)
			{
				// An offset at or past the old file's end has no data, so the key is dropped.
				if(entry.Value >= dataReadStreamLength)
				{
					if(logLimit-- > 0) WriteLog("Failed to read entry beyond end of file");
					if(_keys[entry.Key & KeyMask].Value.Remove(entry.Key >> KeyShift))
					{
						--activeEntriesCount;
					}
					else
					{
						if(logLimit-- > 0) WriteLog("Unexpected removal fail during repack2");
					}
					if(Debugger.IsAttached) throw new Exception("Failed to read entry beyond end of file");
					continue;
				}
				try
				{
					dataReadStream.Seek(entry.Value, SeekOrigin.Begin);
					dataReadStream.ReadFull(_keyStreamLongBuffer, 0, 4);
					// Little-endian 4-byte prefix; e.g. bytes 10 00 00 00 give 16, so the entry
					// spans offset to offset + 20.
					int size = (_keyStreamLongBuffer[0] | _keyStreamLongBuffer[1] << 8 | _keyStreamLongBuffer[2] << 16 | _keyStreamLongBuffer[3] << 24);
					long writeOffset = dataWriteStream.Position;
					if(size + entry.Value + 4 > dataReadStreamLength)
					{
						if(logLimit-- > 0) WriteLog("Failed to read entry data beyond end of file");
						if(_keys[entry.Key & KeyMask].Value.Remove(entry.Key >> KeyShift))
						{
							--activeEntriesCount;
						}
						else
						{
							if(logLimit-- > 0) WriteLog("Unexpected removal fail during repack2.1");
						}
						if(Debugger.IsAttached) throw new Exception("Failed to read entry beyond end of file");
						continue;
					}
					// Empty blobs are not copied; they become 0xF0 << 56, the inline code Set
					// stores for zero bytes.
					if(size == 0)
					{
						writeOffset = -1152921504606846976L;
					}
					else
					{
						dataWriteStream.WriteInt(size, _keyStreamLongBuffer);
						while(size > 0)
						{
							int read = Math.Min(size, buffer.Length);
							read = dataReadStream.Read(buffer, 0, read);
							if(read <= 0) throw new Exception("Unexpected end of fiile");
							dataWriteStream.Write(buffer, 0, read);
							size -= read;
						}
					}
					stream.WriteULong(entry.Key, _keyStreamLongBuffer);
					stream.WriteLong(writeOffset, _keyStreamLongBuffer);
					// Moves the map entry to the new offset; a true result is only logged.
					if(_keys[entry.Key & KeyMask].Value.Insert(entry.Key >> KeyShift, writeOffset, false))
					{
						if(logLimit-- > 0) WriteLog("Unexpected insert during repack");
					}
				}
				catch(Exception ex)
				{
					if(logLimit-- > 0) WriteLog("Failed to read back entry from database: " + ex.Message);
					if(_keys[entry.Key & KeyMask].Value.Remove(entry.Key >> KeyShift))
					{
						--activeEntriesCount;
					}
					else
					{
						if(logLimit-- > 0) WriteLog("Unexpected removal fail during repack");
					}
				}
			}
			// Cleared so the caller can refill the same list for the next batch.
			orderedEntries.Clear();
		}

		private void WriteLog(string text)
		{
			ConsoleWriter.WriteLine(_keyFilename + " > " + text);
		}

		/// <summary>
		/// Two passes over the key log in memory. The first finds the last commit whose length fits
		/// in the value file, setting keyLimit just past it and dataLimit to that length. The
		/// second replays records below keyLimit into the maps.
		/// </summary>
		private unsafe void LoadKeys(ref long keyLimit, out long dataLimit, out double fillFactor, out int activeEntriesCount)
		{
			int totalEntries = 0;
			MemoryStream keyStream;
			try
			{
				if(PathFacade.FileExists(_keyFilename))
				{
					using(FileStream fileStream = new FileStream(_keyFilename, FileMode.Open, FileAccess.Read, FileShare.Read, 1, FileOptions.SequentialScan))
					{
						// The whole log is copied into memory; GetBuffer below exposes it for
						// pointer reads.
						keyStream = new MemoryStream((int)fileStream.Length);
						fileStream.CopyToMemoryStream(keyStream);
					}
				}
				else
				{
					keyStream = new MemoryStream(0);
				}
				keyStream.Seek(0, SeekOrigin.Begin);
			}
			catch(IOException ex)
			{
				if(ex.HResult == HResultSharingViolation)
				{
					throw new IOException("Failed to Read file '" + _keyFilename + "': " + ex.Message + " Locked by: " + FileUtil.DescribeWhoIsLocking(_keyFilename), ex);
				}
				throw;
			}
			FileInfo dataFileInfo = new FileInfo(_valueFilename);
			ulong dataLength = (ulong)(dataFileInfo.Exists ? dataFileInfo.Length : 0);
			dataLimit = 0;
			byte[] keyData = keyStream.GetBuffer();
			long keyDataOffset = keyStream.Position;
			long keyDataLength = keyStream.Length;
			// A legacy limit longer than the log is clamped to its length.
			if(keyLimit > keyDataLength) keyLimit = keyDataLength;
			bool hitReadFailure = false;

			fixed(byte* keyDataPtr = keyData)
			{
				ulong key = 0;
				long val = 0;
				bool dataLimitBeyondValueFile = false;
				while(true)
				{
					if(keyDataLength - keyDataOffset < 16) break;
					key = *(UInt64*)(keyDataPtr + keyDataOffset);
					val = *(Int64*)(keyDataPtr + (keyDataOffset + 8));
					// Other negative values must be inline codes with top byte 0xF0 to 0xF7;
					// anything else stops the scan outside a debugger, leaving keyLimit at the
					// last good commit.
					if(val != -1 && val != -2 && val < 0)
					{
						if(val < -1152921504606846976L || val > -576460752303423489L)
						{
							if(_logging) WriteLog("Out of range keyfile entry.");
							Console.WriteLine("Out of range keyfile entry.");
							if(!Debugger.IsAttached) break;
							throw new Exception("Corrupt offset in keyfile");
						}
					}
					keyDataOffset += 16;
					// A commit longer than the value file means its data is missing; the scan
					// stops there. E.g. commits of 1000 then 5000 with a 3000-byte file leave
					// dataLimit 1000.
					if(val == -2)
					{
						if(key > dataLength)
						{
							dataLimitBeyondValueFile = true;
							break;
						}
						keyLimit = keyDataOffset;
						// A lower commit length is only reported and still adopted.
						if((long)key < dataLimit)
						{
							if(_logging) WriteLog("Corrupt datalimit in keyfile, cannot be lowered.");
							Console.WriteLine("Corrupt datalimit in keyfile, cannot be lowered.");
							if(Debugger.IsAttached) throw new Exception("Corrupt datalimit in keyfile, cannot be lowered.");
						}
						dataLimit = (long)key;
					}
				}
				if(dataLimitBeyondValueFile && !hitReadFailure)
				{
					hitReadFailure = true;
					if(_logging) WriteLog("sdbv holds less data than key limit entry in sdbk reports, key: " + key + " dataLength: " + dataLength + " position: "+ keyDataOffset + " offset: " + val);
					Console.WriteLine("sdbv holds less data than key limit entry in sdbk reports");
					if(Debugger.IsAttached) throw new Exception("Internal error, please check it out devs");
				}
			}

			// Restarts at the log's start and stops at keyLimit, so records after the last
			// accepted commit are not replayed.
			keyDataOffset = keyStream.Position;
			hitReadFailure = false;
			var numMaps = _keys.Length;
			// keyLimit / 16 bytes is the record count, spread over 16 maps; a 1,600,000-byte log
			// gives 100,000 records and a hint of 6251.
			int capHint = (int)(keyLimit / (KeyCount * numMaps) + 1);
			for(int i = 0; i < numMaps; ++i)
			{
				_keys[i].Value.SizeHint = capHint;
			}
			activeEntriesCount = 0;
			long highestKey = -1;
			fixed(byte* keyDataPtr = keyData)
			{
				while(true)
				{
					if(keyLimit - keyDataOffset < 16) break;
					var key = *(UInt64*)(keyDataPtr + keyDataOffset);
					var val = *(Int64*)(keyDataPtr + (keyDataOffset + 8));
					keyDataOffset += 16;
					if(val == -1)
					{
						if(_keys[key & KeyMask].Value.Remove(key >> KeyShift))
						{
							--activeEntriesCount;
						}
					}
					else if(val == -2)
					{
						long dataOffset = (long)key;
						// highestKey holds the highest offset seen; an offset at or past a later
						// commit's length is reported once.
						if(highestKey >= dataOffset && !hitReadFailure)
						{
							hitReadFailure = true;
							if(_logging) WriteLog("sdbv holds entries beyond the local dataLimit but below the keyLimit, key: " + key + " dataLength: " + dataLength + " position: "+ keyDataOffset + " highestOffset: " + highestKey + " dataLimit: " + dataLimit + " localDataLimit:" + dataOffset);
							Console.WriteLine("sdbv holds entries beyond the local dataLimit but below the keyLimit");
							if(Debugger.IsAttached) throw new Exception("Internal error, please check it out devs");
						}
					}
					else
					{
						if(val > highestKey) highestKey = val;
						// Offsets at or past the final dataLimit are skipped; inline values are
						// negative and always reach the insert.
						if(val >= dataLimit)
						{
							if(!hitReadFailure)
							{
								hitReadFailure = true;
								if(_logging) WriteLog("sdbv holds entries beyond the dataLimit but below the keyLimit, key: " + key + " dataLength: " + dataLength + " position: "+ keyDataOffset + " offset: " + val + " dataLimit: " + dataLimit);
								Console.WriteLine("sdbv holds entries beyond the dataLimit but below the keyLimit");
								if(Debugger.IsAttached) throw new Exception("Internal error, please check it out devs");
							}
						}
						else
						{
							if(_keys[key & KeyMask].Value.Insert(key >> KeyShift, val, false))
							{
								++activeEntriesCount;
							}
						}
					}
					++totalEntries;
				}
			}
			int actualEntryCount = 0;
			for(int i = 0; i < _keys.Length; ++i)
			{
				actualEntryCount += _keys[i].Value.Count;
			}
			// E.g. 30000 records and 10000 live keys give 40001 / 20001 ≈ 2.0, forcing a repack;
			// 100 records and 10 keys give about 1.009.
			fillFactor = (totalEntries + FillFactorBias) / (actualEntryCount + FillFactorBias);
		}

		/// <summary>
		/// Flushes the value stream, records its position as the new horizon and appends a commit
		/// record holding it; does nothing if unchanged or initialisation failed.
		/// </summary>
		public void Flush()
		{
			if(_disposed)
			{
				throw new ObjectDisposedException("BinBlobDb");
			}
			_lock.EnterWriteLock();
			try
			{
				if(_disposed)
				{
					throw new ObjectDisposedException("BinBlobDb");
				}
				if(_initialisationFailed)
				{
					return;
				}
				if(!_initialised)
				{
					throw new Exception("BinBlobDb Flush before initialisation.");
				}
				if(_changed)
				{
					_changed = false;
					lock(_valueWriteStreamLock)
					{
						// The value stream is flushed before the commit is written, so a commit
						// never claims more data than the file holds; LoadKeys relies on this.
						_valueWriteStream.Flush();
						_stableReadHorizon = _valueWriteStream.Position;
						_keyStream.WriteULong((UInt64)_stableReadHorizon, _keyStreamLongBuffer);
						_keyStream.WriteLong(-2, _keyStreamLongBuffer);
						_keyStream.Flush();
						if(_logging) WriteLog("flushed new stable horizon, _stableReadHorizon: " + _stableReadHorizon);
						if(_limitFileExists)
						{
							AtomicFile.Delete(_limitFileNameBackwardCompatible);
							_limitFileExists = false;
							if(_logging) WriteLog("Removing old keylimit file");
						}
					}
				}
			}
			finally
			{
				_lock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Forces a final commit when streams are open, then closes every stream and both locks; a
		/// second call throws.
		/// </summary>
		public void Dispose()
		{
			if(_disposed)
			{
				throw new ObjectDisposedException("BinBlobDb");
			}
			_disposing = true;
			if(_valueWriteStream != null && _keyStream != null && _sections != null)
			{
				_changed = true;
			}
			Flush();
			if(_valueWriteStream != null)
			{
				_valueWriteStream.Close();
			}
			_valueWriteStream = null;
			if(_keyStream != null)
			{
				_keyStream.Close();
			}
			_keyStream = null;
			if(_sections != null)
			{
				for(int i = 0; i < _sections.Count; ++i)
				{
					_sections[i].Stream.Close();
				}
			}
			_sections = null;
			_lock.Dispose();
			_initializationLock.Dispose();
			_disposed = true;
		}

		/// <summary>
		/// Always throws, the type telling which state check failed, with NotImplementedException
		/// when none applies.
		/// </summary>
		private void InternalFailure()
		{
			if(_disposing)
			{
				throw new ObjectDisposedException("BinBlobDb");
			}
			if(_initialisationFailed)
			{
				throw new Exception("BinBlobDb initialisation failed");
			}
			if(!_initialised)
			{
				throw new Exception("BinBlobDb usage before initialisation.");
			}
			if(_valueWriteStream == null)
			{
				throw new NullReferenceException("valueWriteStream");
			}
			throw new NotImplementedException();
		}

		/// <summary>
		/// Appends a removal record and drops the key from its map; the value bytes remain until a
		/// repack, and the removal counts on reload only once a later commit covers it.
		/// </summary>
		public void Remove(ulong key)
		{
			_lock.EnterReadLock();
			if(_disposing || _initialisationFailed || !_initialised)
			{
				_lock.ExitReadLock();
				InternalFailure();
			}
			_lock.ExitReadLock();
			lock(_valueWriteStreamLock)
			{
				_keyStream.WriteULong(key, _keyStreamLongBuffer);
				_keyStream.WriteLong(-1, _keyStreamLongBuffer);
			}
			_lock.EnterWriteLock();
			_changed = true;
			_keys[key & KeyMask].Value.Remove(key >> KeyShift);
			_lock.ExitWriteLock();
		}

		public void Set(ulong key, MemoryStream stream)
		{
			var length = (int)(stream.Length - stream.Position);
			var offset = (int)stream.Seek(0, SeekOrigin.Current);
			var buffer = stream.GetBuffer();
			// E.g. bytes 01 02 03 give (0xF3 << 56) | 0x030201: top byte 0xF0 plus length, data in
			// the low bytes little-endian.
			if(length <= 7)
			{
				long value = (((long)0xf0 + length) << 56);
				for(int i = 0; i < length; ++i)
				{
					value |= ((long)buffer[i + offset] << i * 8);
				}
				lock(_valueWriteStreamLock)
				{
					if(_keyStream == null) InternalFailure();
					// Record layout is key then value, 8 bytes each little-endian, as LoadKeys
					// reads it.
					_keyStreamLongBuffer[0] = (byte)(key & 0xff);
					_keyStreamLongBuffer[1] = (byte)((key >> 8) & 0xff);
					_keyStreamLongBuffer[2] = (byte)((key >> 16) & 0xff);
					_keyStreamLongBuffer[3] = (byte)((key >> 24) & 0xff);
					_keyStreamLongBuffer[4] = (byte)((key >> 32) & 0xff);
					_keyStreamLongBuffer[5] = (byte)((key >> 40) & 0xff);
					_keyStreamLongBuffer[6] = (byte)((key >> 48) & 0xff);
					_keyStreamLongBuffer[7] = (byte)((key >> 56) & 0xff);
					_keyStreamLongBuffer[8] = (byte)(value & 0xff);
					_keyStreamLongBuffer[9] = (byte)((value >> 8) & 0xff);
					_keyStreamLongBuffer[10] = (byte)((value >> 16) & 0xff);
					_keyStreamLongBuffer[11] = (byte)((value >> 24) & 0xff);
					_keyStreamLongBuffer[12] = (byte)((value >> 32) & 0xff);
					_keyStreamLongBuffer[13] = (byte)((value >> 40) & 0xff);
					_keyStreamLongBuffer[14] = (byte)((value >> 48) & 0xff);
					_keyStreamLongBuffer[15] = (byte)((value >> 56) & 0xff);
					_keyStream.Write(_keyStreamLongBuffer, 0, 16);
				}
				_lock.EnterWriteLock();
				// State is checked after the record is appended, under the write lock that guards
				// the maps.
				if(_disposing || _initialisationFailed || !_initialised)
				{
					_lock.ExitWriteLock();
					InternalFailure();
				}
				_changed = true;
				_keys[key & KeyMask].Value.Insert(key >> KeyShift, value, false);
				_lock.ExitWriteLock();
				return;
			}
			// Technically we only need to lock the commit with the key stream so the data file lock is pointless
			// But we always insert in the length so we have to anyway
			long writeOffset;
			lock(_valueWriteStreamLock)
			{
				if(_valueWriteStream == null) InternalFailure();
				// writeOffset points at the 4-byte length prefix, not the data.
				writeOffset = _valueWriteStream.Position;
				_valueWriteStream.WriteInt(length, _keyStreamLongBuffer);
				_valueWriteStream.Write(buffer, offset, length);
				_keyStreamLongBuffer[0] = (byte)(key & 0xff);
				_keyStreamLongBuffer[1] = (byte)((key >> 8) & 0xff);
				_keyStreamLongBuffer[2] = (byte)((key >> 16) & 0xff);
				_keyStreamLongBuffer[3] = (byte)((key >> 24) & 0xff);
				_keyStreamLongBuffer[4] = (byte)((key >> 32) & 0xff);
				_keyStreamLongBuffer[5] = (byte)((key >> 40) & 0xff);
				_keyStreamLongBuffer[6] = (byte)((key >> 48) & 0xff);
				_keyStreamLongBuffer[7] = (byte)((key >> 56) & 0xff);
				_keyStreamLongBuffer[8] = (byte)(writeOffset & 0xff);
				_keyStreamLongBuffer[9] = (byte)((writeOffset >> 8) & 0xff);
				_keyStreamLongBuffer[10] = (byte)((writeOffset >> 16) & 0xff);
				_keyStreamLongBuffer[11] = (byte)((writeOffset >> 24) & 0xff);
				_keyStreamLongBuffer[12] = (byte)((writeOffset >> 32) & 0xff);
				_keyStreamLongBuffer[13] = (byte)((writeOffset >> 40) & 0xff);
				_keyStreamLongBuffer[14] = (byte)((writeOffset >> 48) & 0xff);
				_keyStreamLongBuffer[15] = (byte)((writeOffset >> 56) & 0xff);
				_keyStream.Write(_keyStreamLongBuffer, 0, 16);
			}
			_lock.EnterWriteLock();
			if(_disposing || _initialisationFailed || !_initialised)
			{
				_lock.ExitWriteLock();
				InternalFailure();
			}
			_changed = true;
			_keys[key & KeyMask].Value.Insert(key >> KeyShift, writeOffset, false);
			_lock.ExitWriteLock();
		}

		/// <summary>
		/// Fills stream and returns true, or returns false when the key is absent or its data
		/// cannot be read, logging the error.
		/// </summary>
		public unsafe bool TryGetStream(ulong key, MemoryStream stream)
		{
			long value;
			var syncFileSystem = false;
			_lock.EnterReadLock();
			if(_disposing || _initialisationFailed || !_initialised)
			{
				_lock.ExitReadLock();
				InternalFailure();
			}
			if(!_keys[key & KeyMask].Value.TryGetValue(key >> KeyShift, out value))
			{
				_lock.ExitReadLock();
				return false;
			}
			// An offset at or past the horizon is uncommitted; Flush below moves the horizon past
			// it before reading.
			if(value >= _stableReadHorizon)
			{
				syncFileSystem = true;
			}
			_lock.ExitReadLock();
			if(value < 0)
			{
				// Inline size is the top byte minus 0xF0, data the low bytes; these return without
				// rewinding the stream.
				var type = (byte)(value >> 56);
				if(type >= 0xf0 && type <= 0xf7)
				{
					var size = (type - 0xf0);
					stream.SetLength(size);
					if(size > 0)
					{
						var pos = stream.Seek(0, SeekOrigin.Current);
						var buffer = stream.GetBuffer();
						for(int i = 0; i < size; ++i)
						{
							buffer[i + pos] = (byte)((value >> i * 8) & 0xff);
						}
					}
					return true;
				}
				throw new Exception("Unhandled shorthand binblob stream code" + type);
			}
			if(syncFileSystem)
			{
				Flush();
			}
			try
			{
				var length = ReadInt(value);
				if(length < 0)
				{
					throw new Exception("Corrupt entry, negative length not supported. len:" + length);
				}
				// The data must end within the committed length, since cached windows are clipped
				// to it.
				if(value + length + 4 > _stableReadHorizon)
				{
					throw new Exception("Corrupt entry, reading past end of stream. offset: " + value + " length:" + length);
				}
				byte[] buffer;
				int pos;
				stream.PrepareReadIntoMemoryStream(length, out buffer, out pos);
				fixed(byte* ptr = &buffer[pos])
				{
					Read(value + 4, ptr, length);
				}
			}
			catch(Exception e)
			{
				Logger.LogException("Failed to read BinBlobDb", e);
				return false;
			}
			stream.Seek(0, SeekOrigin.Begin);
			return true;
		}

		/// <summary>
		/// Reads a little-endian 4-byte length prefix through the window cache.
		/// </summary>
		unsafe int ReadInt(long offset)
		{
			byte* buffer = stackalloc byte[4];
			Read(offset, buffer, 4);
			return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
		}

		/// <summary>
		/// Copies length bytes at offset into target, one window per pass: copy from a readable
		/// covering window, wait on one that is loading, or claim the least recently used window,
		/// load it and loop again.
		/// </summary>
		unsafe void Read(long offset, byte* target, int length)
		{
			while(length > 0)
			{
				Section newSection = null;
				Section loadingSection = null;
				bool copied = false;
				lock(_sections)
				{
					for(int i = 0; i < _sections.Count; ++i)
					{
						Section s = _sections[i];
						// A hit moves to the end of the list as most recently used.
						if(s.Offset <= offset && s.Offset + s.Length > offset && s.Readable)
						{
							_sections.RemoveAt(i);
							_sections.Add(s);
							int r = (int)(s.Length - (offset - s.Offset));
							if(r > length) r = length;
							fixed(byte* src = &s.Buffer[offset - s.Offset])
							{
								MemOps.CopyBinary(target, src, r);
							}
							offset += r;
							target += r;
							length -= r;
							copied = true;
							break;
						}
					}
					if(!copied)
					{
						for(int i = 0; i < _sections.Count; ++i)
						{
							Section s = _sections[i];
							if(s.Offset <= offset && s.Offset + s.Length > offset && s.Loading)
							{
								loadingSection = s;
								break;
							}
						}
						if(loadingSection == null)
						{
							// If the least recently used window is still loading, the thread waits
							// for it rather than picking another.
							Section oldest = _sections[0];
							if(oldest.Loading)
							{
								loadingSection = oldest;
							}
							else
							{
								_sections.RemoveAt(0);
								_sections.Add(oldest);
								// Aligned down and clipped: with 65536 and offset 70000 the window
								// starts at 65536, and with a horizon of 100000 its length is
								// 34464.
								oldest.Offset = (offset / ReadBufferSize)*ReadBufferSize;
								oldest.Length = _stableReadHorizon - oldest.Offset;
								if(oldest.Length > ReadBufferSize) oldest.Length = ReadBufferSize;
								oldest.Readable = false;
								oldest.Loading = true;
								newSection = oldest;
							}
						}
					}
				}
				if(copied) continue;
				if(loadingSection != null)
				{
					// Entering and leaving the loader's ReadLock only waits for its load to
					// finish; the loop then retries.
					lock(loadingSection.ReadLock)
					{
					}
					continue;
				}
				lock(newSection.ReadLock)
				{
					lock(_sections)
					{
						// Rechecks, since another thread may have changed this window before
						// ReadLock was taken.
						if(!newSection.Loading) continue;
						if(newSection.Readable) continue;
					}
					newSection.Stream.Seek(newSection.Offset, SeekOrigin.Begin);
					int l = (int)newSection.Length;
					int j = 0;
					// Reads until the window is full or the file returns 0 bytes.
					while(l > 0)
					{
						int r = newSection.Stream.Read(newSection.Buffer, j, l);
						if(r == 0) break;
						j += r;
						l -= r;
					}
					lock(_sections)
					{
						newSection.Loading = false;
						newSection.Readable = true;
						// Of two readable windows at one offset, only the longer stays readable,
						// e.g. a reload after the horizon grew.
						for(int i = 0; i < _sections.Count; ++i)
						{
							Section s = _sections[i];
							if(s.Offset == newSection.Offset && s != newSection && s.Readable)
							{
								if(s.Length >= newSection.Length)
								{
									newSection.Readable = false;
								}
								else
								{
									s.Readable = false;
								}
								break;
							}
						}
						// The readable window goes last as most recent; a losing one goes first to
						// be reused next.
						if(newSection.Readable)
						{
							_sections.Remove(newSection);
							_sections.Add(newSection);
						}
						else
						{
							_sections.Remove(newSection);
							_sections.Insert(0, newSection);
						}
					}
				}
			}
		}

		public bool Contains(ulong key)
		{
			_lock.EnterReadLock();
			if(_disposing || _initialisationFailed || !_initialised)
			{
				_lock.ExitReadLock();
				InternalFailure();
			}
			var retVal = _keys[key & KeyMask].Value.ContainsKey(key >> KeyShift);
			_lock.ExitReadLock();
			return retVal;
		}

		/// <summary>
		/// Returns a list of full keys, rebuilt from each map's stored keys and index, filled under
		/// the read lock.
		/// </summary>
		public IEnumerable<ulong> Keys()
		{
			_lock.EnterReadLock();
			if(_disposing || _initialisationFailed || !_initialised)
			{
				_lock.ExitReadLock();
				InternalFailure();
			}
			var retVal = new List<ulong>();
			for(int m = 0; m < _keys.Length; ++m)
			{
				foreach(KeyValuePair<UInt64, Int64> entry in _keys[m].Value)
				{
					retVal.Add((entry.Key << KeyShift) | (uint)m);
				}
			}
			_lock.ExitReadLock();
			return retVal;
		}

		/// <summary>
		/// Existence is judged by the value file alone.
		/// </summary>
		public static bool Exists(string storage)
		{
			return PathFacade.FileExists(storage + ValueFileExtension);
		}

		/// <summary>
		/// The legacy limit file moves only when present; the key and value files always move.
		/// </summary>
		public static void Move(string oldPath, string path)
		{
			if(PathFacade.FileExists(oldPath + LimitFileExtension))
			{
				AtomicFile.Move(oldPath + LimitFileExtension, path + LimitFileExtension);
			}
			AtomicFile.Move(oldPath + KeyFileExtension, path + KeyFileExtension);
			AtomicFile.Move(oldPath + ValueFileExtension, path + ValueFileExtension);
		}
	}
}
