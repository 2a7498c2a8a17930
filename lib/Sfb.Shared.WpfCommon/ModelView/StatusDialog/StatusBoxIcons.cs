namespace CommonWPFLib.ModelView.StatusDialog
{
    /// <summary>
    /// The icon of a status dialog.
    /// </summary>
    public enum StatusBoxIcons
    {
        /// <summary>
        /// An information.
        /// </summary>
        Information,

        /// <summary>
        /// The same icon as <see cref="Information"/>.
        /// </summary>
        Info = Information,

        /// <summary>
        /// A question.
        /// </summary>
        Question,

        /// <summary>
        /// A warning.
        /// </summary>
        Warning,

        /// <summary>
        /// The same icon as <see cref="Warning"/>.
        /// </summary>
        Exclamation = Warning,

        /// <summary>
        /// The same icon as <see cref="Warning"/> (the error box of the offline data dialogs).
        /// </summary>
        MessageBox = Warning,

        /// <summary>
        /// An error.
        /// </summary>
        Error,

        /// <summary>
        /// The same icon as <see cref="Error"/>.
        /// </summary>
        Stop = Error,

        /// <summary>
        /// Please wait.
        /// </summary>
        Hourglass
    }
}
