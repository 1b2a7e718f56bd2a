/*
 * Checks the unit value types for angle, temperature and data rate: conversions between scales,
 * splitting into parts, comparisons, arithmetic and formatting, with tolerances on the
 * floating-point results.
 */
using System;
using CALBETOR.Utilities.Units;
using Xunit;

namespace CALBETOR.Tests.Utilities
{
    public class UnitsTests
    {
        [Fact]
        public void AngleConvertsAndSplitsIntoParts()
        {
            // 10° + 30/60 + 36/3600 gives 10.51°.
            var angle = Angle.FromDegrees(10, 30, 36);
            Assert.Equal(10.51, angle.TotalDegrees, 9);
            Assert.Equal(10, angle.Degrees);
            Assert.Equal(30, angle.Arcminutes);
            // The arcseconds come out of floating-point arithmetic, so they are compared to 6
            // decimal places.
            Assert.Equal(36, angle.Arcseconds, 6);
            Assert.Equal(Math.PI, Angle.FromDegrees(180).TotalRadians, 12);

            var negative = Angle.FromDegrees(-1.5);
            // Each part of a negative angle carries the sign: -1.5° splits into -1° and -30'.
            Assert.Equal(-1, negative.Degrees);
            Assert.Equal(-30, negative.Arcminutes);

            // 359° and 358.5° differ by 0.5°, which is within 0.6°.
            Assert.True(Angle.FromDegrees(359).IsNear(Angle.FromDegrees(358.5), Angle.FromDegrees(0.6)));
            // 359° and 1° count as 358° apart, so the comparison does not wrap around 360°.
            Assert.False(Angle.FromDegrees(359).IsNear(Angle.FromDegrees(1), Angle.FromDegrees(5)));
            Assert.True(Angle.FromDegrees(1) < Angle.FromDegrees(2));
            Assert.Equal("45.00\u00b0", Angle.FromDegrees(45).ToString("F2", null));
            // The provider decides the decimal separator, so the German culture gives a comma.
            Assert.Equal("1,5\u00b0", Angle.FromDegrees(1.5).ToString("F1", new System.Globalization.CultureInfo("de-DE")));
        }

        [Fact]
        public void TemperatureConvertsBetweenScales()
        {
            // 273.15 K equals 0 °C.
            Assert.Equal(0, Temperature.FromKelvin(273.15).TotalCelsius, 9);
            Assert.Equal(100, Temperature.FromFahrenheit(212).TotalCelsius, 9);
            // 491.67 °R is the freezing point of water, so it equals 0 °C.
            Assert.Equal(0, Temperature.FromRankine(491.67).TotalCelsius, 9);
            Assert.Equal(212, Temperature.FromCelsius(100).TotalFahrenheit, 9);
            Assert.Equal(30, (Temperature.FromCelsius(20) + Temperature.FromCelsius(10)).TotalCelsius);
            // -1 °C is below Zero, so Zero stands for 0 °C here and not absolute zero.
            Assert.True(Temperature.FromCelsius(-1) < Temperature.Zero);
        }

        [Fact]
        public void DataRateFromDataSizeAndUnits()
        {
            var rate = new DataRate(DataSize.FromMebibytes(1), TimeSpan.FromSeconds(2));
            // 1 MiB is 1,048,576 bytes, and over 2 s that gives 524,288 bytes per second.
            Assert.Equal(524288, rate.TotalBytesPerSecond);
            // Megabits are decimal: 1,000,000 bits / 8 = 125,000 bytes.
            Assert.Equal(125000, DataRate.FromMegabitsPerSecond(1).TotalBytesPerSecond);
            Assert.Equal(8, DataRate.FromKilobytesPerSecond(1).TotalKilobitsPerSecond);
            // 1500 B/s shows as 1.50 kB/s. The expected text is built with string.Format so the
            // decimal separator follows the current culture.
            Assert.Equal(string.Format("{0:F2}[kB/s]", 1.5), new DataRate(1500).ToString());
            Assert.Equal(string.Format("{0:F2}[MB/s]", 2.5), new DataRate(2500000).ToString());
            // A zero duration gives an infinite rate instead of throwing.
            Assert.True(double.IsPositiveInfinity(new DataRate(DataSize.FromMebibytes(1), TimeSpan.Zero).TotalBytesPerSecond));
            Assert.Equal(DataRate.Zero, new DataRate(5) - new DataRate(5));
        }
    }
}
