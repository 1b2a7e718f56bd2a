namespace CALBETOR.Utilities.IO.Logging
{
	/// <summary>
	/// A temporary replacement for the traditional debug logging, this functionality
	/// will be provided with a better interface and functionality in time
	/// </summary>
	public static class CALBETORLogger
	{
		/// <summary>
		/// A dummy method to temporarily handle debug logging
		/// </summary>
		/// <param name="format">The format of the line</param>
		/// <param name="args">The list of items to write</param>
		public static void WriteDebugLine(string format, params object[] args)
		{
		}

		/// <summary>
		/// A dummy method to temporarily handle debug logging
		/// </summary>
		/// <param name="o">The object to be written</param>
		public static void WriteDebugLine(object o)
		{
		}
	}
}
