using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace CALBETOR.Utilities.Language {
  /// <summary>
  /// Holds a value that must stay within an inclusive minimum and maximum. The bounds and the reset
  /// value are fixed after construction.
  /// </summary>
  [Serializable]
  public class Rangeable<T> where T : IComparable<T> {

    #region Fields

    private readonly T m_MaximumValue;
    private readonly T m_MinimumValue;
    private readonly T m_ResetValue;
    private T m_Value;

    #endregion //Fields

    #region Constructors

    /// <summary>
    /// Creates a new instance of the type, with its 
    /// fields set to the supplied values.
    /// </summary>
    public Rangeable(T value, T minimumValue, T maximumValue) {
      // Only the value is checked. The bounds are not checked against each other.
      if ((value.CompareTo(minimumValue) < 0) || (value.CompareTo(maximumValue) > 0)) {
        throw new ArgumentOutOfRangeException("value", "value must be in range MinimumValue <= value <= MaximumValue");
      }
      m_MaximumValue = maximumValue;
      m_MinimumValue = minimumValue;
      m_Value = value;
      // When no reset value is given, default(T) is used, such as 0 for numeric types. That value
      // may lie outside the range.
      m_ResetValue = default(T);
    }

    /// <summary>
    /// Creates a new instance of the type, with its 
    /// fields set to the supplied values.
    /// </summary>
    public Rangeable(T value, T minimumValue, T maximumValue, T resetValue) {
      if ((value.CompareTo(minimumValue) < 0) || (value.CompareTo(maximumValue) > 0)) {
        throw new ArgumentOutOfRangeException("value", "value must be in range MinimumValue <= value <= MaximumValue");
      }
      m_MaximumValue = maximumValue;
      m_MinimumValue = minimumValue;
      m_Value = value;
      m_ResetValue = resetValue;
    }

    #endregion //Constructors

    #region Properties

    /// <summary>
    /// Gets the maximum value that m_Value can be.
    /// </summary>
    public T MaximumValue {
      get { return (m_MaximumValue); }
    }

    /// <summary>
    /// Gets the minimum value that m_Value can be.
    /// </summary>
    public T MinimumValue {
      get { return (m_MinimumValue); }
    }

    /// <summary>
    /// Gets the reset value supplied at construction.
    /// </summary>
    public T ResetValue {
      get { return (m_ResetValue); }
    }

    /// <summary>
    /// Gets or sets the value of m_Value.
    /// </summary>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// If value is set to a number outside of its minimum or maximum value.
    /// </exception>
    public T Value {
      get { return (m_Value); }

      // Assignments outside the inclusive bounds throw and leave the current value unchanged.
      set {
        if ((value.CompareTo(MinimumValue) < 0) ||
            (value.CompareTo(MaximumValue) > 0)) {
          throw new ArgumentOutOfRangeException
            ("value", "value must be in range MinimumValue <= value <= MaximumValue");
        }
        m_Value = value;
      }
    }

    #endregion //Properties

    #region Public Members

    /// <summary>
    /// Allows implicit conversion from Rangeable to type T.
    /// </summary>
    public static implicit operator T(Rangeable<T> value) { return (value.m_Value); }

    #endregion //Public Members
  }
}
