using System;

namespace Sfb.Shared.Policy
{
    /// <summary>
    /// Guards for arguments.
    /// </summary>
    public static class Argument
    {
        /// <summary>
        /// Throws when the value is null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name of the value.</param>
        /// <exception cref="ArgumentNullException">The value is null.</exception>
        public static void IsNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
