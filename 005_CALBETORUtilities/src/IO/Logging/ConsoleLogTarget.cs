using System;

using CALBETOR.Utilities.IO.Console;

namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// A log target that writes log entries to the Console.
    /// </summary>
    public class ConsoleLogTarget : BaseLogTarget
    {
        #region Properties
        /// <summary>
        /// Gets or sets whether the log output be to different colors according to whatever 
        /// SetCategoryColors was set to.  Default is true.
        /// </summary>
        public bool UseCategoryColors { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a new ConsoleLogTarget object.
        /// </summary>
        /// <param name="logTextFormatter">Defaults to a PlainTextLogFormatter with UseDate, UseCategory, UseModule, UseStackTrace = false.</param>
        /// <param name="consoleOutput">Defaults to SystemConsoleOutput.</param>
        public ConsoleLogTarget(ILogTextFormatter logTextFormatter = null, IConsoleOutput consoleOutput = null)
        {
            // The null defaults are applied after these assignments, so the readonly fields are
            // written only inside the constructor.
            this.m_LogTextFormatter = logTextFormatter;
            this.m_ConsoleOutput = consoleOutput;
            this.UseCategoryColors = true;

            m_ConsoleLock = new object();

            if (m_LogTextFormatter == null)
            {
                this.m_LogTextFormatter = new PlainTextLogFormatter()
                {
                    UseDate = false,
                    UseTime = true,
                    UseCategory = false,  // Categories displayed in colors when 'UseCategoryColors = true'
                    UseGroup = true,
                    UseModule = false,
                    UseStackTrace = false
                };
            }

            if (m_ConsoleOutput == null)
            {
                this.m_ConsoleOutput = new SystemConsoleOutput();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the log entry to Console according 
        /// to the whatever UseCategoryColors is set to.
        /// </summary>
        /// <param name="logEntry">The log entry to add -- the log entry is not modified.</param>
        public override void AddLogEntry(LogEntry logEntry)
        {
            string strFormattedLogEntry = this.m_LogTextFormatter.FormatLogEntry(logEntry);

            lock (m_ConsoleLock)
            {
                // The color is changed and put back under the same lock, so one entry's color
                // cannot leak into another thread's line.
                ConsoleColor previousColor = this.m_ConsoleOutput.ForegroundColor;
                if (UseCategoryColors)
                {
                    this.m_ConsoleOutput.ForegroundColor = GetLogColor(logEntry);
                }
                this.m_ConsoleOutput.WriteLine(strFormattedLogEntry);
                this.m_ConsoleOutput.ForegroundColor = previousColor;
            }
        }

        /// <summary>
        /// Virtual method that allows inherited classes to customize the colors for each Event.
        /// </summary>
        /// <param name="logEntry">The logEntry to determine the color for.</param>
        /// <returns>ConsoleColor.</returns>
        protected virtual ConsoleColor GetLogColor(LogEntry logEntry)
        {
            // Categories with no case, including any added later, print in white.
            ConsoleColor eventColor = ConsoleColor.White;

            switch (logEntry.Category)
            {
                case LogCategory.Trace: eventColor = ConsoleColor.White; break;
                case LogCategory.Debug: eventColor = ConsoleColor.Green; break;
                case LogCategory.Info: eventColor = ConsoleColor.Cyan; break;
                case LogCategory.Warning: eventColor = ConsoleColor.Yellow; break;
                case LogCategory.Error: eventColor = ConsoleColor.Red; break;
                // Fatal uses the same red as Error, so the two look alike unless the text says
                // which.
                case LogCategory.Fatal: eventColor = ConsoleColor.Red; break;
            }

            return eventColor;
        }
        #endregion

        #region Private/Protected Members
        // Protected Members
        protected readonly ILogTextFormatter m_LogTextFormatter;
        protected readonly IConsoleOutput m_ConsoleOutput;
        
        // Private Members
        private object m_ConsoleLock;
        #endregion
    }

}
