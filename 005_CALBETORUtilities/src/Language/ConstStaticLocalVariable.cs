using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace CALBETOR.Utilities.Language
{
	/// <summary>
	/// This class represents a way of statically creating a client/application facing constant value
	/// that must be static and local to a method.  This allows a single static immutable value to be
	/// visible only from within that method rather than the all of the internals of the class that
	/// method is defined in.
	/// </summary>
	/// <typeparam name="T">The type of the value to be stored.</typeparam>
	/// <remarks>Because of how C# works, the returned value type lets the framework tell clients to not
	/// use implicit casting to extract the value, but to use the Value property to guarantee a clean compile</remarks>
	public class ConstStaticLocalVariable<T>
	{
		#region Private Variables
		private static ConcurrentDictionary<Tuple<RuntimeMethodHandle, int>, T> s_GlobalStates = new ConcurrentDictionary<Tuple<RuntimeMethodHandle, int>, T>();
		private Tuple<RuntimeMethodHandle, int> m_StateKey;
		#endregion


		#region Constructors
		public ConstStaticLocalVariable(T value)
		{
			// Frame 1 is the caller that constructs this instance.
			StackFrame stackFrame = new StackTrace(false).GetFrame(1);
			// The key is the calling method and the call site's native offset within it.
			m_StateKey = Tuple.Create(stackFrame.GetMethod().MethodHandle, stackFrame.GetNativeOffset());

			// Only the first value seen for a key is kept; later constructions at the same key
			// ignore their argument.
			if(!s_GlobalStates.ContainsKey(m_StateKey))
			{
				lock(s_GlobalStates)
				{
					// Checked again under the lock so two threads racing past the first check add
					// the key once.
					if(!s_GlobalStates.ContainsKey(m_StateKey))
					{
						s_GlobalStates.TryAdd(m_StateKey, value);
					}
				}
			}
		}
		#endregion

		#region Public Methods/Properties
		public T Value
		{
			get { return s_GlobalStates[m_StateKey]; }
		}
		#endregion
	}
}
