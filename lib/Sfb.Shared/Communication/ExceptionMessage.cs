namespace Sfb.Shared.Communication
{
    /// <summary>
    /// The platform's text for an error, asked for by the error's type name.
    /// </summary>
    public class ExceptionMessage
    {
        /// <summary>
        /// Gets or sets the full type name of the error.
        /// </summary>
        public string ExceptionName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the platform has a text for the error.
        /// </summary>
        public bool Exists { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is offered to send the error.
        /// </summary>
        public bool ShowSendErrorDialog { get; set; }
    }
}
