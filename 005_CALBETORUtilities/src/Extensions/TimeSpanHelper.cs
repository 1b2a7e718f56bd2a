using System;

namespace CALBETOR.Utilities.Extensions
{
	/// <summary>
	/// Nanosecond conversions for timespans
	/// </summary>
	public static class TimeSpanHelper
	{
		/// <summary>
		/// One TimeSpan tick is 100 nanoseconds.
		/// </summary>
		private const long NanosecondsPerTick = 100L;

		/// <summary>
		/// Create an instance from nanseconds
		/// </summary>
		/// <param name="nanoseconds">number of nanoseconds to set</param>
		/// <returns>timespan representing the specified nanosecond value</returns>
		public static TimeSpan FromNanoseconds(long nanoseconds)
		{
			// Integer division truncates toward zero: 250 ns gives 2 ticks, and anything under 100
			// ns gives zero.
			return TimeSpan.FromTicks(nanoseconds / NanosecondsPerTick);
		}
        
		/// <summary>
		/// Get the total nanosecond value of this timespan
		/// </summary>
		/// <param name="timeSpan">The timespan instance being extend</param>
		/// <returns>The nanosecond value of this timespan</returns>
		public static long TotalNanoseconds(this TimeSpan timeSpan)
		{
			// Ticks beyond long.MaxValue / 100 overflow silently unless the build checks
			// arithmetic.
			return timeSpan.Ticks * NanosecondsPerTick;
		}       
	}
}
