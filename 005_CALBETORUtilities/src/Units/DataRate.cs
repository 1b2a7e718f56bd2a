/*
 * Holds a data transfer rate as one double of bytes per second, using decimal kilo and mega units
 * of 1000 and 1000*1000. The factory methods and the duration constructor turn other units into
 * that one stored value, and each Total property converts it back out. Comparison, equality,
 * hashing and arithmetic therefore work on bytes per second alone. ToString picks the largest unit
 * the value reaches.
 */
using System;

namespace CALBETOR.Utilities.Units
{
    [Serializable]
    public struct DataRate : IEquatable<DataRate>, IComparable<DataRate>
    {
        [NonSerialized]
        public static readonly DataRate MaxValue = new DataRate(double.MaxValue);
        [NonSerialized]
        public static readonly DataRate MinValue = new DataRate(double.MinValue);
        [NonSerialized]
        public static readonly DataRate Zero = new DataRate();
        [NonSerialized]
        private const double BitsPerByte = 8;
        [NonSerialized]
        private const double BytesPerKilobyte = 1000;
        [NonSerialized]
        private const double BytesPerMegabyte = 1000*1000;
        /// <summary>
        /// This is the only state, and every unit is derived from it; the default struct value,
        /// which Zero uses, is 0.
        /// </summary>
        private readonly double m_BytesPerSecond;

        public DataRate(double bytesPerSecond)
        {
            m_BytesPerSecond = bytesPerSecond;
        }

        /// <summary>
        /// Divides the byte count by the elapsed seconds, so 5000 bytes over 2 s gives 2500 B/s; a
        /// zero TimeSpan is not rejected, and the double division gives infinity, or NaN when the
        /// byte count is also zero.
        /// </summary>
        public DataRate(DataSize dataTransferred, TimeSpan transferTime)
        {
            m_BytesPerSecond = dataTransferred.TotalBytes/transferTime.TotalSeconds;
        }

        public double TotalBytesPerSecond
        {
            get { return m_BytesPerSecond; }
        }

        public double TotalBitsPerSecond
        {
            get { return m_BytesPerSecond*BitsPerByte; }
        }

        public double TotalKilobytesPerSecond
        {
            get { return m_BytesPerSecond/BytesPerKilobyte; }
        }

        public double TotalKilobitsPerSecond
        {
            // Goes through kilobytes first, so 1000 B/s is 1 kB/s, which times 8 gives 8 kb/s.
            get { return TotalKilobytesPerSecond*BitsPerByte; }
        }

        public double TotalMegabytesPerSecond
        {
            get { return m_BytesPerSecond/BytesPerMegabyte; }
        }

        public double TotalMegabitsPerSecond
        {
            get { return TotalMegabytesPerSecond*BitsPerByte; }
        }

        /// <summary>
        /// Chooses the unit from thresholds on bytes per second and prints two decimals: 999 gives
        /// "999.00[B/s]", 1500 gives "1.50[kB/s]", 2,500,000 gives "2.50[MB/s]"; any negative value
        /// falls into the B/s branch.
        /// </summary>
        public override string ToString()
        {
            if (m_BytesPerSecond < BytesPerKilobyte)
            {
                return string.Format("{0:F2}[B/s]", TotalBytesPerSecond);
            }
            if (m_BytesPerSecond < BytesPerMegabyte)
            {
                return string.Format("{0:F2}[kB/s]", TotalKilobytesPerSecond);
            }
            return string.Format("{0:F2}[MB/s]", TotalMegabytesPerSecond);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DataRate))
            {
                return false;
            }
            return Equals((DataRate) obj);
        }

        /// <summary>
        /// Compares the doubles exactly with no tolerance, so rates reached through different
        /// conversion paths can differ in their last bits.
        /// </summary>
        public bool Equals(DataRate other)
		{
		    return m_BytesPerSecond == other.m_BytesPerSecond;
		}

		public int CompareTo(DataRate other)
		{
		    return m_BytesPerSecond.CompareTo(other.m_BytesPerSecond);
		}

        public override int GetHashCode()
        {
            return m_BytesPerSecond.GetHashCode();
        }

        public static DataRate FromBitsPerSecond(double value)
        {
            return new DataRate(value/BitsPerByte);
        }

        public static DataRate FromKilobitsPerSecond(double value)
        {
            // Multiplies before dividing by 8, so 8 kb/s becomes 8*1000/8 = 1000 B/s, the inverse
            // of TotalKilobitsPerSecond.
            return new DataRate(value*BytesPerKilobyte/BitsPerByte);
        }

        public static DataRate FromKilobytesPerSecond(double value)
        {
            return new DataRate(value*BytesPerKilobyte);
        }

        public static DataRate FromMegabitsPerSecond(double value)
        {
            return new DataRate(value*BytesPerMegabyte/BitsPerByte);
        }

        public static DataRate FromMegabytesPerSecond(double value)
        {
            return new DataRate(value*BytesPerMegabyte);
        }

        public static DataRate operator +(DataRate a, DataRate b)
        {
            return new DataRate(a.m_BytesPerSecond + b.m_BytesPerSecond);
        }

        public static DataRate operator -(DataRate a, DataRate b)
        {
            return new DataRate(a.m_BytesPerSecond - b.m_BytesPerSecond);
        }

        public static bool operator <(DataRate a, DataRate b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool operator >(DataRate a, DataRate b)
        {
            return a.CompareTo(b) > 0;
        }

        /// <summary>
        /// The equality operators go through CompareTo rather than through Equals.
        /// </summary>
        public static bool operator ==(DataRate a, DataRate b)
        {
            return a.CompareTo(b) == 0;
        }

        public static bool operator !=(DataRate a, DataRate b)
        {
            return a.CompareTo(b) != 0;
        }

        public static bool operator <=(DataRate a, DataRate b)
        {
            return a.CompareTo(b) <= 0;
        }

        public static bool operator >=(DataRate a, DataRate b)
        {
            return a.CompareTo(b) >= 0;
        }
    }
}
