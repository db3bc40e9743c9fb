/*
 * Writes details of an exception to errors.txt in the executable's folder, together with the
 * current time and the exception's full text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Blur
{
    public static class ErrorLog
    {
        private static string LogLocation
        {
            get
            {
                // The path is built by concatenating the folder and a backslash, so it follows
                // Windows path separators.
                return System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\errors.txt";
            }
        }

        public static void LogCrash(Exception e)
        {
            // This StreamWriter constructor overwrites an existing file, so only the latest crash
            // is kept.
            using (StreamWriter writer = new StreamWriter(LogLocation))
            {
                writer.WriteLine(String.Format("Application crashed at {0}. Stack trace:", DateTime.Now));
                writer.WriteLine(e.ToString());
            }
        }
    }
}
