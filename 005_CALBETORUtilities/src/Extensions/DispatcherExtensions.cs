using System;
using System.Windows.Threading;

namespace CALBETOR.Utilities.Extensions
{
	/// <summary>
	/// Runs code on the thread that owns a WPF object.
	/// </summary>
	public static class DispatcherExtensions
	{
		/// <summary>
		/// Runs the action on the object's dispatcher thread, at the given priority, and waits for
		/// it; on that thread it runs at once.
		/// </summary>
		public static void UIInvoke(this DispatcherObject obj, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
		{
			if (obj.Dispatcher.CheckAccess())
				action();
			else
				obj.Dispatcher.Invoke(action, priority);
		}

		/// <summary>
		/// Queues the action on the object's dispatcher thread and returns without waiting.
		/// </summary>
		public static void UIBeginInvoke(this DispatcherObject obj, Action action)
		{
			obj.Dispatcher.BeginInvoke(action);
		}
	}
}
