/*
 * Sets up log4net logging for the app. It tries an XML config file first and, if that fails, falls
 * back to a built-in rolling log file. Configure builds both paths from the common application
 * data folder plus a subfolder name stored in the app's Properties, then hands them to
 * ConfigureFromXmlOrDefaults. Both paths configure the repository that LogManager.GetRepository
 * returns, cast to Hierarchy.
 */
using System;
using System.IO;
using System.Windows;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace CALBETOR.Integration.App
{
    public class LoggingConfigurator
    {
        public static bool Configure()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The "ProgramDataDirectory" property must be set before this runs. If it is missing
            // or not a string it reads as null, and Path.Combine then throws
            // ArgumentNullException.
            string programDataDirectory = Application.Current.Properties["ProgramDataDirectory"] as string;

            string xmlFilePath = Path.Combine(folder, programDataDirectory, c_DefaultConfigFileName);
            string logFilePath = Path.Combine(folder, programDataDirectory, c_DefaultLogFileName);

            return ConfigureFromXmlOrDefaults(xmlFilePath, logFilePath);
        }

        /// <summary>
        /// Adds one size-based rolling file appender to the root logger and sets the root level to
        /// Info. It marks the hierarchy as configured, so it returns true.
        /// </summary>
        public static bool ConfigureFromDefaults(string logFilePath)
        {
            Hierarchy hierarchy = LogManager.GetRepository() as Hierarchy;

            // Setup pattern layout
            PatternLayout layout = new PatternLayout(c_DefaultLayoutPattern);
            // log4net applies the set properties only when ActivateOptions is called, so each
            // component is fully set before activation.
            layout.ActivateOptions();

            // Setup rolling file appender (autoflush)
            RollingFileAppender rollingAppender = new RollingFileAppender();
            // Set options
            rollingAppender.AppendToFile = true;
            rollingAppender.File = logFilePath;
            rollingAppender.Layout = layout;
            rollingAppender.MaxFileSize = c_DefaultMaxLogSize;
            // With a 10 MiB limit and one backup, at most two files exist: the live log and one
            // rolled copy. The older copy is dropped on the next roll.
            rollingAppender.MaxSizeRollBackups = c_DefaultMaxRollBackups;
            // Rolled files keep the .log extension at the end, for example icd.1.log rather than
            // icd.log.1.
            rollingAppender.PreserveLogFileNameExtension = true;
            rollingAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
            // Writes always go to the same file name, and rolled copies get the numeric suffix.
            rollingAppender.StaticLogFileName = true;
            // Activate options
            rollingAppender.ActivateOptions();

            // Add to hierarchy root
            hierarchy.Root.AddAppender(rollingAppender);

            // Set global default log level
            hierarchy.Root.Level = s_DefaultLogLevel;

            // Mark Hierarchy as CONFIGURED if not already
            hierarchy.Configured = true;

            return hierarchy.Configured;
        }

        /// <summary>
        /// Returns false when the file does not exist, when loading throws, or when the hierarchy
        /// is still not marked configured afterwards. ConfigureAndWatch also watches the file, so
        /// later edits to it reload the settings.
        /// </summary>
        public static bool ConfigureFromXml(string configFilePath)
        {
            if (!File.Exists(configFilePath))
            {
                return false;
            }

            Hierarchy hierarchy = LogManager.GetRepository() as Hierarchy;

            try
            {
                FileInfo configFile = new FileInfo(configFilePath);
                if (configFile == null)
                {
                    return false;
                }

                XmlConfigurator.ConfigureAndWatch(configFile);

                // Configure() throws all sorts of exceptions on parsing error
                if (!hierarchy.Configured)
                {
                    return false;
                }
            }
            catch
            {
                // Any exception is swallowed so the caller can fall back to the default
                // configuration.
                return false; // but continue
            }

            return true;
        }

        public static bool ConfigureFromXmlOrDefaults(string configFilePath, string logFilePath)
        {
            // The || operator short-circuits, so the defaults are applied only when the XML
            // attempt returns false. This means the two setups are never stacked.
            return ConfigureFromXml(configFilePath) || ConfigureFromDefaults(logFilePath);
        }

        private const string c_DefaultConfigFileName = "logging.config";
        private const string c_DefaultLayoutPattern = @"%date %-5level - %message%newline";
        private const string c_DefaultLogFileName = "icd.log";

        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes.
        /// </summary>
        private const long c_DefaultMaxLogSize = 10 * 1024 * 1024; // 10 MiB
        private const int c_DefaultMaxRollBackups = 1; // aka backup up to 1 old log file

        private static readonly Level s_DefaultLogLevel = Level.Info;
    }
}
