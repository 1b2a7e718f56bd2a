/*
 * Builds one plain-text string per log entry by putting optional date, time, category, [module]
 * and (group) labels in front of the text, then ": ", and can add the stack trace below it. Each
 * label has its own flag, and all are on by default except the stack trace. With the defaults an
 * entry looks like "<date> <time> - Warning [Net] (Startup) : Text", and the date and time strings
 * follow the current culture.
 */
using System;
using System.Text;
using CALBETOR.Utilities.Language;

namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// Converts the log-entry into a standard, time- and category/module/group-labeled string.
    /// </summary>
    public class PlainTextLogFormatter : BaseLogTextFormatter
    {
        public bool UseDate { get; set; }
        public bool UseTime { get; set; }
        public bool UseCategory { get; set; }
        public bool UseModule { get; set; }
        public bool UseGroup { get; set; }
        public bool UseStackTrace { get; set; }

        public PlainTextLogFormatter()
        {
            UseDate = true;
            UseTime = true;
            UseCategory = true;
            UseModule = true;
            UseGroup = true;
            UseStackTrace = false;
        }

        /// <summary>
        /// The labels are appended in a fixed order and each ends in a space, so the colon
        /// separator follows a space. If every label flag is off, attachColon stays false and only
        /// the bare text is returned.
        /// </summary>
        public override String FormatLogEntry(LogEntry logEntry)
        {
            StringBuilder sb = new StringBuilder(logEntry.Text.Length);
            bool attachColon = false; //For formatting: will we have to add a ': ' before the logText?

            if (UseDate)
            {
                sb.Append(logEntry.Time.ToShortDateString());
                sb.Append(" ");
                attachColon = true;
            }

            if (UseTime)
            {
                sb.Append(logEntry.Time.ToLongTimeString());
                sb.Append(" - ");
                attachColon = true;
            }

            if (UseCategory)
            {
                sb.Append(logEntry.Category);
                sb.Append(" ");
                attachColon = true;
            }

            if (UseModule)
            {
                sb.Append("[");
                sb.Append(logEntry.Module);
                sb.Append("] ");
                attachColon = true;
            }

            if (UseGroup)
            {
                sb.Append("(");
                sb.Append(logEntry.Group);
                sb.Append(") ");
                attachColon = true;
            }

            if (attachColon)
            {
                sb.Append(": ");
            }

            sb.Append(logEntry.Text);

            // The trace is added only when the flag is on and the entry has a non-empty trace. It
            // starts on a new line between two rule lines, so in this case the result ends with a
            // line break, unlike the plain case.
            if (UseStackTrace && logEntry.StackTrace != null && logEntry.StackTrace != String.Empty)
            {
                sb.AppendLine();
                sb.AppendLine("================================");
                sb.AppendLine(logEntry.StackTrace);
                sb.AppendLine("================================");
            }

            return sb.ToString();
        }
    }
}
