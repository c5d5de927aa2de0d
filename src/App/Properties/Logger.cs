using System;
using System.IO;

namespace App.Properties
{
    /// <summary>
    /// The program's one log: Write and Log append a time-stamped line to RenmeLin.log beside the
    /// program; printOut writes the line to the console.
    /// </summary>
    static class Logger
    {
        private static readonly string logFile =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RenmeLin.log");

        private static readonly object fileLock = new object();

        public static void Write(string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(logFile, Stamp(message) + Environment.NewLine);
            }
        }

        public static void Log(string message)
        {
            Write(message);
        }

        public static void printOut(string message)
        {
            Console.WriteLine(Stamp(message));
        }

        private static string Stamp(string message)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
        }
    }
}
