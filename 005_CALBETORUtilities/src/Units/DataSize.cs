using System;

namespace CALBETOR.Utilities.Units
{
    /// <summary>
    /// An amount of data held in bytes; binary prefixes (1 MiB = 1024 * 1024 B).
    /// </summary>
    [Serializable]
    public struct DataSize
    {
        private const double BytesPerMebibyte = 1024 * 1024;
        private readonly double m_Bytes;

        public DataSize(double bytes)
        {
            m_Bytes = bytes;
        }

        public double TotalBytes
        {
            get { return m_Bytes; }
        }

        public static DataSize FromMebibytes(double value)
        {
            return new DataSize(value * BytesPerMebibyte);
        }
    }
}
