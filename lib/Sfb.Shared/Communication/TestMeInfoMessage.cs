namespace Sfb.Shared.Communication
{
    /// <summary>
    /// Whether a learner may start the test of a training, with the platform's explanation.
    /// </summary>
    public class TestMeInfoMessage : ServiceMessage
    {
        /// <summary>
        /// Gets or sets a value indicating whether the test may be started.
        /// </summary>
        public bool? IsTestMeAllowed { get; set; }

        /// <summary>
        /// Gets or sets the title of the explanation.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the explanation.
        /// </summary>
        public string Message { get; set; }

        /// <inheritdoc />
        public override string GetMessage()
        {
            return this.Message;
        }

        /// <inheritdoc />
        public override string GetTitle()
        {
            return this.Title;
        }
    }
}
