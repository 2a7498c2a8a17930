using System;
using CommonLib.Enums;

namespace Sfb.Shared.Communication
{
    /// <summary>
    /// A training (order) of a customer.
    /// </summary>
    public class TrainingDataMessage
    {
        /// <summary>
        /// Gets or sets the oid.
        /// </summary>
        public int? TrainingOid { get; set; }

        /// <summary>
        /// Gets or sets the oid of the training period.
        /// </summary>
        public int? PeriodOid { get; set; }

        /// <summary>
        /// Gets or sets the order reference number.
        /// </summary>
        public int? OrderOid { get; set; }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        public Language Language { get; set; }

        /// <summary>
        /// Gets or sets the course.
        /// </summary>
        public CourseDataMessage CourseData { get; set; }

        /// <summary>
        /// Gets or sets the start of the training period.
        /// </summary>
        public DateTime? CourseStartDate { get; set; }

        /// <summary>
        /// Gets or sets the length of the training period, in days.
        /// </summary>
        public int? PeriodDurationDays { get; set; }

        /// <summary>
        /// Gets or sets the state of GuideMe.
        /// </summary>
        public FunctionStatus? GuideMe { get; set; }

        /// <summary>
        /// Gets or sets the state of FreePlay.
        /// </summary>
        public FunctionStatus? Freeplay { get; set; }

        /// <summary>
        /// Gets or sets the state of TestMe.
        /// </summary>
        public FunctionStatus? TestMe { get; set; }

        /// <summary>
        /// Gets or sets the state of QuizMe.
        /// </summary>
        public FunctionStatus? QuizMe { get; set; }

        /// <summary>
        /// Gets or sets the payment state.
        /// </summary>
        public PaymentStatus PaymentStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the course may not be used from the customer's country.
        /// </summary>
        public bool? IsForbiddenCountry { get; set; }

        /// <summary>
        /// Gets or sets the folder of the offline course content.
        /// </summary>
        public string OfflineContentDataPath { get; set; }

        /// <summary>
        /// Gets or sets the oid of the last step worked on.
        /// </summary>
        public int? LastStepOid { get; set; }
    }
}
