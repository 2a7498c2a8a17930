using System;
using CommonLib.Enums;

namespace Sfb.Shared.Offline.Progress
{
    /// <summary>
    /// The progress of one step.
    /// </summary>
    public class StepProgressData
    {
        /// <summary>
        /// Gets or sets the step oid.
        /// </summary>
        public int StepOid { get; set; }

        /// <summary>
        /// Gets or sets the training oid.
        /// </summary>
        public int? TrainingOid { get; set; }

        /// <summary>
        /// Gets or sets the progress state.
        /// </summary>
        public Status ProgressStatus { get; set; }

        /// <summary>
        /// Gets or sets the time of the last change.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the time the step was started.
        /// </summary>
        public DateTime? Start { get; set; }

        /// <summary>
        /// Gets or sets the time the step was completed; null while it is not.
        /// </summary>
        public DateTime? End { get; set; }
    }
}
