using System.Collections.Generic;

namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// The answers a learner chose for a multiple-choice task.
    /// </summary>
    public class DTOMultipleChoiceResult
    {
        /// <summary>
        /// Gets or sets the oid of the assigned task.
        /// </summary>
        public int AssignedTaskOid { get; set; }

        /// <summary>
        /// Gets or sets the oids of the chosen answers.
        /// </summary>
        public List<int> SelectedAnswerOids { get; set; } = new List<int>();
    }
}
