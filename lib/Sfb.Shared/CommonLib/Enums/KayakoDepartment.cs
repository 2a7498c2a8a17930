namespace CommonLib.Enums
{
    /// <summary>
    /// The helpdesk department a ticket is sent to.
    /// </summary>
    public enum KayakoDepartment
    {
        /// <summary>
        /// Learner support (HelpMe requests).
        /// </summary>
        Support,

        /// <summary>
        /// Error reports sent from the error dialog.
        /// </summary>
        ErrorReport
    }
}
