namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// An answer of a multiple-choice task that the learner can tick.
    /// </summary>
    public class TestMeAnswerViewModel
    {
        /// <summary>
        /// Gets or sets the answer oid.
        /// </summary>
        public int Oid { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the learner chose the answer.
        /// </summary>
        public bool IsChecked { get; set; }
    }
}
