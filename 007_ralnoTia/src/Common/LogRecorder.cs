/*
 * WriteLog serialises writers on one lock, creates the logs folder on each call if it is absent,
 * and prefixes every line with the local time as HH:mm:ss.
 */
using System;
using System.IO;

namespace ralnoTia.Common
{
    /// <summary>
    /// Appends lines to logs/yyyyMMdd.log beside the program.
    /// </summary>
    public static class LogRecorder
    {
        private static object lockme = new object();

        public static void WriteLog(string message)
        {
            lock (lockme)
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                // CreateDirectory does nothing when the folder already exists, so no check is
                // needed before it.
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), DateTime.Now.ToString("HH:mm:ss ") + message + Environment.NewLine);
            }
        }
    }
}
