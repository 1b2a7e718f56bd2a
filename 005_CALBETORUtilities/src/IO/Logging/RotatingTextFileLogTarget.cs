/*
 * Writes formatted log entries to text files in one folder, starting a new timestamped file
 * whenever the current one is missing or the rotation predicate says it is due. Each entry is
 * formatted outside the lock, then the refresh, rotation check and append run under a per-instance
 * lock, so concurrent callers of one instance never interleave. With the default CSV formatter,
 * each new file begins with the formatter's header.
 */
using System;
using System.IO;
using CALBETOR.Utilities.Units;

namespace CALBETOR.Utilities.IO.Logging
{
	public class RotatingTextFileLogTarget : BaseLogTarget
	{
		public const string c_LogFileDateTimeFormat = "yyyyMMdd-HHmmss";

		protected FileInfo m_CurrentFileInfo;
		private readonly Object m_CurrentFileInfoLockObject;

		public string FullName { get { return m_CurrentFileInfo.FullName; } }

		protected readonly ILogTextFormatter m_LogTextFormatter;

		readonly public DataSize c_DefaultFileSizeThreshold = DataSize.FromMebibytes(100);

		public Predicate<FileInfo> RotationPredicate { get; private set; }
		public string FolderPath { get; private set; }
		public string FilePrefix { get; private set; }
		public string FileSuffix { get; private set; }
		protected bool m_IgnoreFilePermissionWriteErrors;

		/// <summary>
		/// Rebuilt from the clock on each read, so each rotation names its file by the time of that
		/// rotation: for folder "logs", prefix "app" and suffix ".log" it yields logs\app, then the
		/// yyyyMMdd-HHmmss stamp, then .log.
		/// </summary>
		private string NewFileNameRotation { get { return FolderPath + FilePrefix + DateTime.Now.ToString(c_LogFileDateTimeFormat) + FileSuffix; } }

		public RotatingTextFileLogTarget(string folderPath, string filePrefix, string fileSuffix=".log",  Predicate<FileInfo> rotationPredicate=null, ILogTextFormatter logTextFormatter=null, bool ignoreFilePermissionWriteErrors=true)
		{
			if(folderPath == null || filePrefix == null || fileSuffix == null || folderPath == string.Empty)
				throw new ArgumentException("The path and file prefix and suffix must be valid string values");

			if(!Directory.Exists(folderPath))
				throw new ArgumentException("The folder path must be a valid existing directory", folderPath);

			m_CurrentFileInfoLockObject = new Object();

			if(!folderPath.EndsWith("\\"))
				FolderPath = folderPath + "\\";
			else
				FolderPath = folderPath;

			FilePrefix = filePrefix;
			FileSuffix = fileSuffix;

			if(rotationPredicate == null)
				RotationPredicate = x => x.Length > c_DefaultFileSizeThreshold.TotalBytes || (DateTime.Now - x.CreationTime) > TimeSpan.FromDays(1);
			else
				RotationPredicate = rotationPredicate;

			if(logTextFormatter == null)
				m_LogTextFormatter = new CSVLogTextFormatter();
			else
				m_LogTextFormatter = logTextFormatter;

			// Only names a file; nothing is created here, so the first AddLogEntry finds it
			// missing and rotates to a freshly stamped name that gets the header.
			m_CurrentFileInfo = new FileInfo(NewFileNameRotation);
			m_IgnoreFilePermissionWriteErrors = ignoreFilePermissionWriteErrors;
		}

		private void MakeNewCSVFileHeader()
		{
			if(!m_CurrentFileInfo.Exists && m_LogTextFormatter is CSVLogTextFormatter)
			{
				var csvFormatter = m_LogTextFormatter as CSVLogTextFormatter;
				using(var sw = m_CurrentFileInfo.CreateText())
				{
					sw.Write(csvFormatter.CSVHeader);
				}
			}
		}

		public override void AddLogEntry(LogEntry logEntry)
		{
			var logEntryText = m_LogTextFormatter.FormatLogEntry(logEntry);
			lock(m_CurrentFileInfoLockObject)
			{
				try
				{
					m_CurrentFileInfo.Refresh();

					if(!m_CurrentFileInfo.Exists || RotationPredicate(m_CurrentFileInfo))
					{
						RotateTextFile();
					}

					using(var sw = m_CurrentFileInfo.AppendText())
					{
						sw.Write(logEntryText);
					}
				}
				catch(UnauthorizedAccessException) when(m_IgnoreFilePermissionWriteErrors)
				{
					// The entry is dropped rather than failing the logging caller.
				}
			}
		}
		
		protected virtual void RotateTextFile()
		{
			m_CurrentFileInfo = new FileInfo(NewFileNameRotation);
			MakeNewCSVFileHeader();
		}

	}

}
