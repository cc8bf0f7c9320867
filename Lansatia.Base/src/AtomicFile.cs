using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using FileStream = System.IO.FileStream;

namespace Lansatia.Base
{
	///<summary> Provides File.Move, File.Copy, File.WriteText convenience functions that do retries and improved error reporting for better reliability, and a write-then-move pattern to avoid half-written files situations in case of program or system crashes. </summary>
	public sealed class AtomicFile
	{
		#region Constants

		/// <summary>
		/// Every public method takes this one lock and releases it in finally. The Inner methods
		/// take no lock and rely on the caller holding it.
		/// </summary>
		private static readonly GlobalMutex Mutex = new GlobalMutex(@"Global\Lansatia_2AC13FD3-7999-4C57-A1CD-8AE22671CE40");

		/// <summary> The amount of milliseconds to retry for when a file is locked by another process for reading or writing </summary>
		public const int FileLockedRetryTimeout = 15000;

		#endregion

		#region LowLevelWrite

		/// <summary> Read stream. </summary>
		/// <param name="path"> Full pathname of the file. </param>
		/// <param name="required"> True to required. </param>
		/// <returns> The stream. </returns>
		/// <summary> Read an optional file: an absent one gives an empty stream. </summary>
		public static MemoryStream ReadStream(string path)
		{
			return ReadStream(path, false);
		}

		public static MemoryStream ReadStream(string path, bool required)
		{
			Mutex.Acquire();
			try
			{
				// An optional file that is absent yields an empty stream instead of throwing.
				if(!required && !PathFacade.FileExists(path))
				{
					return new MemoryStream();
				}
				MemoryStream resultstream;
				using(var diskStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1, FileOptions.SequentialScan)) // On disk 1 is 4192 bytes internal buffer anyway.
				{
					// Capacity is cast to int, so this only suits files under 2 GB.
					resultstream = new MemoryStream((int)diskStream.Length);
					diskStream.CopyToMemoryStream(resultstream);
				}
				resultstream.Seek(0, SeekOrigin.Begin);
				return resultstream;
			}
			catch(IOException ex)
			{
				// Only this HResult gets the locking processes appended. Any other IOException is
				// rethrown unchanged.
				if(ex.HResult == unchecked((int)0x80070020))
				{
					throw new IOException("Failed to Read file '" + path + "': " + ex.Message + " Locked by: " + FileUtil.DescribeWhoIsLocking(path), ex);
				}
				throw;
			}
			finally
			{
				Mutex.Release();
			}
		}

