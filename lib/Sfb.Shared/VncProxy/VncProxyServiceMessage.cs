using System.Runtime.Serialization;
using Sfb.VCloud;

namespace Sfb.Shared.VncProxy
{
    /// <summary>
    /// The request and answer of the VncProxy service.
    /// </summary>
    [DataContract]
    public class VncProxyServiceMessage
    {
        /// <summary>
        /// Gets or sets the user the machine is allocated for.
        /// </summary>
        [DataMember]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the course the machine is allocated for.
        /// </summary>
        [DataMember]
        public int CourseOid { get; set; }

        /// <summary>
        /// Gets or sets the token of the allocation, used for keepalive, check, release and the gateway.
        /// </summary>
        [DataMember]
        public string AuthToken { get; set; }

        /// <summary>
        /// Gets or sets why the machine is allocated.
        /// </summary>
        [DataMember]
        public VmAllocationReason AllocationReason { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a disconnect releases the machine.
        /// </summary>
        [DataMember]
        public bool ReleaseVm { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the call succeeded.
        /// </summary>
        [DataMember]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the provisioning state of the machine.
        /// </summary>
        [DataMember]
        public VmProvisioningStatus? VmStatus { get; set; }

        /// <summary>
        /// Gets or sets the error of a failed call.
        /// </summary>
        [DataMember]
        public string Error { get; set; }

        /// <summary>
        /// Gets or sets the message of the call.
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the VNC host of the machine.
        /// </summary>
        [DataMember]
        public string VncHost { get; set; }

        /// <summary>
        /// Gets or sets the VNC port of the machine.
        /// </summary>
        [DataMember]
        public int VncPort { get; set; }

        /// <summary>
        /// Gets or sets the VNC password of the machine.
        /// </summary>
        [DataMember]
        public string VncPass { get; set; }

        /// <summary>
        /// Gets or sets the host of the gateway (repeater).
        /// </summary>
        [DataMember]
        public string GatewayHost { get; set; }

        /// <summary>
        /// Gets or sets the port of the gateway (repeater).
        /// </summary>
        [DataMember]
        public int GatewayPort { get; set; }

        /// <summary>
        /// Gets or sets the RFB encoding to prefer (see EncodingType).
        /// </summary>
        [DataMember]
        public int Encoding { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the machine draws the cursor.
        /// </summary>
        [DataMember]
        public bool UseCursorRemotely { get; set; }
    }
}
