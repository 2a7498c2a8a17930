namespace CommonLib.Enums
{
    /// <summary>
    /// The payment state of an order.
    /// </summary>
    public enum PaymentStatus
    {
        /// <summary>
        /// Not paid (the default).
        /// </summary>
        Unpaid,

        /// <summary>
        /// Paid.
        /// </summary>
        Paid
    }
}
