/*
 * Gives the process a console window, sends Console output and error text to it, and hides or
 * shows that window through Win32 calls. AllocateConsole creates the console and opens its output
 * buffer directly. HideConsole and ShowConsole act on whatever console window the process
 * currently has, and return early on platforms other than Windows NT.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Lansatia.Base.Logging
{
	public class ConsoleHandler
	{
		[DllImport("kernel32.dll", EntryPoint = "AllocConsole", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		private static extern int AllocConsole();
		[DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true)]
		private static extern IntPtr CreateFile(string lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode, UInt32 lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, UInt32 hTemplateFile);

		private const UInt32 GENERIC_WRITE = 0x40000000;
		private const UInt32 FILE_SHARE_WRITE = 0x00000002;
		private const UInt32 OPEN_EXISTING = 0x00000003;

		[DllImport("kernel32.dll", EntryPoint = "GetConsoleWindow")]
		private static extern IntPtr GetConsoleWindow();

		[DllImport("user32.dll", EntryPoint = "ShowWindow")]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		private const int SW_HIDE = 0;
		private const int SW_SHOW = 5;

		public static void AllocateConsole()
		{
			AllocConsole();
			// CONOUT$ opens the output buffer of the console just allocated, apart from whatever
			// handle standard output held before.
			var rawHandle = CreateFile("CONOUT$", GENERIC_WRITE, FILE_SHARE_WRITE, 0, OPEN_EXISTING, 0, 0);
			// Passing true makes the SafeFileHandle own the raw handle and close it when released.
			var handle = new SafeFileHandle(rawHandle, true);

            var fileStream = new FileStream(handle, FileAccess.Write);
            var standardOutput = new StreamWriter(fileStream, Console.OutputEncoding);
			standardOutput.AutoFlush = true;
			Console.SetOut(TextWriter.Synchronized(standardOutput));

			// The error writer shares the same FileStream. AutoFlush on both writers pushes each
			// write through at once, so output and error text reach the console in the order
			// written.
			var errorOutput = new StreamWriter(fileStream, Console.OutputEncoding);
			errorOutput.AutoFlush = true;
			Console.SetError(TextWriter.Synchronized(errorOutput));
		}

		public static void HideConsole()
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return;
			var hWnd = GetConsoleWindow();
			ShowWindow(hWnd, SW_HIDE);
		}

		public static void ShowConsole()
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return;
			var hWnd = GetConsoleWindow();
			ShowWindow(hWnd, SW_SHOW);
		}
	}
}
