/*
 * Finds which processes hold a file open by asking the Windows Restart Manager, and turns that
 * into text for error messages. WhoIsLocking opens a Restart Manager session, registers the single
 * path, fetches the process list into a growing buffer and maps each entry to a Process.
 * DescribeWhoIsLocking formats that list and turns failures into bracketed text.
 * AnnotateInUseIOException wraps an IOException with that text when its HResult matches the fixed
 * code that IsFileInUseException also tests. The nested structs and enum mirror the native layouts
 * that RmGetList fills.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Lansatia.Base
{
    public static class FileUtil
    {
        /// <summary>
        /// Passed as the starting value of the reboot-reasons output of RmGetList.
        /// </summary>
        private const int RmRebootReasonNone = 0;
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;

        /// <summary>
        /// Unicode marshalling passes the string arrays as wide-character paths; null arrays with
        /// zero counts register no applications or services.
        /// </summary>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle,
                                                      uint nFiles,
                                                      string[] rgsFilenames,
                                                      uint nApplications,
                                                      [In] RM_UNIQUE_PROCESS[] rgApplications,
                                                      uint nServices,
                                                      string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
                                            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);


        /// <summary>
        /// Returns the running processes that the Restart Manager reports as using path; it throws
        /// on any session, registration or listing failure, and returns an empty list off Windows.
        /// </summary>
        public static List<Process> WhoIsLocking(string path)
        {
            // The Restart Manager is Windows-only: elsewhere no locker can be named.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return new List<Process>();
            uint handle;
            // Each call uses a fresh random session key, so concurrent calls never share a
            // session.
            string key = Guid.NewGuid().ToString();
            List<Process> processes;

            int res = RmStartSession(out handle, 0, key);
            // No session was opened, so there is nothing to end; this throw happens before the try
            // whose finally calls RmEndSession.
            if (res != 0)
            {
                throw new Exception("Unable to determine file locker.");
            }

            try
            {
                uint pnProcInfoNeeded = 0,
                     pnProcInfo,
                     lpdwRebootReasons = RmRebootReasonNone;

                string[] resources = { path };

                res = RmRegisterResources(handle, (uint) resources.Length, resources, 0, null, 0, null);

                if (res != 0)
                    throw new Exception("Unable to determine file locker.");

                RM_PROCESS_INFO[] processInfo;
                do
                {
                    // Each pass sizes the buffer to the last reported need plus 16 spare entries,
                    // since the locker count can grow between calls. Example: with 20 lockers the
                    // first call gets 16 slots and returns 234 with a need of 20, then the second
                    // call gets 36 slots and succeeds.
                    pnProcInfo = pnProcInfoNeeded + 16;
                    processInfo = new RM_PROCESS_INFO[pnProcInfo];
                    res = RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, processInfo, ref lpdwRebootReasons);
                } while (res == 234);

                // Result 5 gets its own message; any other nonzero result is reported with its
                // code.
                if (res == 5)
                    throw new Exception(
                        "Could not list processes locking resource. Access denied or resource is a directory.");
                if (res != 0)
                    throw new Exception("Could not list processes locking resource. Failed to get size of result. (res: " +
                                        res + ")");

                // After a successful RmGetList, pnProcInfo holds the number of entries actually
                // filled, not the buffer length.
                processes = new List<Process>((int) pnProcInfo);
                // Enumerate all of the results and add them to the 
                // list to be returned
                for (int i = 0; i < pnProcInfo; i++)
                {
                    try
                    {
                        // GetProcessById throws ArgumentException when the process has exited
                        // since the list was taken; such entries are dropped, so the list can be
                        // shorter than pnProcInfo.
                        processes.Add(Process.GetProcessById(processInfo[i].Process.dwProcessId));
                    }
                    catch (ArgumentException)
                    {
                        // catch the error -- in case the process is no longer running
                    }
                }
            }
            finally
            {
                // Ends the session on every path once it has started, including the throws above.
                RmEndSession(handle);
            }

            return processes;
        }

        /// <summary>
        /// Produces text such as "name(1234), other(567)". An exception becomes "&lt;message&gt;",
        /// and an empty list, which includes every non-Windows call, becomes "&lt;unknown&gt;".
        /// </summary>
        public static string DescribeWhoIsLocking(string file)
        {
            var sb = new StringBuilder();
            try
            {
                foreach (var pr in WhoIsLocking(file))
                {
                    if (sb.Length != 0)
                        sb.Append(", ");

                    sb.Append(pr.ProcessName + "(" + pr.Id + ")");
                }
            }
            catch (Exception exception)
            {
                return "<" + exception.Message + ">";
            }

            if (sb.Length == 0)
                return "<unknown>";

            return sb.ToString();
        }

        /// <summary>
        /// True only for an IOException whose HResult equals the same fixed code that
        /// AnnotateInUseIOException checks; any other exception type, or null, gives false.
        /// </summary>
        public static bool IsFileInUseException(Exception e)
        {
            var ioe = e as System.IO.IOException;
            if (ioe == null)
                return false;
            return ioe.HResult == -2147024864;
        }

        /// <summary>
        /// When ex carries the in-use code, returns a new IOException that names the lockers and
        /// keeps ex as its inner exception; otherwise returns ex unchanged. Building the message
        /// runs a Restart Manager query.
        /// </summary>
        public static System.IO.IOException AnnotateInUseIOException(string file, System.IO.IOException ex)
        {
            if (ex.HResult == -2147024864)
                return new System.IO.IOException("File '" + file + "' in use by: " + DescribeWhoIsLocking(file), ex);

            return ex;
        }

        #region Native code
        enum RM_APP_TYPE
        {
            RmUnknownApp = 0,
            RmMainWindow = 1,
            RmOtherWindow = 2,
            RmService = 3,
            RmExplorer = 4,
            RmConsole = 5,
            RmCritical = 1000
        }

        /// <summary>
        /// Sequential layout keeps the field order identical to the native struct, so arrays of
        /// RM_PROCESS_INFO can be filled in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RM_UNIQUE_PROCESS
        {
            public readonly int dwProcessId;
            public readonly System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;

            /// <summary>
            /// Fixed-size inline character buffers, because the native struct stores its names
            /// inline rather than as pointers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public readonly string strAppName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public readonly string strServiceShortName;

            public readonly RM_APP_TYPE ApplicationType;
            public readonly uint AppStatus;
            public readonly uint TSSessionId;

            /// <summary>
            /// Marshalled as a four-byte Win32 BOOL rather than a one-byte value, so the struct
            /// size matches the native one.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public readonly bool bRestartable;
        }
        #endregion
    }
}
