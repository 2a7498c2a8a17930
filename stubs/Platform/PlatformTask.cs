// STAND-IN: a test task with its right answers (stubs/Platform/Data/Tests.xml).
using System.Collections.Generic;
using CommonLib.DataTransferObject;

namespace Sfb.Stubs.Platform
{
    /// <summary>
    /// A multiple-choice task of the platform stand-in.
    /// </summary>
    public class PlatformTask
    {
        /// <summary>
        /// Gets or sets the oids of the right answers.
        /// </summary>
        public List<int> RightAnswerOids { get; set; } = new List<int>();

        /// <summary>
        /// Gets or sets the task as the learner gets it.
        /// </summary>
        public DTOTestTask Task { get; set; }
    }
}
