using System;
using System.IO;

namespace ModInstallerData
{
    /// <summary>
    /// The program's log: timestamped lines appended to ModInstaller.log beside the program.
    /// </summary>
    public static class Logging
    {
        /// <summary>Full path of the log file; "" while no log file could be opened.</summary>
        public static string logName = "";

        private static readonly object logLock = new object();

        /// <summary>Appends a line to the log; with <paramref name="console"/> it is printed to the console too.</summary>
        public static void Write(string text, bool console = true)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text;
            lock (logLock)
            {
                // a log file that went away is opened anew once
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    try
                    {
                        if (logName == "")
                        {
                            string dir = string.IsNullOrEmpty(SharedFunctions.BaseDir) ? AppContext.BaseDirectory : SharedFunctions.BaseDir;
                            string file = Path.Combine(dir, "ModInstaller.log");
                            File.AppendAllText(file, "");
                            logName = file;
                        }
                        File.AppendAllText(logName, line + Environment.NewLine);
                        break;
                    }
                    catch (Exception)
                    {
                        logName = "";
                    }
                }
            }
            if (console)
            {
                Console.WriteLine(line);
            }
        }
    }
}
