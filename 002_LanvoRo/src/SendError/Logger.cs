/*
 * Writes the Revit add-in's errors to its log folder: one file a day, Log_yyyy-MM-dd.txt, each error
 * appended with its time, the caller's notes and the full exception text. Logging never throws, so
 * a caller's error handling cannot fail on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace LanvoRo.SendError
{
    public static class Logger
    {
        /// <summary>
        /// Appends ex to today's file in logDir, creating the folder when it is missing. Empty
        /// notes are left out of the entry.
        /// </summary>
        public static void LogError(Exception ex, string logDir, string context = "", string note = "")
        {
            try
            {
                Directory.CreateDirectory(logDir);
                DateTime now = DateTime.Now;
                var entry = new StringBuilder();
                entry.AppendLine($"[{now:yyyy-MM-dd HH:mm:ss}]");
                if (!string.IsNullOrEmpty(context)) entry.AppendLine(context);
                if (!string.IsNullOrEmpty(note)) entry.AppendLine(note);
                entry.AppendLine(ex.ToString());
                entry.AppendLine();
                File.AppendAllText(Path.Combine(logDir, $"Log_{now:yyyy-MM-dd}.txt"), entry.ToString());
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
        }
    }
}
