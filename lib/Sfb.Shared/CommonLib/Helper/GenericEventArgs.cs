using System;

namespace CommonLib.Helper
{
    /// <summary>
    /// Event data carrying one value.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public class GenericEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericEventArgs{T}"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public GenericEventArgs(T value)
        {
            this.Value1 = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public T Value1 { get; }
    }
}
