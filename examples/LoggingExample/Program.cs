using System;
using System.IO;
using CALBETOR.Utilities.IO.Logging;

namespace CALBETOR.Examples
{
    /// <summary>
    /// Logs a few entries through a GenericLogger and a LogDaemon to the console and to a CSV file.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string logFile = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "logging-example.csv");

            var daemon = new LogDaemon();
            daemon.AddLogTarget(new ConsoleLogTarget());
            daemon.AddLogTarget(new TextFileLogTarget(logFile));

            var logger = new GenericLogger(daemon) { Group = "Example", Module = "Main" };
            logger.Info("Started with {0} argument(s)", args.Length);
            logger.Warning("Disk is {0}% full", 91);
            logger.Error(new IOException("device not ready"), "Read failed: ");

            Console.WriteLine("Entries written to {0}", logFile);
        }
    }
}
