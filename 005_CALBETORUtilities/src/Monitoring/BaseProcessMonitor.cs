using System;
using System.Diagnostics;
using CALBETOR.Utilities.Extensions;
using CALBETOR.Utilities.IO.Logging;

namespace CALBETOR.Utilities.Monitoring
{
	/// <summary>
	/// Base class for monitors that watch a process and raise MonitorEvent.
	/// </summary>
	public abstract class BaseProcessMonitor
	{
		public event EventHandler<MonitorEventArgs> MonitorEvent;

		public Process MonitoredProcess { get; set; }

		public ILogger Logger { get; set; }

		protected void InvokeMonitorEvent(object sender, MonitorEventArgs args)
		{
			MonitorEvent.SafeInvoke(sender, args);
		}

		protected abstract void OnMonitorElapsed();
	}
}
