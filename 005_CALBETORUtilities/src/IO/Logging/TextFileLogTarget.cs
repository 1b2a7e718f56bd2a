using System.IO;

namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// A log-target for the log-daemon that appends log-entries to a text-file.
    /// 
    /// If the file does not exist yet and the entries are formatted as CSV,
    /// the CSV-header is written to the new file first.
    /// </summary>
    public class TextFileLogTarget : BaseLogTarget
    {
        private FileInfo m_FileInfo;
        protected readonly ILogTextFormatter m_LogTextFormatter; //Where shall we convert the log-entry into a string for the log-file?
        public string FullName
        {
            get { return m_FileInfo.FullName; }
        }

        /// <summary>
        /// Defaults to CSV formatting; the header is written only when the file does not exist at
        /// construction time.
        /// </summary>
        public TextFileLogTarget(string filename, ILogTextFormatter logTextFormatter = null)
        {
            m_FileInfo = new FileInfo(filename);

            if (logTextFormatter == null)
            {
                m_LogTextFormatter = new CSVLogTextFormatter();
            }
            else
            {
                m_LogTextFormatter = logTextFormatter;
            }

            //Check if we have to write out the CSV-file header:
            MakeNewCSVFileHeader();
        }

        private void MakeNewCSVFileHeader()
        {
            // An existing file is left untouched, so appending to an old log never repeats the
            // header.
            if (!m_FileInfo.Exists)
            {
                //Is this a CSV-file?
                if (m_LogTextFormatter is CSVLogTextFormatter)
                {
                    var csvFormatter = (CSVLogTextFormatter)m_LogTextFormatter;
                    using (var stream = m_FileInfo.CreateText())
                    {
                        stream.Write(csvFormatter.CSVHeader);
                    }
                }
            }
        }


        public override void AddLogEntry(LogEntry logEntry)
        {
            string logText = m_LogTextFormatter.FormatLogEntry(logEntry);

            // The FileInfo instance is the lock object, so only writes through this target are
            // serialized; the file is opened and closed for every entry.
            lock (m_FileInfo)
            {
                using (StreamWriter stream = m_FileInfo.AppendText())
                {
                    stream.Write(logText);
                }
            }
        }
    }
}
