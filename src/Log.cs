/*
 * Appends one line per call to Log.txt in the application's base folder. Each line holds the local
 * time as yyyy-MM-dd HH:mm:ss, a space, then the text. All three Add overloads go through Write,
 * whose lock keeps appends from several threads from interleaving.
 */
using System;
using System.IO;

namespace RalriLio.Logs
{
    /// <summary>
    /// Appends time-stamped lines to Log.txt beside the executable. Logging never throws.
    /// </summary>
    public static class Log
    {
        private static readonly object sync = new object();

        public static void Add(Exception ex)
        {
            Write(ex.ToString());
        }

        public static void Add(Exception ex, string message)
        {
            // The exception's ToString follows the message, so Add(ex, "Sync") writes "Sync: "
            // then the exception type, message and stack trace.
            Write(message + ": " + ex);
        }

        public static void Add(string message)
        {
            Write(message);
        }

        private static void Write(string text)
        {
            try
            {
                lock (sync)
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
