using System.Runtime.Serialization;

namespace Sfb.Shared.VesselTraining.HostApi
{
    /// <summary>
    /// The JSON answer of the VTK host API.
    /// </summary>
    [DataContract]
    public class VtkVmResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether the machine is ready (accepts VNC connections).
        /// </summary>
        [DataMember]
        public bool Ready { get; set; }

        /// <summary>
        /// Gets or sets the host's message, e.g. why the machine is not ready.
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the VNC host of the machine.
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the VNC port of the machine.
        /// </summary>
        [DataMember]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the VNC password of the machine.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the cursor is drawn locally.
        /// </summary>
        [DataMember]
        public bool CursorLocal { get; set; }
    }
}
