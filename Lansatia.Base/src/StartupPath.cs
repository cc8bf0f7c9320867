/*
 * Moves the process working directory to one derived from the application's base directory and
 * remembers the old directory so it can be put back later. Two static fields, shared by both
 * methods, record whether a change was made and what to restore.
 */
using System;

namespace Lansatia.Base
{
    /// <summary>
    ///     Attemps to restore the correct current working directory if any other external
    ///     method messed with it. This is, sadly, a bug in Uniwin where it assumes the current working
    ///     directory is the same as the executable.
    /// </summary>
    public class StartupPath
    {
        private static bool _setup;
        private static string _originalCurrentDirectory;


        public static void SetupCurrentPath()
        {
            // _setup is set only after an actual change, so a repeated call throws only once the
            // directory has really been moved.
            if (_setup)
            {
                throw new Exception("Current path already set.");
            }

            try
            {
                var applicationTrueCwd = PathFacade.GetFullPath(PathFacade.GetCurrentDirectory());
                var writeCorrectedCwd =
                    PathFacade.GetFullPath(PathFacade.GetDirectoryName(PathFacade.Combine(applicationTrueCwd, AppDomain.CurrentDomain.BaseDirectory)));

                // This is a plain string comparison; when the paths already match, nothing
                // changes, _setup stays false and RestoreCurrentPath does nothing.
                if (writeCorrectedCwd != applicationTrueCwd)
                {
                    Console.WriteLine("Current directory doesn't match executable directory, changing.");
                    Console.WriteLine("Old current: " + applicationTrueCwd);
                    Console.WriteLine("New current: " + writeCorrectedCwd);
                    _originalCurrentDirectory = applicationTrueCwd;
                    PathFacade.DirectorySetCurrentDirectory(writeCorrectedCwd);
                    _setup = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, leaving _setup false.
                Console.WriteLine("Failed to update current directory: " + ex.Message);
            }
        }

        public static void RestoreCurrentPath()
        {
            if (!_setup)
            {
                return;
            }

            try
            {
                PathFacade.DirectorySetCurrentDirectory(_originalCurrentDirectory);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to restore current directory: " + ex.Message);
            }

            // Cleared even when restoring failed, so a second call does not retry and
            // SetupCurrentPath may run again.
            _setup = false;
        }
    }
}
