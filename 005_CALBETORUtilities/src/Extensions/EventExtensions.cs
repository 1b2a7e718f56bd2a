using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CALBETOR.Utilities.Extensions
{
	public static class EventExtensions
	{
		#region Events With EventArgs (Safe Invoke, Async Safe Invoke, Async Monitor Invoke)
		/// <summary>
		/// Invokes an event handler safely.
		/// </summary>
		/// <param name="evnt">Event to be invoked.</param>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		/// <exception cref="AggregateException">Thrown when an exception is triggered from an event handler.  The generated exception is a nice of all of that.</exception>
		[System.Diagnostics.DebuggerStepThrough]
		public static void SafeInvoke(this EventHandler evnt, object sender, EventArgs args)
		{
			if(evnt != null)
			{
				// The invocation list is taken once, so handlers added or removed during the call
				// do not change this call.
				var invocationList = evnt.GetInvocationList();
				var exceptions = new List<Exception>(invocationList.Length);

				// Every handler runs even if an earlier one throws; the exceptions are collected
				// rather than stopping the loop.
				foreach(EventHandler eventItem in invocationList)
				{
					try
					{
						eventItem(sender, args);
					}
					catch(Exception e)
					{
						exceptions.Add(e);
					}
				}

				// Thrown only after all handlers have run, holding every handler's exception in
				// call order.
				if(exceptions.Count > 0)
					throw new AggregateException("One or more Exceptions threw errors", exceptions);
			}
		}
		/// <summary>
		/// Invokes an event handler safely.
		/// </summary>
		/// <param name="evnt">Event to be invoked.</param>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		/// <exception cref="AggregateException">Thrown when an exception is triggered from an event handler.  The generated exception is a nice of all of that.</exception>
		[System.Diagnostics.DebuggerStepThrough]
		public static void SafeInvoke<T>(this EventHandler<T> evnt, object sender, T args)
			where T : EventArgs
		{
			if(evnt != null)
			{
				var invocationList = evnt.GetInvocationList();
				var exceptions = new List<Exception>(invocationList.Length);

				foreach(EventHandler<T> eventItem in invocationList)
				{
					try
					{
						eventItem(sender, args);
					}
					catch(Exception e)
					{
						exceptions.Add(e);
					}
				}

				if(exceptions.Count > 0)
					throw new AggregateException("One or more Exceptions threw errors", exceptions);
			}
		}

		/// <summary>
		/// Invokes an event handler without waiting, and safely (i.e. any exceptions are swallowed).
		/// </summary>
		/// <param name="evnt">Event to be invoked.</param>
		/// <param name="sender"></param>
		/// <param name="args"></param>		
		[System.Diagnostics.DebuggerStepThrough]
		public static void AsyncSafeInvoke(this EventHandler evnt, object sender, EventArgs args)
		{
			if(evnt != null)
			{
				var invocationList = evnt.GetInvocationList();
				foreach(EventHandler eventItem in invocationList)
				{
					// Each handler runs as its own task and the call returns at once; a handler's
					// exception stays in its unobserved task, and no order among handlers is kept.
					Task.Factory.StartNew(()=>eventItem(sender, args));
				}
			}	
		}
		/// <summary>
		/// Invokes an event handler without waiting, and safely (i.e. any exceptions are swallowed).
		/// </summary>
		/// <param name="evnt">Event to be invoked.</param>
		/// <param name="sender"></param>
		/// <param name="args"></param>		
		[System.Diagnostics.DebuggerStepThrough]
		public static void AsyncSafeInvoke<T>(this EventHandler<T> evnt, object sender, T args)
			where T: EventArgs
		{
			if(evnt != null)
			{
				var invocationList = evnt.GetInvocationList();
				foreach(EventHandler<T> eventItem in invocationList)
				{
					Task.Factory.StartNew(()=>eventItem(sender, args));
				}
			}	
		}

		/// <summary>
		/// Wait until event this event handler is invoked
		/// </summary>
		/// <param name="evnt">The event to wait on</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static bool Wait<T>(this EventHandler<T> evnt)
			where T : EventArgs
		{
			// A new helper each call, so each wait has its own reset event starting unsignalled.
			WaitOnEventHelper<T> waitHelper = new WaitOnEventHelper<T>();
			return waitHelper.WaitForEvent(evnt);
		}


		/// <summary>
		/// Wait until the event handler is invoked or the timeout expires
		/// </summary>
		/// <param name="evnt">The event to wait on</param>
		/// <param name="timeout">TimeSpan containing a length of time to wait for the event or clean up, or a negative value representing indefinite</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static bool Wait<T>(this EventHandler<T> evnt, TimeSpan timeout)
			where T : EventArgs
		{
			WaitOnEventHelper<T> waitHelper = new WaitOnEventHelper<T>();
			return waitHelper.WaitForEvent(evnt,timeout);
		}

		/// <summary>
		/// Blocks a thread until the subscribed handler fires, then detaches it.
		/// </summary>
		private class WaitOnEventHelper<T>
			where T : EventArgs
		{
			ManualResetEvent m_WaitEvent;

			public WaitOnEventHelper()
			{
				m_WaitEvent = new ManualResetEvent(false);
			}

			public bool WaitForEvent(EventHandler<T> evnt)
			{
				try
				{

					// The delegate is passed by value, so this subscription changes only the local
					// copy and not the event on its owning object.
					evnt += SignalOnEvent;
					return m_WaitEvent.WaitOne();
				}
				finally
				{
					// Unsubscribing in finally keeps the handler from outliving the wait, even if
					// the wait throws.
					evnt -= SignalOnEvent;
					m_WaitEvent.Close();
				}
			}

			public bool WaitForEvent(EventHandler<T> evnt, TimeSpan timeout)
			{
				try
				{
					evnt += SignalOnEvent;
					// A negative timeout such as minus one millisecond waits indefinitely; false
					// means the time ran out.
					return m_WaitEvent.WaitOne(timeout);
				}
				finally
				{
					evnt -= SignalOnEvent;
					m_WaitEvent.Close();
				}
			}

			private void SignalOnEvent(object sender, T args)
			{
				m_WaitEvent.Set();
			}
		}
		#endregion
	}
}
