namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// The result of a whole test.
    /// </summary>
    public class DTOOverallResult
    {
        /// <summary>
        /// Gets or sets the exam oid.
        /// </summary>
        public int ExamOid { get; set; }

        /// <summary>
        /// Gets or sets the number of tasks solved correctly.
        /// </summary>
        public int CorrectTasks { get; set; }

        /// <summary>
        /// Gets or sets the number of tasks.
        /// </summary>
        public int TotalTasks { get; set; }

        /// <summary>
        /// Gets or sets the share of correct tasks, in percent.
        /// </summary>
        public int Percentage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the test is passed.
        /// </summary>
        public bool Passed { get; set; }
    }
}
