// STAND-IN: a user account of the platform (stubs/Platform/Data/Users.xml).
using System.Collections.Generic;
using CommonLib.DataTransferObject;
using Sfb.Shared.Communication;

namespace Sfb.Stubs.Platform
{
    /// <summary>
    /// A user of the platform stand-in: the customer, the password and the trainings (orders).
    /// </summary>
    public class PlatformUser
    {
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the customer (a supervisor has the role "Supervisor").
        /// </summary>
        public DTOCustomer Customer { get; set; }

        /// <summary>
        /// Gets or sets the trainings; their course is named by <c>CourseData.ContentOid</c>, their last step by <c>LastStepOid</c>.
        /// </summary>
        public List<TrainingDataMessage> Trainings { get; set; } = new List<TrainingDataMessage>();
    }
}
