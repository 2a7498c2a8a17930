using System;
using System.Collections.Generic;
using CommonLib.Enums;
using Sfb.Shared.Offline.Progress;

namespace Sfb.Shared.Offline.User
{
    /// <summary>
    /// An order of an offline package, with the learner's progress.
    /// </summary>
    public class OrderData
    {
        /// <summary>
        /// Gets or sets the order reference number.
        /// </summary>
        public int? PaymentOid { get; set; }

        /// <summary>
        /// Gets or sets the payment state.
        /// </summary>
        public PaymentStatus PaymentStatus { get; set; }

        /// <summary>
        /// Gets or sets the training.
        /// </summary>
        public TrainingData Training { get; set; }

        /// <summary>
        /// Gets or sets the start of the training period.
        /// </summary>
        public DateTime? TrainingStartDate { get; set; }

        /// <summary>
        /// Gets or sets the length of the training period, in days.
        /// </summary>
        public int? TrainingDuration { get; set; }

        /// <summary>
        /// Gets or sets the folder of the offline course content.
        /// </summary>
        public string OfflineContentDataPath { get; set; }

        /// <summary>
        /// Gets or sets the progress of the steps.
        /// </summary>
        public List<StepProgressData> TrainingProgress { get; set; } = new List<StepProgressData>();

        /// <summary>
        /// Gets or sets the step last worked on.
        /// </summary>
        public StepProgressData LastStep { get; set; }
    }
}
