using System.Collections.Generic;

namespace Sfb.Shared.Communication
{
    /// <summary>
    /// A course with its content tree.
    /// </summary>
    public class CourseDataMessage
    {
        /// <summary>
        /// Gets or sets the oid.
        /// </summary>
        public int ContentOid { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description (RTF).
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the welcome text (RTF).
        /// </summary>
        public string WelcomeText { get; set; }

        /// <summary>
        /// Gets or sets the length of the training period, in days.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Gets or sets the software prefix of the course's virtual machine.
        /// </summary>
        public string SoftwarePrefix { get; set; }

        /// <summary>
        /// Gets or sets the publisher prefix of the course's virtual machine.
        /// </summary>
        public string PublisherPrefix { get; set; }

        /// <summary>
        /// Gets or sets the host and path of the media server the course media are streamed from.
        /// </summary>
        public string MediaServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the modules.
        /// </summary>
        public List<ContentDataMessage> Children { get; set; }
    }
}
