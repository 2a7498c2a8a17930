// STAND-IN: the test of a course (stubs/Platform/Data/Tests.xml).
using System.Collections.Generic;

namespace Sfb.Stubs.Platform
{
    /// <summary>
    /// The test of a course on the platform stand-in.
    /// </summary>
    public class PlatformTest
    {
        /// <summary>
        /// Gets or sets the oid of the course.
        /// </summary>
        public int CourseOid { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description shown before the first task.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the share of right tasks needed to pass, in percent.
        /// </summary>
        public int PassPercentage { get; set; }

        /// <summary>
        /// Gets or sets the tasks.
        /// </summary>
        public List<PlatformTask> Tasks { get; set; } = new List<PlatformTask>();
    }
}
