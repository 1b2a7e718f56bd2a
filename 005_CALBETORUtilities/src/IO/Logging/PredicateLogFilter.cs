/*
 * Wraps a non-null predicate as a log filter, so each entry is logged exactly when that predicate
 * returns true for it.
 */
using System;

namespace CALBETOR.Utilities.IO.Logging
{
	public class PredicateLogFilter : BaseLogFilter
	{
		private readonly Predicate<LogEntry> m_ShouldLog;

		public PredicateLogFilter(Predicate<LogEntry> shouldLog)
		{
			if (shouldLog == null)
				throw new ArgumentNullException();

			m_ShouldLog = shouldLog;
		}

		public override bool ShouldLogEntry(LogEntry logEntry)
		{
			return m_ShouldLog(logEntry);
		}
	}
}
