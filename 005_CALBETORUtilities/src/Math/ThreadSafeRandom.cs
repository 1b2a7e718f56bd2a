using System;
using System.Linq;

using CALBETOR.Utilities.Extensions;

namespace CALBETOR.Utilities.Math
{
    /// <summary>
    /// ThreadSafeRandom is an extension of the Random class, available in the .NET framwork.
    /// See the .NET framework for Random for more information.
    /// </summary>
    /// <remarks>
    /// All of the mthods in this class are exact clones / calls 
    /// to the inherited methods in the Random class, but are 
    /// thread safe.
    /// </remarks>
    public static class ThreadSafeRandom
    {
        /// <summary>
        /// Initializes a new instance of the Random class, using a specified seed value.
        /// </summary>
        /// <param name="seed">A number used to calculate a starting value for the pseudo-random number sequence.</param>
        public static void SetSeed(int seed)
        {
            lock (m_lock)
            {
                // Replacing the generator restarts the sequence, so the same seed gives the same
                // values from here onward.
                m_Random = new Random(seed);
            }
        }

        /// <summary>
        /// Returns a nonnegative random number.
        /// </summary>
        /// <returns>Returns a nonnegative random number.</returns>
        public static int Next()
        {
            int retVal;
            // System.Random is not thread safe; unsynchronized calls can corrupt its state so it
            // keeps returning 0.
            lock (m_lock) { retVal = m_Random.Next(); }
            return retVal;
        }

        /// <summary>
        /// Returns a nonnegative random number less than the specified maximum.
        /// </summary>
        /// <param name="maxValue">A number indicating the exclusive upper bound of the random number to be generated.</param>
        /// <returns>Returns a nonnegative random number less than the specified maximum.</returns>
        public static int Next(int maxValue)
        {
            int retVal;
            // A negative maxValue makes Random throw ArgumentOutOfRangeException; 0 always returns
            // 0.
            lock (m_lock) { retVal = m_Random.Next(maxValue); }
            return retVal;
        }

        /// <summary>
        /// Returns a random number within a specified range.
        /// </summary>
        /// <param name="minValue">A number indicating the inclusive lower bound of the random number to be generated.</param>
        /// <param name="maxValue">A number indicating the exclusive upper bound of the random number to be generated.</param>
        /// <returns>Returns a random number within a specified range.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">minValue is greater than maxValue.</exception>
        public static int Next(int minValue, int maxValue)
        {
            int retVal;
            lock (m_lock) { retVal = m_Random.Next(minValue, maxValue); }
            return retVal;
        }

        /// <summary>
        /// Returns a random floating-point number that is greater than or equal to 0.0, 
        /// and less than 1.0.
        /// </summary>
        /// <returns>Returns a random floating-point number that is greater than or equal to 0.0, and less than 1.0</returns>
        public static double NextDouble()
        {
            double retVal;
            lock (m_lock) { retVal = m_Random.NextDouble(); }
            return retVal;
        }

        /// <summary>
        /// Generates an array of random bytes.
        /// </summary>
        /// <param name="buffer">An array of bytes to contain random numbers.</param>
        public static void NextBytes(byte[] buffer)
        {
            // The whole buffer is filled while the lock is held, so a large buffer blocks other
            // callers for that time.
            lock (m_lock) { m_Random.NextBytes(buffer); }
        }

        /// <summary>
        /// Returns a random element from an array.
        /// </summary>
        /// <typeparam name="T">The type of the element in the array.</typeparam>
        /// <param name="array">The array that the element is going to be selected from.</param>
        /// <returns>A random element from the array.</returns>
        public static T NextElement<T>(T[] array)
        {
            T retVal;
            // Calls the extension method on Random while holding the lock, so its several Random
            // calls cannot interleave with another thread.
            lock (m_lock) { retVal = m_Random.NextElement<T>(array); }
            return retVal;
        }

        /// <summary>
        /// Returns a random boolean.
        /// </summary>
        /// <returns>True or False with an approximate equal probablity.</returns>
        public static Boolean NextBoolean()
        {
            Boolean retVal;
            lock (m_lock) { retVal = m_Random.NextBoolean(); }
            return retVal;
        }

        /// <summary>
        /// Returns a random boolean.
        /// </summary>
        /// <param name="probabilityOfTrue">A value indicating the probablity of returning True. 0.0 = 0%, 1.0 = 100%.</param>
        /// <returns>True or False: probablity determined by 'probablityOfTrue'.</returns>
        public static Boolean NextBoolean(Double probabilityOfTrue)
        {
            Boolean retVal;
            lock (m_lock) { retVal = m_Random.NextBoolean(probabilityOfTrue); }
            return retVal;
        }

        // Private Members
        private static object m_lock = new object();
        /// <summary>
        /// A single shared instance; the lock must be held for every use because SetSeed may
        /// replace it.
        /// </summary>
        private static Random m_Random = new Random();
    }
}
