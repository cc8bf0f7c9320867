/*
 * Process-wide static logger. Its static constructor sets up a named global mutex and opens a
 * timestamped output log under "crashlogs". Plain lines go to the console (unless suppressed) and
 * to the log file, and they are also added to an in-memory history of at most 500 entries, changed
 * only under the mutex. Critical exceptions are filtered, printed and written out as binary
 * ".crash" files, up to 20 per process, each with the context strings and the history. WriteLogs
 * dumps that history to a ".log" file on demand. Both dumps are built in memory and then handed to
 * AtomicFile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;

namespace Lansatia.Base
{
	public sealed class Logger
	{
		/// <summary>
		/// The handler can rewrite both the message and the exception by ref before logging. It is
		/// called only for OutOfMemoryException.
		/// </summary>
		public delegate void OutOfMemoryExceptionHandlerDelegate(ref string message, ref Exception e);

		public static bool WriteCriticalExceptionsToFile;

		public static bool SuppressConsoleWrite;

		private static readonly GlobalMutex Mutex;

		/// <summary>
		/// This counts the crash files written. Once it reaches 20, LogCriticalException does
		/// nothing at all, not even writing to the console or the log file.
		/// </summary>
		private static int _limiter;

		private static readonly Queue<string> _history;

		/// <summary>
		/// Each append adds ";" plus the descriptor, so appending "a" and then "b" to the initial
		/// "" gives ";a;b". The mod context works the same way. The options and server strings are
		/// replaced instead.
		/// </summary>
		private static string _contextDescriptor;

		private static string _currentModContext;

		private static string _optionsString;

		private static string _serverWorldDesciptor;

		public static OutOfMemoryExceptionHandlerDelegate OutOfMemoryExceptionHandler;

		public static void AppendContextDescriptor(string descriptor)
		{
			_contextDescriptor = _contextDescriptor + ";" + descriptor;
			LogFileWriter.WriteLine("AppendContextDescriptor: " + descriptor);
		}

		public static void ChangeModContextDesciptor(string modDescriptor)
		{
			_currentModContext = _currentModContext + ";" + modDescriptor;
			LogFileWriter.WriteLine("ChangeModContextDesciptor: " + modDescriptor);
		}

		public static void SetOptionsString(string options)
		{
			_optionsString = options;
			LogFileWriter.WriteLine("SetOptionsString: " + options);
		}

		public static void SetServerWorldDescriptor(string server)
		{
			_serverWorldDesciptor = server;
			LogFileWriter.WriteLine("SetServerWorldDescriptor: " + server);
		}

		/// <summary>
		/// The strings start empty so the dumps never write null. File names use the
		/// invariant-culture UTC stamp yyyyMMdd_HHmm_ssfff, which resolves to the millisecond.
		/// </summary>
		static Logger()
		{
			WriteCriticalExceptionsToFile = true;
			SuppressConsoleWrite = false;
			_history = new Queue<string>();
			_contextDescriptor = "";
			_currentModContext = "";
			_optionsString = "";
			_serverWorldDesciptor = "";
			OutOfMemoryExceptionHandler = null;
			try
			{
				Mutex = new GlobalMutex("Global\\Lansatia_110452E5-439E-4A4B-B263-B7A78F46E3A8");
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Failed to setup logging system, is another copy of Dornenor running on another user account ?");
				Console.Error.WriteLine(e);
				// If the named mutex can't be created, a GlobalMutex(null) is used so that the
				// later Acquire and Release calls still have an object.
				Mutex = new GlobalMutex(null);
			}
			DateTime utcNow = DateTime.UtcNow;
			string fullPath = PathFacade.GetFullPath("crashlogs");
			PathFacade.CreateDirectory(fullPath);
			string filePath = fullPath + PathFacade.DirectorySeparatorChar + "output_" + utcNow.ToString("yyyyMMdd_HHmm_ssfff", CultureInfo.InvariantCulture) + ".log";
			LogFileWriter.Setup(filePath);
		}

		public static void WriteLogs()
		{
			// Any failure, including an IO error, is swallowed, so calling this never throws.
			try
			{
				Mutex.Acquire();
				try
				{
					DateTime utcNow = DateTime.UtcNow;
					string fullPath = PathFacade.GetFullPath("crashlogs");
					PathFacade.CreateDirectory(fullPath);
					string file = fullPath + PathFacade.DirectorySeparatorChar + utcNow.ToString("yyyyMMdd_HHmm_ssfff", CultureInfo.InvariantCulture) + ".log";
					using (MemoryStream memoryStream = new MemoryStream())
					{
						// Format tag for the reader; the context, server and options slots are always
						// written, an empty string where unset, so the reader finds each in its place.
						memoryStream.WriteString("pbcl1h");
						if (!string.IsNullOrEmpty(_contextDescriptor))
						{
							memoryStream.WriteString(_contextDescriptor);
						}
						else
						{
							memoryStream.WriteString("");
						}
						if (!string.IsNullOrEmpty(_serverWorldDesciptor))
						{
							memoryStream.WriteString(_serverWorldDesciptor);
						}
						else
						{
							memoryStream.WriteString("");
						}
						if (!string.IsNullOrEmpty(_optionsString))
						{
							memoryStream.WriteString(_optionsString);
						}
						else
						{
							memoryStream.WriteString("");
						}
						memoryStream.WriteInt(_history.Count);
						Queue<string>.Enumerator enumerator = _history.GetEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								string entry = enumerator.Current;
								memoryStream.WriteString(entry);
							}
						}
						finally
						{
							enumerator.Dispose();
						}
						// The stream is rewound so AtomicFile reads it from the start.
						memoryStream.Seek(0L, SeekOrigin.Begin);
						AtomicFile.WriteStream(file, memoryStream);
					}
					Thread.Sleep(2);
				}
				finally
				{
					Mutex.Release();
				}
				LogFileWriter.Flush();
			}
			catch
			{
			}
		}

		public static void LogCriticalException(string message, Exception e)
		{
			try
			{
				// Exceptions thrown by the handler are ignored, and logging goes on with whatever
				// message and exception are then set.
				if (e is OutOfMemoryException && OutOfMemoryExceptionHandler != null)
				{
					OutOfMemoryExceptionHandler(ref message, ref e);
				}
			}
			catch
			{
			}
			if (WriteCriticalExceptionsToFile && _limiter < 20)
			{
				// Exceptions whose message contains one of these fragments are dropped entirely.
				// They are not printed, logged, counted or added to the history.
				if (e.Message.Contains("Unknown accessory: mods."))
				{
					return;
				}
				if (e.Message.Contains("Unknown accessory: dornenor.zaillehs."))
				{
					return;
				}
				if (e.Message.Contains("Unknown tile code:"))
				{
					return;
				}
				if (e.Message.Contains("Unknown recipe:"))
				{
					return;
				}
				if (e.Message.Contains("Unknown species: mods."))
				{
					return;
				}
				if (e.Message.Contains("Unknown species: mods."))
				{
					return;
				}
				if (e.Message.Contains("Unknown plant: mods."))
				{
					return;
				}
				if (e.Message.Contains("No totem configuration found for code: mods."))
				{
					return;
				}
				if (e.Message.Contains("dornenor.crafting.recipes.MakeSugar1"))
				{
					return;
				}
				CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
				CultureInfo currentUICulture = Thread.CurrentThread.CurrentUICulture;
				// The culture is switched to invariant so that the exception text and the numbers
				// are formatted the same on every machine. It is restored at the end.
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
				string exceptionText;
				try
				{
					exceptionText = e.ToString();
				}
				catch
				{
					exceptionText = e.Message;
				}
				AccessViolationException accessViolation = e as AccessViolationException;
				if (accessViolation != null)
				{
					try
					{
						// These private fields are read by reflection. If any lookup or cast
						// fails, the catch leaves the message unchanged. Otherwise the message
						// gains the two addresses as 16 hex digits and the access type.
						FieldInfo ipField = typeof(AccessViolationException).GetField("_ip", BindingFlags.Instance | BindingFlags.NonPublic);
						FieldInfo targetField = typeof(AccessViolationException).GetField("_target", BindingFlags.Instance | BindingFlags.NonPublic);
						FieldInfo accessTypeField = typeof(AccessViolationException).GetField("_accessType", BindingFlags.Instance | BindingFlags.NonPublic);
						IntPtr ip = (IntPtr)ipField.GetValue(accessViolation);
						IntPtr target = (IntPtr)targetField.GetValue(accessViolation);
						int accessType = (int)accessTypeField.GetValue(accessViolation);
						message = string.Concat(new object[]
						{
							message,
							" ip: 0x",
							ip.ToString("x16"),
							" target: 0x",
							target.ToString("x16"),
							" accessType:",
							accessType
						});
					}
					catch
					{
					}
				}
				DateTime utcNow = DateTime.UtcNow;
				if (!SuppressConsoleWrite)
				{
					ConsoleWriter.Flush();
					Console.Out.Flush();
					Console.Error.Flush();
					Console.Error.Write(message);
					Console.Error.Write(": ");
					Console.Error.Write(exceptionText);
					Console.Error.Flush();
				}
				LogFileWriter.Write(message);
				LogFileWriter.Write(": ");
				LogFileWriter.Write(exceptionText);
				LogFileWriter.WriteLine("");
				try
				{
					Mutex.Acquire();
					try
					{
						// This is checked again under the mutex because another thread may have
						// taken the last slot after the unlocked check.
						if (_limiter < 20)
						{
							_limiter++;
							string fullPath = PathFacade.GetFullPath("crashlogs");
							PathFacade.CreateDirectory(fullPath);
							string crashFile = fullPath + PathFacade.DirectorySeparatorChar + utcNow.ToString("yyyyMMdd_HHmm_ssfff", CultureInfo.InvariantCulture) + ".crash";
							using (MemoryStream memoryStream = new MemoryStream())
							{
								// The reader depends on a fixed order of fields. Fields that can't
								// be read are written as "null" or "", never skipped.
								memoryStream.WriteString("pbcl1lce6");
								memoryStream.WriteString(_contextDescriptor ?? "");
								memoryStream.WriteString(_serverWorldDesciptor ?? "");
								memoryStream.WriteString(_currentModContext ?? "");
								memoryStream.WriteString(message);
								string typeName = null;
								try
								{
									typeName = e.GetType().FullName;
								}
								catch
								{
								}
								memoryStream.WriteString(typeName ?? "null");
								memoryStream.WriteString(e.Message);
								string stackTrace = null;
								try
								{
									stackTrace = e.StackTrace;
								}
								catch
								{
								}
								memoryStream.WriteString(stackTrace ?? "null");
								memoryStream.WriteString(exceptionText);
								if (e.InnerException != null)
								{
									string innerText;
									try
									{
										innerText = e.InnerException.ToString();
									}
									catch
									{
										innerText = e.InnerException.Message;
									}
									memoryStream.WriteString(innerText);
								}
								else
								{
									memoryStream.WriteString("");
								}
								memoryStream.WriteString("");
								memoryStream.WriteInt(_history.Count);
								Queue<string>.Enumerator enumerator = _history.GetEnumerator();
								try
								{
									while (enumerator.MoveNext())
									{
										string entry = enumerator.Current;
										memoryStream.WriteString(entry);
									}
								}
								finally
								{
									enumerator.Dispose();
								}
								memoryStream.Seek(0L, SeekOrigin.Begin);
								AtomicFile.WriteStream(crashFile, memoryStream);
							}
							// This spins until the UTC clock changes, so the next crash file gets
							// a different millisecond stamp and doesn't overwrite this one.
							while (utcNow == DateTime.UtcNow)
							{
								Thread.Yield();
							}
						}
						// The history is updated after the dump, so a crash file holds the history
						// from before this exception. These entries are still added when the inner
						// limit check fails.
						AddHistory(message);
						AddHistory(exceptionText);
					}
					finally
					{
						Mutex.Release();
					}
				}
				catch
				{
				}
				Thread.CurrentThread.CurrentCulture = currentCulture;
				Thread.CurrentThread.CurrentUICulture = currentUICulture;
			}
		}

		/// <summary>
		/// The caller must hold Mutex. Once a 501st entry is added, the oldest one is dropped, so
		/// at most 500 entries are kept.
		/// </summary>
		private static void AddHistory(string msg)
		{
			_history.Enqueue(msg);
			if (_history.Count > 500)
			{
				_history.Dequeue();
			}
		}

		public static void WriteLine(string message)
		{
			if (!SuppressConsoleWrite)
			{
				ConsoleWriter.WriteLine(message);
			}
			LogFileWriter.WriteLine(message);
			Mutex.Acquire();
			try
			{
				AddHistory(message);
			}
			finally
			{
				Mutex.Release();
			}
		}

		public static void LogLineSilently(string message)
		{
			LogFileWriter.WriteLine(message);
			Mutex.Acquire();
			try
			{
				AddHistory(message);
			}
			finally
			{
				Mutex.Release();
			}
		}

		public static void LogException(Exception exception)
		{
			LogCriticalException("", exception);
		}

		public static void LogException(string message, Exception exception)
		{
			LogCriticalException(message, exception);
		}

		/// <summary>
		/// This goes through WriteLine, so the keyword filter, the crash file and the 20-file limit
		/// don't apply.
		/// </summary>
		public static void LogUnimportantException(string message, Exception exception)
		{
			WriteLine(message + ": " + exception);
		}
	}
}
