using System;

namespace CALBETOR.Utilities.Events
{
    /// <summary>
    /// EventArgs class containing an old and new property value of type T.
    /// </summary>
    /// <typeparam name="T">Type of old and new property value.</typeparam>
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initialize a new instance of type PropertyChangedEventArgs{T}.
        /// </summary>
        public PropertyChangedEventArgs(T oldValue, T newValue)
        {
            // Values are stored as given; for a reference type the args hold the same object, not
            // a copy.
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        /// <summary>
        /// Old property value.
        /// </summary>
        public T OldValue { get; private set; }

        /// <summary>
        /// New property value.
        /// </summary>
        public T NewValue { get; private set; }
    }
}
