namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// Formats each log entry as one CSV line, line end included; CSVHeader is the line that
    /// names the columns.
    /// </summary>
    public class CSVLogTextFormatter : BaseLogTextFormatter
    {
        public string CSVHeader
        {
            get { return CSVFileHelper.MakeCSVLine(new[] { "Date", "Time", "Category", "Module", "Group", "Verbosity", "Text", "StackTrace" }); }
        }

        public override string FormatLogEntry(LogEntry logEntry)
        {
            return CSVFileHelper.MakeCSVLine(new object[]
                {
                    logEntry.Time.ToString("yyyy-MM-dd"),
                    logEntry.Time.ToString("HH:mm:ss.fff"),
                    logEntry.Category,
                    logEntry.Module,
                    logEntry.Group,
                    logEntry.Verbosity,
                    logEntry.Text,
                    logEntry.StackTrace
                });
        }
    }
}
