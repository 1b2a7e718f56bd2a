/*
 * Implements console output by raising events instead of writing to a terminal: each Write or
 * WriteLine becomes an AddConsoleTextEventArgs carrying the text, the newline flag and the colors
 * current at that moment, is kept in a bounded history queue, and is then passed to AddTextEvent
 * handlers. Title changes, beeps and clears are raised as their own events. Handlers run through
 * SafeInvoke, so every handler is called and their exceptions come back together as one
 * AggregateException.
 */
using System;
using System.Collections.Generic;
using CALBETOR.Utilities.Extensions;

namespace CALBETOR.Utilities.IO.Console
{
	public class DelegateConsoleOutput: BaseConsoleOutput
	{
		private const ConsoleColor m_InternalDefaultBackgroundColor = ConsoleColor.Black;
		private const ConsoleColor m_InternalDefaultForegroundColor = ConsoleColor.Gray;

		public event EventHandler<AddConsoleTextEventArgs> AddTextEvent;
		public event EventHandler BeepEvent;
		public event EventHandler ClearEvent;
		public event EventHandler<UpdateConsoleTitleEventArgs> UpdateTitleEvent;

		public ConsoleColor DefaultBackgroundColor { get; private set; }
		public ConsoleColor DefaultForegroundColor { get; private set; }

		private int m_MaxOutputHistoryBufferSize;
		public IEnumerable<AddConsoleTextEventArgs> OutputHistory { get { return m_OutputHistory; } }
		private Queue<AddConsoleTextEventArgs> m_OutputHistory;
		/// <summary>
		/// Setting this clamps negatives to 0 and drops the oldest entries until the queue fits;
		/// for example, lowering the limit from 10 to 3 while 10 entries are held removes the first
		/// 7.
		/// </summary>
		public int MaxOutputHistoryBufferSize
		{
			get { return m_MaxOutputHistoryBufferSize; }
			set
			{
				m_MaxOutputHistoryBufferSize = value;

				if(m_MaxOutputHistoryBufferSize < 0)
					m_MaxOutputHistoryBufferSize = 0;

				while(m_OutputHistory.Count > m_MaxOutputHistoryBufferSize)
					m_OutputHistory.Dequeue();

				m_OutputHistory.TrimExcess();
			}
		}

		
		private ConsoleColor m_BackgroundColor;
		private ConsoleColor m_ForegroundColor;
		
		/// <summary>
		/// Defaults to gray text on a black background.
		/// </summary>
		public DelegateConsoleOutput():this(m_InternalDefaultForegroundColor, m_InternalDefaultBackgroundColor)
		{

		}
		
		public DelegateConsoleOutput(ConsoleColor defaultForegroundColor, ConsoleColor defaultBackgroundColor)
			: base()
		{
			DefaultForegroundColor = defaultForegroundColor;
			DefaultBackgroundColor = defaultBackgroundColor;

			ResetColor();

			// The queue must exist before the MaxOutputHistoryBufferSize setter below runs,
			// because that setter reads and trims it.
			m_OutputHistory = new Queue<AddConsoleTextEventArgs>(10);
			MaxOutputHistoryBufferSize=10;
		}

		public override ConsoleColor BackgroundColor
		{
			get
			{
				return m_BackgroundColor;
			}
			set
			{
				m_BackgroundColor = value;
			}
		}

		public override ConsoleColor ForegroundColor
		{
			get
			{
				return m_ForegroundColor;
			}
			set
			{
				m_ForegroundColor = value;
			}
		}

		private string m_Title;
		public override string Title
		{
			get
			{
				return m_Title;
			}
			set
			{
				var oldTitle = m_Title;
				m_Title = value;

				// Raised on every assignment, even when the new title equals the old one.
				UpdateTitleEvent.SafeInvoke(this,new UpdateConsoleTitleEventArgs(oldTitle, m_Title));
			}
		}

		public override void Beep()
		{
			BeepEvent.SafeInvoke(this, new EventArgs());
		}

		public override void Clear()
		{
			ClearEvent.SafeInvoke(this, new EventArgs());
		}

		/// <summary>
		/// Called from the constructor, so a new instance starts with the default colors.
		/// </summary>
		public override void ResetColor()
		{
			ForegroundColor = DefaultForegroundColor;
			BackgroundColor = DefaultBackgroundColor;
		}

		public override void Write(string value)
		{
			RaiseTextAddedEvent(value, false);
			
		}

		public override void WriteLine()
		{
			RaiseTextAddedEvent(string.Empty, true);
		}
		public override void WriteLine(string value)
		{
			RaiseTextAddedEvent(value, true);
		}

		/// <summary>
		/// The entry is recorded before handlers run, so it stays in history even if a handler
		/// throws; with a limit of 0 it is enqueued and at once removed, leaving history empty.
		/// </summary>
		private void RaiseTextAddedEvent(string text, bool newLineAfterText)
		{
			var eventArgs = new AddConsoleTextEventArgs(text, newLineAfterText, ForegroundColor, BackgroundColor);

			m_OutputHistory.Enqueue(eventArgs);
			if(m_OutputHistory.Count > MaxOutputHistoryBufferSize)
			{
				m_OutputHistory.Dequeue();
			}

			AddTextEvent.SafeInvoke(this, eventArgs);
		}
	}

	public class AddConsoleTextEventArgs : EventArgs
	{
		public string Text { get; private set; }
		public bool NewLineAfterText { get; private set; }
		public ConsoleColor BackgroundColor { get; private set; }
		public ConsoleColor ForegroundColor { get; private set; }


		public AddConsoleTextEventArgs(string text, bool newLineAfterText, ConsoleColor foregroundColor, ConsoleColor backgroundColor)
		{
			Text = text;
			NewLineAfterText = newLineAfterText;
			ForegroundColor = foregroundColor;
			BackgroundColor = backgroundColor;
		}
	}

	public class UpdateConsoleTitleEventArgs : EventArgs
	{
		public string OldTitle { get; private set; }
		public string NewTitle { get; private set; }

		public UpdateConsoleTitleEventArgs(string oldTitle, string newTitle)
		{ 
			OldTitle = oldTitle;
			NewTitle = newTitle;
		}
	}
}
