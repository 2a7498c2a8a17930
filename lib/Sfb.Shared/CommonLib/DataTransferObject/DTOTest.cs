using System.Collections.Generic;

namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// A test (exam) generated for a learner.
    /// </summary>
    public class DTOTest
    {
        /// <summary>
        /// Gets or sets the exam oid.
        /// </summary>
        public int Oid { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description shown before the first task.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the tasks, in the order they are worked through.
        /// </summary>
        public List<DTOTestTask> Tasks { get; set; } = new List<DTOTestTask>();
    }
}
