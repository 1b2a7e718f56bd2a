/*
 * Represents a temperature as a single Celsius double and derives the Kelvin, Fahrenheit and
 * Rankine readings from it on demand. The From factories invert those formulas, so every value is
 * stored as Celsius, and equality, ordering, hashing and arithmetic all act on that one field. For
 * example, 100 °C reads as 373.15 K, 212 °F and 671.67 °R.
 */
using System;

namespace CALBETOR.Utilities.Units {
	public struct Temperature : IEquatable<Temperature>, IComparable<Temperature> {
		[NonSerialized]
		public static readonly Temperature MaxValue = new Temperature(double.MaxValue);

		[NonSerialized]
		public static readonly Temperature MinValue = new Temperature(double.MinValue);

		/// <summary>
		/// Zero is the default struct, which means 0 °C rather than absolute zero.
		/// </summary>
		[NonSerialized]
		public static readonly Temperature Zero = default(Temperature);

		[NonSerialized]
		private const double FahrenheitPerCelsius = 1.8;

		[NonSerialized]
		private const double CelsiusToFahrenheitShiftAmount = 32.0;

		[NonSerialized]
		private const double CelsiusToKelvinShiftAmount = 273.15;

		[NonSerialized]
		private const double FahrenheitToRankineShiftAmount = 459.67;

		/// <summary>
		/// This is the only state, and the struct is immutable, so every operator returns a new
		/// value.
		/// </summary>
		private readonly double m_DegreesCelsius;

		public double TotalCelsius {
			get {
				return this.m_DegreesCelsius;
			}
		}

		public double TotalKelvin {
			get {
				return this.TotalCelsius + CelsiusToKelvinShiftAmount;
			}
		}

		public double TotalFahrenheit {
			get {
				return this.m_DegreesCelsius * FahrenheitPerCelsius + CelsiusToFahrenheitShiftAmount;
			}
		}

		public double TotalRankine {
			get {
				// Rankine is built on Fahrenheit, so 100 °C gives 212 + 459.67 = 671.67.
				return this.TotalFahrenheit + FahrenheitToRankineShiftAmount;
			}
		}

		public Temperature(double degreesCelsius) {
			this.m_DegreesCelsius = degreesCelsius;
		}

		public override bool Equals(object obj) {
			if (!(obj is Temperature))
				return false;
			return this.Equals((Temperature)obj);
		}

		public bool Equals(Temperature other) {
			return this.m_DegreesCelsius == other.m_DegreesCelsius;
		}

		public int CompareTo(Temperature other) {
			return this.m_DegreesCelsius.CompareTo(other.m_DegreesCelsius);
		}

		public override int GetHashCode() {
			return this.m_DegreesCelsius.GetHashCode();
		}

		public override string ToString() {
			return string.Format("{0}[°C]", this.TotalCelsius);
		}

		public static Temperature FromKelvin(double value) {
			return new Temperature(value - CelsiusToKelvinShiftAmount);
		}

		public static Temperature FromCelsius(double value) {
			return new Temperature(value);
		}

		public static Temperature FromFahrenheit(double value) {
			return new Temperature((value - CelsiusToFahrenheitShiftAmount) / FahrenheitPerCelsius);
		}

		public static Temperature FromRankine(double value) {
			// Both offsets are subtracted before scaling: 671.67 °R gives (671.67 - 32 - 459.67) /
			// 1.8 = 100 °C.
			return new Temperature((value - CelsiusToFahrenheitShiftAmount - FahrenheitToRankineShiftAmount) / FahrenheitPerCelsius);
		}

		/// <summary>
		/// Raw Celsius values are added, so FromKelvin(10) + FromKelvin(20) is -263.15 + -253.15 =
		/// -516.3 °C, not 30 K.
		/// </summary>
		public static Temperature operator +(Temperature a, Temperature b) {
			return new Temperature(a.m_DegreesCelsius + b.m_DegreesCelsius);
		}

		public static Temperature operator -(Temperature a, Temperature b) {
			return new Temperature(a.m_DegreesCelsius - b.m_DegreesCelsius);
		}

		public static Temperature operator -(Temperature a) {
			return new Temperature(-a.m_DegreesCelsius);
		}

		/// <summary>
		/// These operators go through CompareTo, which follows double.CompareTo and so orders NaN
		/// below every other value.
		/// </summary>
		public static bool operator <(Temperature a, Temperature b) {
			return (a.CompareTo(b) < 0);
		}

		public static bool operator >(Temperature a, Temperature b) {
			return (a.CompareTo(b) > 0);
		}

		public static bool operator ==(Temperature a, Temperature b) {
			return (a.CompareTo(b) == 0);
		}

		public static bool operator !=(Temperature a, Temperature b) {
			return (a.CompareTo(b) != 0);
		}

		public static bool operator <=(Temperature a, Temperature b) {
			return (a.CompareTo(b) <= 0);
		}

		public static bool operator >=(Temperature a, Temperature b) {
			return (a.CompareTo(b) >= 0);
		}
	}
}
