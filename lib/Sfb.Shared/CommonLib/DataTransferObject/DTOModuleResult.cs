namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// The result of the tasks of one module of a test.
    /// </summary>
    public class DTOModuleResult
    {
        /// <summary>
        /// Gets or sets the module title.
        /// </summary>
        public string ModuleTitle { get; set; }

        /// <summary>
        /// Gets or sets the number of tasks solved correctly.
        /// </summary>
        public int CorrectTasks { get; set; }

        /// <summary>
        /// Gets or sets the number of tasks.
        /// </summary>
        public int TotalTasks { get; set; }
    }
}
