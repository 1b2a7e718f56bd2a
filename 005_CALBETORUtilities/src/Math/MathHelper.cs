using System;

namespace CALBETOR.Utilities.Math {
  /// <summary>
  /// Clamp checks the minimum first, so when the minimum exceeds the maximum, values below the
  /// minimum return the minimum and all others return the maximum.
  /// </summary>
  public static class MathHelper {
    /// <summary>
    /// Clamps a value between a minimum and maximum value.
    /// </summary>
    /// <typeparam name="T">The type of value to clamp.</typeparam>
    /// <param name="value">The value to clamp.</param>
    /// <param name="minimum">The minimum value to clamp between.</param>
    /// <param name="maximum">The maximum value to clamp between.</param>
    /// <returns>The clamped value.</returns>
    public static T Clamp<T>(T value, T minimum, T maximum) where T : IComparable<T> {
      if (value.CompareTo(minimum) < 0) {
        return minimum;
      }

      if (value.CompareTo(maximum) > 0) {
        return maximum;
      }

      return value;
    }
  }
}
