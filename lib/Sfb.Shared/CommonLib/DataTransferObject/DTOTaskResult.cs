namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// The result of one task of a test.
    /// </summary>
    public class DTOTaskResult
    {
        /// <summary>
        /// Gets or sets the oid of the assigned task.
        /// </summary>
        public int AssignedTaskOid { get; set; }

        /// <summary>
        /// Gets or sets the task title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the task was solved correctly.
        /// </summary>
        public bool Correct { get; set; }
    }
}