		/// <summary> Writes a stream. </summary>
		/// <exception cref="IOException"> Thrown when an IO failure occurred. </exception>
		/// <param name="path"> Full pathname of the file. </param>
		/// <param name="stream"> The stream to write. </param>
		public static void WriteStream(string path, MemoryStream stream)
		{
			// Side files use plain suffixes. "save.dat" writes to "save.datnew", and the previous
			// copy goes to "save.datold".
			var tempPath = path + "new";
			Mutex.Acquire();
			try
			{
				// A temp file left by an interrupted write must go first, because CreateNew throws
				// if the file exists.
				if(PathFacade.FileExists(tempPath))
				{
					InnerDelete(tempPath);
				}
				// Clamped to 1..4096 because FileStream rejects a zero buffer. A 100-byte stream
				// gets 100, a 20000-byte stream 4096, and an empty stream 4096.
				var bufferSize = stream.Length;
				if(bufferSize > 4096)
				{
					bufferSize = 4096;
				}
				if(bufferSize <= 0)
				{
					bufferSize = 4096;
				}
				try
				{
					// We really need the default buffer size at 4096, because File.Create() will create a buffer that is too small, and having allocated 16k chunks (like Mercury3 Chunks do) means we write that 16 kb buffer out in 4kb chunks otherwise.
					using(var fileStream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, (int)bufferSize))
					{
						// ReSharper disable once AssignNullToNotNullAttribute
						stream.MemoryStreamCopyTo(fileStream);

						// Flush through to disk before the file is moved into place.
						fileStream.Flush(true);
					}
				}
				catch(IOException ex)
				{
					if(ex.HResult == unchecked((int)0x80070020))
					{
						throw new IOException("Failed to Write file '" + path + "': " + ex.Message + " Locked by: " + FileUtil.DescribeWhoIsLocking(path), ex);
					}
					throw;
				}
				// This order keeps a complete copy on disk at every step. The old content moves
				// aside, the new moves in, and only then is the aside copy deleted.
				if(PathFacade.FileExists(path))
				{
					var originalTempPath = path + "old";
					if(PathFacade.FileExists(originalTempPath))
					{
						// Cleared first because File.Move throws when the target already exists.
						InnerDelete(originalTempPath);
					}
					InnerMove(path, originalTempPath);
					InnerMove(tempPath, path);
					InnerDelete(originalTempPath);
				}
				else
				{
					InnerMove(tempPath, path);
				}
			}
			finally
			{
				Mutex.Release();
			}
		}

		/// <summary> Moves. </summary>
		/// <param name="source"> The source. </param>
		/// <param name="target"> Target for the. </param>
		public static void Move(string source, string target)
		{
			Mutex.Acquire();
			try
			{
				InnerMove(source, target);
			}
			finally
			{
				Mutex.Release();
			}
		}

		/// <summary> Inner move. </summary>
		/// <exception cref="Exception"> Thrown when an exception error condition occurs. </exception>
		/// <param name="source"> The source. </param>
		/// <param name="target"> Target for the. </param>
		private static void InnerMove(string source, string target)
		{
			// Retries these two HResults every 10 ms, with the 15 s timeout counted from the first
			// failure. Any failure that remains, lock-related or not, falls back to copy then
			// delete.
			try
			{
				Stopwatch pendingbackupstopwatch = null;
				while(true)
				{
					try
					{
						System.IO.File.Move(source, target);
						break;
					}
					catch(SystemException ex)
					{
						if(ex.HResult == unchecked((int)0x80070020) || ex.HResult == unchecked((int)0x80070005))
						{
							if(pendingbackupstopwatch == null)
							{
								pendingbackupstopwatch = Stopwatch.StartNew();
								Console.WriteLine("Failed to Move file '" + source + "' to '" + target + "' locked by: '" + FileUtil.DescribeWhoIsLocking(source) + "' and/or '" + FileUtil.DescribeWhoIsLocking(target) + "' retrying.");
							}
							else if(pendingbackupstopwatch.ElapsedMilliseconds > FileLockedRetryTimeout)
							{
								throw;
							}
							Thread.Sleep(10);
							continue;
						}
						throw;
					}
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine("Failed to move file while safe writing. Doing copy/delete action. file: " + source + " : " + target + " exception:" + ex);
				try
				{
					// File.Copy does not overwrite, so this throws if the target exists. It is not
					// atomic: source and target both exist until the delete.
					System.IO.File.Copy(source, target);
					InnerDelete(source);
				}
				catch(IOException ex2)
				{
					if(ex2.HResult == unchecked((int)0x80070020))
					{
						throw new IOException("Failed to Move file '" + source + "' to '" + target + "': " + ex2.Message + " Locked by: '" + FileUtil.DescribeWhoIsLocking(source) + "' and/or '" + FileUtil.DescribeWhoIsLocking(target) + "'", ex2);
					}
					throw new IOException("Failed to Move file '" + source + "' to '" + target + "': " + ex2.Message, ex2);
				}
				catch(Exception ex3)
				{
					throw new IOException("Failed to Move file '" + source + "' to '" + target + "': " + ex3.Message, ex3);
				}
			}
		}

		/// <summary> Deletes. </summary>
		/// <param name="file"> Full pathname of the file. </param>
		public static void Delete(string file)
		{
			Mutex.Acquire();
			try
			{
				InnerDelete(file);
			}
			finally
			{
				Mutex.Release();
			}
		}

		/// <summary> Inner delete. </summary>
		/// <exception cref="Exception"> Thrown when an exception error condition occurs. </exception>
		/// <param name="file"> Full pathname of the file. </param>
		private static void InnerDelete(string file)
		{
			try
			{
				try
				{
					Stopwatch pendingbackupstopwatch = null;
					while(true)
					{
						try
						{
							System.IO.File.Delete(file);
							break;
						}
						catch(SystemException ex)
						{
							if(ex.HResult == unchecked((int)0x80070020) || ex.HResult == unchecked((int)0x80070005))
							{
								if(pendingbackupstopwatch == null)
								{
									pendingbackupstopwatch = Stopwatch.StartNew();
									Console.WriteLine("Failed to Delete file '" + file + "' locked by: '" + FileUtil.DescribeWhoIsLocking(file) + "', retrying.");
								}
								else if(pendingbackupstopwatch.ElapsedMilliseconds > FileLockedRetryTimeout)
								{
									throw;
								}
								Thread.Sleep(10);
								continue;
							}
							throw;
						}
					}
				}
				catch(Exception ex)
				{
					Console.WriteLine("Failed to delete file while safe writing. Moving it aside. file: " + file + " exception:" + ex + " from " + Environment.StackTrace);
					var tempname = Environment.TickCount;

					// ReSharper disable once UseNameofExpression
					if(PathFacade.FileExists(file))
					{
						System.IO.File.Move(file, file + "." + IntegerStrings.ToString(tempname) + ".deleteme");
					}
				}
			}
			catch(IOException ex)
			{
				if(ex.HResult == unchecked((int)0x80070020))
				{
					throw new IOException("Failed to Delete file '" + file + "': " + ex.Message + " Locked by:" + FileUtil.DescribeWhoIsLocking(file), ex);
				}
				throw new IOException("Failed to Delete file '" + file + "': " + ex.Message, ex);
			}
			catch(Exception ex)
			{
				throw new IOException("Failed to Delete file '" + file + "': " + ex.Message, ex);
			}
		}

		/// <summary> Replaces. </summary>
		/// <exception cref="Exception"> Thrown when an exception error condition occurs. </exception>
		/// <param name="target"> Target for the. </param>
		/// <param name="source"> Source for the. </param>
		public static void Replace(string target, string source)
		{
			// This is a plain string comparison, so different spellings of one path are not
			// caught. Without this return, the file would be moved aside and then not found as
			// source.
			if(source == target)
			{
				return;
			}
			var originalTempPath = target + "old";
			Mutex.Acquire();
			try
			{
				if(PathFacade.FileExists(originalTempPath))
				{
					InnerDelete(originalTempPath);
				}
				// Throws before the target has been moved, so the target is untouched.
				if(!PathFacade.FileExists(source))
				{
					throw new Exception("Source file not found: " + source);
				}
				if(PathFacade.FileExists(target))
				{
					InnerMove(target, originalTempPath);
					InnerMove(source, target);
					InnerDelete(originalTempPath);
				}
				else
				{
					InnerMove(source, target);
				}
			}
			finally
			{
				Mutex.Release();
			}
		}

		/// <summary> Writes a text. </summary>
		/// <param name="path"> Full pathname of the file. </param>
		/// <param name="text"> The text. </param>
		/// <param name="encoding"> The encoding. </param>
		public static void WriteText(string path, string text, Encoding encoding = null)
		{
			// Encoding.UTF8 writes a byte order mark, which ReadText's UTF-8 reader skips.
			if(encoding == null)
			{
				encoding = Encoding.UTF8;
			}
			var tempPath = path + "new";
			var originalTempPath = path + "old";
			Mutex.Acquire();
			try
			{
				if(PathFacade.FileExists(tempPath))
				{
					InnerDelete(tempPath);
				}
				System.IO.File.WriteAllText(tempPath, text, encoding);
				if(PathFacade.FileExists(originalTempPath))
				{
					InnerDelete(originalTempPath);
				}

				// ReSharper disable once UseNameofExpression
				if(PathFacade.FileExists(path))
				{
					InnerMove(path, originalTempPath);
					InnerMove(tempPath, path);
					InnerDelete(originalTempPath);
				}
				else
				{
					InnerMove(tempPath, path);
				}
			}
			finally
			{
				Mutex.Release();
			}
		}

		/// <summary> Writes a bytes. </summary>
		/// <param name="path"> Full pathname of the file. </param>
		/// <param name="data"> Information describing the. </param>
		public static void WriteBytes(string path, byte[] data)
		{
			var tempPath = path + "new";
			var originalTempPath = path + "old";
			Mutex.Acquire();
			try
			{
				if(PathFacade.FileExists(tempPath))
				{
					InnerDelete(tempPath);
				}
				System.IO.File.WriteAllBytes(tempPath, data);
				if(PathFacade.FileExists(originalTempPath))
				{
					InnerDelete(originalTempPath);
				}
				if(PathFacade.FileExists(path))
				{
					InnerMove(path, originalTempPath);
					InnerMove(tempPath, path);
					InnerDelete(originalTempPath);
				}
				else
				{
					InnerMove(tempPath, path);
				}
			}
			finally
			{
				Mutex.Release();
			}
		}

		/// <summary> Reads a text. </summary>
		/// <param name="path"> Full pathname of the file. </param>
		/// <param name="required"> True to required. </param>
		/// <returns> The text. </returns>
		public static string ReadText(string path, bool required = true)
		{
			using(var memoryStream = ReadStream(path, required))
			{
				using(var reader = new StreamReader(memoryStream, Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
		}

		/// <summary> Reads a bytes. </summary>
		/// <param name="path"> Full pathname of the file. </param>
		/// <param name="required"> True to required. </param>
		/// <returns> The bytes. </returns>
		public static byte[] ReadBytes(string path, bool required)
		{
			using(var memoryStream = ReadStream(path, required))
			{
				return memoryStream.ReadAllBytes();
			}
		}

		/// <summary> Repair truncate or delete file. </summary>
		/// <param name="path"> Full pathname of the file. </param>
		public static void RepairTruncateOrDeleteFile(string path)
		{
			// Salvages a file damaged by a crash. It reads as many bytes as possible, and if fewer
			// than the reported length, it rewrites the file with that prefix and leaves a
			// ".truncated.deleteme" marker beside it. Example: a 10000-byte file that fails at
			// byte 8192 becomes 8192 bytes.
			Mutex.Acquire();
			try
			{
				if(!PathFacade.FileExists(path))
				{
					return;
				}
				MemoryStream resultstream;
				int actualread;
				int fileLength;
				int readtotal = 0;
				try
				{
					using(var diskStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1, FileOptions.SequentialScan)) // On disk 1 is 4192 bytes internal buffer anyway.
					{
						actualread = (int)diskStream.Length;
						fileLength = actualread;
						resultstream = new MemoryStream(actualread);
						resultstream.SetLength(actualread);
						var buffer = resultstream.GetBuffer();

						// Now try reading one byte at a time, on sector boundaries, to avoid io errros after writing crashes. This should reflect the end of the file stream file properly.
						try
						{
							// Reading one byte per call stops exactly at the last readable byte.
							// The error is logged and swallowed so the bytes read so far are kept.
							while(actualread > 0)
							{
								var justread = diskStream.Read(buffer, readtotal, 1);
								if(justread <= 0)
								{
									break;
								}
								readtotal += justread;
								actualread -= justread;
							}
						}
						catch(Exception ex)
						{
							Console.WriteLine(ex);
						}
					}
				}
				catch(IOException ex)
				{
					if(ex.HResult == unchecked((int)0x80070020))
					{
						throw new IOException("Failed to repair file '" + path + "': " + ex.Message + " Locked by: " + FileUtil.DescribeWhoIsLocking(path), ex);
					}
					throw;
				}

				// Resize the memory stream
				resultstream.Position = 0;
				// Cuts the stream from the reported length down to the bytes actually read.
				resultstream.SetLength(readtotal);
				if(readtotal != fileLength)
				{
					var tempname = Environment.TickCount;
					System.IO.File.Create(path + "." + IntegerStrings.ToString(tempname) + ".truncated.deleteme").Dispose();
					WriteStream(path, resultstream);
				}
			}
			finally
			{
				Mutex.Release();
			}
		}

		/// <summary> Delete directory and contents. </summary>
		/// <param name="path"> Full pathname of the file. </param>
		public static void DeleteDirectoryAndContents(string path)
		{
			Mutex.Acquire();
			try
			{
				if(!PathFacade.DirectoryExists(path))
				{
					return;
				}

				// One stopwatch spans the whole call, so every file and the final directory delete
				// share one 15 s budget.
				Stopwatch pendingbackupstopwatch = null;
				while(true)
				{
					// Re-enumerated on every pass, so files that appear meanwhile are deleted too.
					// The directory itself goes only when a pass finds none.
					var files = new Queue<string>(Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories));
					if(files.Count == 0)
					{
						try
						{
							Directory.Delete(path, true);
							return;
						}
						catch(SystemException ex)
						{
							if(ex.HResult == unchecked((int)0x80070020) || ex.HResult == unchecked((int)0x80070005) || ex.HResult == unchecked((int)0x80070091))
							{
								if(pendingbackupstopwatch == null)
								{
									pendingbackupstopwatch = Stopwatch.StartNew();
									Console.WriteLine("Failed to Delete directory '" + path + "' " + ex.Message);
								}
								else if(pendingbackupstopwatch.ElapsedMilliseconds > FileLockedRetryTimeout)
								{
									throw;
								}
								Thread.Sleep(10);
								continue;
							}
							throw;
						}
					}
					while(files.Count > 0)
					{
						// Dequeued only after success, so a locked file stays at the head and is
						// retried before any other.
						var file = files.Peek();
						try
						{
							System.IO.File.Delete(file);
							files.Dequeue();
						}
						catch(SystemException ex)
						{
							if(ex.HResult == unchecked((int)0x80070020) || ex.HResult == unchecked((int)0x80070005))
							{
								if(pendingbackupstopwatch == null)
								{
									pendingbackupstopwatch = Stopwatch.StartNew();
									Console.WriteLine("Failed to Delete file '" + file + "' locked by: '" + FileUtil.DescribeWhoIsLocking(file) + "', retrying.");
								}
								else if(pendingbackupstopwatch.ElapsedMilliseconds > FileLockedRetryTimeout)
								{
									throw new IOException("Failed to Delete directory, File '" + file + "': " + ex.Message + " Locked by:" + FileUtil.DescribeWhoIsLocking(file), ex);
								}
								Thread.Sleep(10);
								continue;
							}
							throw;
						}
					}
				}
			}
			finally
			{
				Mutex.Release();
			}
		}
		#endregion
	}
}
