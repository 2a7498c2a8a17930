namespace Sfb.Shared.Communication
{
    /// <summary>
    /// The help text shown in the HelpMe window.
    /// </summary>
    public class HelpMeMessage
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the help text.
        /// </summary>
        public string Text { get; set; }
    }
}
