/*
 * Static error and message logging shared across the assembly. LoggingEnabled and LogPath are
 * mutable static fields, so any caller can turn logging on or redirect it. Messages append one
 * timestamped line to the log file, and the path falls back to a file in the temp folder when it
 * is unset. Errors go to a message box instead of the file whenever debug mode is on or the caller
 * marks them as essential to the GUI.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

namespace BrateVia.Helpers
{
    static class LogHelper
    {
        /// <summary>
        /// Off by default, so neither method writes to the file until this is set to true.
        /// </summary>
        internal static bool LoggingEnabled = false;
        internal static string LogPath = "";
       
        #region Public Methods

        internal static void LogMessage(string Message)
        {
            try
            {
                if (LoggingEnabled)
                {
                    // The path is filled in on first use and kept, so later calls reuse it unless
                    // a caller changes LogPath.
                    if (string.IsNullOrEmpty(LogPath))
                    {
                        LogPath = (Path.GetTempPath() + "SYSPROWebViewLog.txt");
                    }

                    // Each call appends one line, stamped on a 24-hour clock.
                    File.AppendAllLines(LogPath, new List<String>() { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffzzz") + "   MESSAGE   " + Message });
                }
            }
            catch (Exception ne)
            {
                //Do nothing, unable to log
            }
        }

        /// <summary>
        /// An empty or null message is ignored. Showing the message box takes priority, so in debug
        /// mode errors are displayed but never written to the file. With the default Container, the
        /// title reads "Error in ".
        /// </summary>
        internal static void HandleUnexpectedError(string MessageFromError, string Container = "", bool IsGuiEssential = false)
        {
            if (!string.IsNullOrEmpty(MessageFromError))
            {
                if (SharedHelpers.DebugMode || IsGuiEssential)
                {
                    MessageBox.Show(MessageFromError, "Error in " + Container, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (LoggingEnabled)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(LogPath))
                            LogPath = (Path.GetTempPath() + "SYSPROWebViewLog.txt");

                        File.AppendAllLines(LogPath, new List<String>() { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffzzz") + "   ERROR      " + Container + "   " + MessageFromError });                         
                    }
                    catch (Exception ne)
                    {
                        //Do nothing, unable to log
                    }
                }
            }
        }

        #endregion

    }
}
