using System.Collections.Generic;

namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// Hands each entry that passes the GlobalLogFilter to every attached target that is enabled
    /// and whose own LogFilter lets it through.
    /// </summary>
    public class LogDaemon : BaseLogDaemon
    {
        private readonly List<ILogTarget> m_LogTargets = new List<ILogTarget>();

        public override void Log(LogEntry logEntry)
        {
            if (GlobalLogFilter != null && !GlobalLogFilter.ShouldLogEntry(logEntry))
                return;

            ILogTarget[] targets;
            lock (m_LogTargets) { targets = m_LogTargets.ToArray(); }

            foreach (ILogTarget target in targets)
            {
                if (target.Enabled && (target.LogFilter == null || target.LogFilter.ShouldLogEntry(logEntry)))
                    target.AddLogEntry(logEntry);
            }
        }

        public override void AddLogTarget(ILogTarget logTarget)
        {
            lock (m_LogTargets) { m_LogTargets.Add(logTarget); }
        }

        public override void RemoveLogTarget(ILogTarget logTarget)
        {
            lock (m_LogTargets) { m_LogTargets.Remove(logTarget); }
        }
    }
}
