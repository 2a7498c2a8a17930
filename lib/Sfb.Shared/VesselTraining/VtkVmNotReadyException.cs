using System;

namespace Sfb.Shared.VesselTraining
{
    /// <summary>
    /// The requested virtual machine is not ready yet; the request may be repeated.
    /// </summary>
    public class VtkVmNotReadyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VtkVmNotReadyException"/> class.
        /// </summary>
        /// <param name="message">The host's message.</param>
        public VtkVmNotReadyException(string message)
            : base(message)
        {
        }
    }
}
