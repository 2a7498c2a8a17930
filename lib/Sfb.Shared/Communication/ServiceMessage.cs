namespace Sfb.Shared.Communication
{
    /// <summary>
    /// An answer of the platform that can report an error of its own and has a text for the user.
    /// </summary>
    public abstract class ServiceMessage
    {
        /// <summary>
        /// Gets or sets a value indicating whether the platform reported an error.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the type of the error on the platform.
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Gets the text for the user.
        /// </summary>
        /// <returns>The text.</returns>
        public abstract string GetMessage();

        /// <summary>
        /// Gets the title of <see cref="GetMessage"/>.
        /// </summary>
        /// <returns>The title.</returns>
        public abstract string GetTitle();
    }
}
