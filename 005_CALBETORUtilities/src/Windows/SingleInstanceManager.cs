using System;
using Microsoft.VisualBasic.ApplicationServices;

namespace CALBETOR.Utilities.Windows
{
	/// <summary>
	/// Keeps one instance of a WPF application: the first launch runs the application, a later
	/// launch hands over to the first, which runs the next-instance action, and then exits.
	/// </summary>
	public class SingleInstanceManager<TApp> : WindowsFormsApplicationBase
		where TApp : System.Windows.Application
	{
		private readonly TApp m_Application;
		private readonly Action<TApp> m_FirstInstanceAction;
		private readonly Action<TApp> m_NextInstanceAction;

		public SingleInstanceManager(TApp application, Action<TApp> firstInstanceAction, Action<TApp> nextInstanceAction)
		{
			m_Application = application;
			m_FirstInstanceAction = firstInstanceAction;
			m_NextInstanceAction = nextInstanceAction;
			IsSingleInstance = true;
		}

		protected override bool OnStartup(StartupEventArgs eventArgs)
		{
			if (m_FirstInstanceAction != null)
				m_FirstInstanceAction(m_Application);

			m_Application.Run();
			return false;
		}

		protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
		{
			base.OnStartupNextInstance(eventArgs);

			if (m_NextInstanceAction != null)
				m_Application.Dispatcher.Invoke(() => m_NextInstanceAction(m_Application));
		}
	}
}
