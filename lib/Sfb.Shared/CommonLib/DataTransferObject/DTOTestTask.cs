using System.Collections.Generic;

namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// A task of a test: multiple choice when it has answers, else a practical task on the virtual machine.
    /// </summary>
    public class DTOTestTask
    {
        /// <summary>
        /// Gets or sets the oid of the task assigned to the learner.
        /// </summary>
        public int AssignedTaskOid { get; set; }

        /// <summary>
        /// Gets or sets the title of the module the task belongs to.
        /// </summary>
        public string ModuleTitle { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the task text.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the time allowed, in seconds.
        /// </summary>
        public int DurationSeconds { get; set; }

        /// <summary>
        /// Gets or sets the answers to choose from; empty for a practical task.
        /// </summary>
        public List<DTOTestAnswer> Answers { get; set; } = new List<DTOTestAnswer>();
    }
}
