using System.Runtime.Serialization;

namespace Sfb.Shared.VesselTraining.HostApi
{
    /// <summary>
    /// The JSON body of every call to the VTK host API (vm/request, vm/keepalive, vm/disconnect).
    /// </summary>
    [DataContract]
    public class VtkVmRequest
    {
        /// <summary>
        /// Gets or sets the user (request, keepalive).
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the course (request).
        /// </summary>
        [DataMember]
        public int CourseOid { get; set; }

        /// <summary>
        /// Gets or sets the prefix of the machine's software configuration.
        /// </summary>
        [DataMember]
        public string SoftwarePrefix { get; set; }

        /// <summary>
        /// Gets or sets the prefix of the machine's publisher configuration.
        /// </summary>
        [DataMember]
        public string PublisherPrefix { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a disconnect releases the machine (disconnect).
        /// </summary>
        [DataMember]
        public bool Release { get; set; }
    }
}
