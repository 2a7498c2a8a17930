namespace Sfb.Shared.Offline.User
{
    /// <summary>
    /// The training of an offline order.
    /// </summary>
    public class TrainingData
    {
        /// <summary>
        /// Gets or sets the training oid.
        /// </summary>
        public int? TrainingOid { get; set; }

        /// <summary>
        /// Gets or sets the course oid.
        /// </summary>
        public int? CourseOid { get; set; }

        /// <summary>
        /// Gets or sets the course name.
        /// </summary>
        public string CourseName { get; set; }

        /// <summary>
        /// Gets or sets the course title.
        /// </summary>
        public string CourseTitle { get; set; }

        /// <summary>
        /// Gets or sets the course description.
        /// </summary>
        public string CourseDescription { get; set; }

        /// <summary>
        /// Gets or sets the course welcome text.
        /// </summary>
        public string CourseWellcomeText { get; set; }
    }
}
