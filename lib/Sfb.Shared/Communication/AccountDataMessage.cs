using System.Collections.Generic;

namespace Sfb.Shared.Communication
{
    /// <summary>
    /// The account data of a customer: trainings, media servers and the VTK licence; as a request it names what is asked for.
    /// </summary>
    public class AccountDataMessage
    {
        /// <summary>
        /// Gets or sets the oid of the customer.
        /// </summary>
        public int? UserOid { get; set; }

        /// <summary>
        /// Gets or sets the trainings (orders).
        /// </summary>
        public List<TrainingDataMessage> Trainings { get; set; } = new List<TrainingDataMessage>();

        /// <summary>
        /// Gets or sets the media servers.
        /// </summary>
        public List<MediaServiceDataMessage> MediaServers { get; set; } = new List<MediaServiceDataMessage>();

        /// <summary>
        /// Gets or sets the VTK licence state.
        /// </summary>
        public VtkDataMessage VtkData { get; set; }
    }
}
