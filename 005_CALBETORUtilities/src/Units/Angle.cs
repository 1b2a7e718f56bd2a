// ReSharper disable InconsistentNaming

using System;

namespace CALBETOR.Utilities.Units
{
    /// <summary>
    /// Immutable value type representing an angle.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The static property <see cref="Zero"/> can be used to obtain an instance of <see cref="Angle"/> representing an angle of 0 degrees.
    /// </para>
    /// <para>
    /// The static methods <see cref="FromDegrees(double)"/>, <see cref="FromDegrees(long,int,double)"/> and <see cref="FromRadians"/>
    /// are the preferred ways to obtain instances of <see cref="Angle"/>. The parameterless constructor
    /// of this struct returns an angle of 0 degrees, but using the static methods makes the code more readable.
    /// </para>
    /// </remarks>
    [Serializable]
    public struct Angle :
        IEquatable<Angle>,
        IComparable<Angle>,
        IFormattable
    {
        /// <summary>
        /// This is 180/π.
        /// </summary>
        [NonSerialized] private const double DegreesPerRadian = 57.295779513082323D;
        [NonSerialized] private const double ArcminutesPerDegree = 60D;
        [NonSerialized] private const double ArcsecondsPerArcminute = 60D;
        [NonSerialized] private const double ArcminutesPerRadian = DegreesPerRadian * ArcminutesPerDegree;
        [NonSerialized] private const double ArcsecondsPerRadian = ArcminutesPerRadian * ArcsecondsPerArcminute;

        /// <summary>
        /// Radians are the only stored state, and every other unit is derived from them. A degree
        /// value may not round-trip exactly.
        /// </summary>
        private readonly double m_Radians;

        /// <summary>
        /// These hold extreme radian values. Converting them to degrees or arcseconds overflows to
        /// infinity.
        /// </summary>
        [NonSerialized] public static readonly Angle MaxValue = new Angle(double.MaxValue);
        [NonSerialized] public static readonly Angle MinValue = new Angle(double.MinValue);
        [NonSerialized] public static readonly Angle Zero = new Angle(0D);

        public Angle(double radians)
        {
            m_Radians = radians;
        }

        /// <summary>
        /// Value of the complete angle expressed in radians.
        /// </summary>
        public double TotalRadians
        {
            get { return m_Radians; }
        }

        /// <summary>
        /// Value of the complete angle expressed in degrees.
        /// </summary>
        public double TotalDegrees
        {
            get { return m_Radians * DegreesPerRadian; }
        }

        /// <summary>
        /// Value of the complete angle expressed in arcminutes.
        /// </summary>
        public double TotalArcminutes
        {
            get { return m_Radians * ArcminutesPerRadian; }
        }

        /// <summary>
        /// Value of the complete angle expressed in arcseconds.
        /// </summary>
        public double TotalArcseconds
        {
            get { return m_Radians * ArcsecondsPerRadian; }
        }

        /// <summary>
        /// Gets the whole-degree part of the angle.
        /// </summary>
        public long Degrees
        {
            // A TotalDegrees a hair below a whole number truncates downward. An angle meant as 30°
            // can then split as 29° 59′ and nearly 60″.
            get { return (long)System.Math.Truncate(TotalDegrees); }
        }

        /// <summary>
        /// Gets the whole-arcminutes part of the angle.
        /// </summary>
        public int Arcminutes
        {
            // Truncation runs toward zero, so the parts of a negative angle carry its sign. For
            // -1.5°, Degrees is -1, Arcminutes -30 and Arcseconds 0.
            get { return (int)System.Math.Truncate(ArcminutesPerDegree * (TotalDegrees - Degrees)); }
        }

        /// <summary>
        /// Gets the arcseconds part of the angle (the remainder after arcminutes).
        /// </summary>
        public double Arcseconds
        {
            get { return ArcsecondsPerArcminute * (ArcminutesPerDegree * (TotalDegrees - Degrees) - Arcminutes); }
        }

        /// <summary>
        /// Tests whether this angle is near another angle, where proximity is defined as the difference in value
        /// being less than or equal to an epsilon value.
        /// </summary>
        /// <param name="other"> The angle the be compared to. </param>
        /// <param name="epsilon"> An angle that defines closeness of proximity; larger values indicate a greater possible
        /// difference between the two angles and still having the IsNear test pass. </param>
        public bool IsNear(Angle other, Angle epsilon)
        {
            // The difference is not wrapped around the circle, so 359° and 1° are 358° apart. The
            // test is inclusive, and a negative epsilon never passes.
            double delta = System.Math.Abs((this - other).m_Radians);
            return (delta <= epsilon.m_Radians);
        }

        public override bool Equals(object obj)
        {
            if (obj is Angle) return this.Equals((Angle)obj);

            return false;
        }

        public bool Equals(Angle other)
        {
            return this.m_Radians == other.m_Radians;
        }

        /// <summary>
        /// double.CompareTo ranks NaN below every number and equal to another NaN. The operators
        /// below inherit that, so == holds for two NaN angles while Equals does not.
        /// </summary>
        public int CompareTo(Angle other)
        {
            return this.m_Radians.CompareTo(other.m_Radians);
        }

        public override int GetHashCode()
        {
            return m_Radians.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}\u00b0", this.TotalDegrees);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A null or empty format falls back to general formatting. With "F2", 45° gives
            // "45.00°".
            if (string.IsNullOrEmpty(format)) format = "G";

            string decFormatSpec = "{0:" + format + "}\u00b0";
            return string.Format(formatProvider, decFormatSpec, this.TotalDegrees);
        }

        public static Angle FromRadians(double radians)
        {
            return new Angle(radians);
        }

        public static Angle FromDegrees(double degrees)
        {
            return new Angle(degrees / DegreesPerRadian);
        }

        public static Angle FromDegrees(long degrees, int arcminutes, double arcseconds)
        {
            // Each part is added with its own sign, so a negative angle needs all three parts
            // negative: (-10, 30, 0) gives -9.5°, not -10.5°. This matches the signs the part
            // properties return.
            double totalDegrees = degrees + (arcminutes / ArcminutesPerDegree) + (arcseconds / (ArcminutesPerDegree * ArcsecondsPerArcminute));
            return new Angle(totalDegrees / DegreesPerRadian);
        }

        public static Angle operator +(Angle a, Angle b)
        {
            return new Angle(a.m_Radians + b.m_Radians);
        }

        public static Angle operator -(Angle a, Angle b)
        {
            return new Angle(a.m_Radians - b.m_Radians);
        }

        public static Angle operator -(Angle a)
        {
            return new Angle(-a.m_Radians);
        }

        public static bool operator <(Angle a, Angle b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool operator >(Angle a, Angle b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator ==(Angle a, Angle b)
        {
            return a.CompareTo(b) == 0;
        }

        public static bool operator !=(Angle a, Angle b)
        {
            return a.CompareTo(b) != 0;
        }

        public static bool operator <=(Angle a, Angle b)
        {
            return a.CompareTo(b) <= 0;
        }

        public static bool operator >=(Angle a, Angle b)
        {
            return a.CompareTo(b) >= 0;
        }
    }
}
