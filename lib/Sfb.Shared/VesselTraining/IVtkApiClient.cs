using System.Threading.Tasks;

namespace Sfb.Shared.VesselTraining
{
    /// <summary>
    /// The VTK host's virtual machine service: request a machine for a course, keep it alive, disconnect or release it.
    /// </summary>
    public interface IVtkApiClient
    {
        /// <summary>
        /// Requests the virtual machine of a course.
        /// </summary>
        /// <param name="userName">The user.</param>
        /// <param name="courseOid">The course.</param>
        /// <param name="softwarePrefix">The prefix of the machine's software configuration.</param>
        /// <param name="publisherPrefix">The prefix of the machine's publisher configuration.</param>
        /// <returns>The VNC address, port and password of the machine, and whether the cursor is drawn locally.</returns>
        /// <exception cref="VtkVmNotReadyException">The machine is not ready yet.</exception>
        Task<(string Address, int Port, string Password, bool CursorLocal)> RequestVmAsync(string userName, int courseOid, string softwarePrefix, string publisherPrefix);

        /// <summary>
        /// Disconnects from the machine, or releases it.
        /// </summary>
        /// <param name="softwarePrefix">The prefix of the machine's software configuration.</param>
        /// <param name="publisherPrefix">The prefix of the machine's publisher configuration.</param>
        /// <param name="release">if set to <c>true</c> the machine is released.</param>
        /// <returns>The call.</returns>
        Task DisconnectVirtualMachine(string softwarePrefix, string publisherPrefix, bool release);

        /// <summary>
        /// Keeps the machine of the user allocated.
        /// </summary>
        /// <param name="userName">The user.</param>
        /// <param name="softwarePrefix">The prefix of the machine's software configuration.</param>
        /// <param name="publisherPrefix">The prefix of the machine's publisher configuration.</param>
        /// <returns>The call.</returns>
        Task KeepaliveVirtualMachine(string userName, string softwarePrefix, string publisherPrefix);
    }
}
