namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// An answer of a multiple-choice task.
    /// </summary>
    public class DTOTestAnswer
    {
        /// <summary>
        /// Gets or sets the oid.
        /// </summary>
        public int Oid { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text { get; set; }
    }
}
