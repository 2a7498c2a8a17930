namespace CommonLib.Enums
{
    /// <summary>
    /// The state of a function (mode) of an order.
    /// </summary>
    public enum FunctionStatus
    {
        /// <summary>
        /// The function can be used.
        /// </summary>
        Enabled,

        /// <summary>
        /// The function is shown but cannot be used.
        /// </summary>
        Disabled,

        /// <summary>
        /// The function is not shown.
        /// </summary>
        Hidden
    }
}
