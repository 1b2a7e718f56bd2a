/*
 * Watches a process on a background task that blocks until it exits, then raises
 * ProcessExitedEvent and the base monitor event with the exit time and code. StartMonitor reads
 * StartTime first, which throws for a process that has not started, and rethrows that as
 * InvalidOperationException; failures inside the task are logged as warnings.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using CALBETOR.Utilities.Extensions;

namespace CALBETOR.Utilities.Monitoring
{
	public class ProcessExitMonitor:BaseProcessMonitor
	{
		Task m_MonitorTask;

		public event EventHandler<ProcessExitedEventArgs> ProcessExitedEvent;


		private void MonitorProcessTask()
		{
			try
			{			
				MonitoredProcess.WaitForExit();
				var args = new ProcessExitedEventArgs(MonitoredProcess, DateTime.Now, MonitoredProcess.ExitCode);			
				ProcessExitedEvent.SafeInvoke(this, args);
				InvokeMonitorEvent(this, args);
			}
			catch(Exception e)
			{
				Logger.Warning(e,"ProcessExitMonitor monitoring task failed to complete normally.");
			}
		}
		
		public void StartMonitor()
		{
			try
			{
				var processStartTime = MonitoredProcess.StartTime;
				m_MonitorTask = Task.Factory.StartNew(MonitorProcessTask);
			}
			catch(Exception e)
			{
				throw new InvalidOperationException("Process must be started before monitor", e);
			}
		}

		protected override void OnMonitorElapsed()
		{
			//Don't do anything here
		}
	}
}
