using System;
using System.Windows;
using System.Windows.Threading;
using CALBETOR.Utilities.Extensions;

namespace CALBETOR.Utilities.Windows
{
	/// <summary>
	/// Runs a method on the application's dispatcher thread and waits for it; where there is no
	/// application, or this is its thread, the method runs at once.
	/// </summary>
	public static class WPFHelperMethods
	{
		public static void PerformMethodWithDispatcher(Action method)
		{
			var application = Application.Current;
			if (application == null)
				method();
			else
				application.UIInvoke(method, DispatcherPriority.Send);
		}

		public static void PerformMethodWithDispatcher<T>(Action<T> method, T arg)
		{
			PerformMethodWithDispatcher(() => method(arg));
		}

		public static void PerformMethodWithDispatcher<T1, T2>(Action<T1, T2> method, T1 arg1, T2 arg2)
		{
			PerformMethodWithDispatcher(() => method(arg1, arg2));
		}

		public static void PerformMethodWithDispatcher<T, TResult>(Func<T, TResult> method, T arg)
		{
			PerformMethodWithDispatcher(() => { method(arg); });
		}
	}
}
