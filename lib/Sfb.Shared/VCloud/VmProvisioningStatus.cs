namespace Sfb.VCloud
{
    /// <summary>
    /// The provisioning state of a virtual machine.
    /// </summary>
    public enum VmProvisioningStatus
    {
        /// <summary>
        /// No machine is being provisioned.
        /// </summary>
        None,

        /// <summary>
        /// The machine is being provisioned.
        /// </summary>
        Provisioning,

        /// <summary>
        /// The machine is ready.
        /// </summary>
        Ready,

        /// <summary>
        /// Provisioning failed.
        /// </summary>
        Error
    }
}
