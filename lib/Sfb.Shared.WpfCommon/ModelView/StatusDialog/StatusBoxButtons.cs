namespace CommonWPFLib.ModelView.StatusDialog
{
    /// <summary>
    /// The buttons of a status dialog.
    /// </summary>
    public enum StatusBoxButtons
    {
        /// <summary>
        /// One OK button.
        /// </summary>
        Ok,

        /// <summary>
        /// The same buttons as <see cref="Ok"/>.
        /// </summary>
        OK = Ok,

        /// <summary>
        /// Yes and No.
        /// </summary>
        YesNo
    }
}
