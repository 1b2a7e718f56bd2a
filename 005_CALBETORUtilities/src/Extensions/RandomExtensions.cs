using System;

namespace CALBETOR.Utilities.Extensions
{
	public static class RandomExtensions
	{
		/// <summary>
		/// Returns an element of the array chosen with equal probability.
		/// </summary>
		public static T NextElement<T>(this Random random, T[] array)
		{
			return array[random.Next(array.Length)];
		}

		/// <summary>
		/// Returns true or false with equal probability.
		/// </summary>
		public static bool NextBoolean(this Random random)
		{
			return random.NextBoolean(0.5);
		}

		/// <summary>
		/// Returns true with the given probability: 0.0 never, 1.0 always.
		/// </summary>
		public static bool NextBoolean(this Random random, double probabilityOfTrue)
		{
			return random.NextDouble() < probabilityOfTrue;
		}
	}
}
