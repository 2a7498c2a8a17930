// STAND-IN: the server side of the VncProxy service contract (the same names and actions as the client's generated contract).
using System.ServiceModel;
using Sfb.Shared.VncProxy;

namespace Sfb.Stubs.Platform.VncProxy
{
    /// <summary>
    /// The VncProxy service: allocate, disconnect or release, keep alive and check a virtual machine by its AuthToken.
    /// </summary>
    [ServiceContract(Name = "IVncProxyService", Namespace = "http://tempuri.org/")]
    public interface IVncProxyService
    {
        /// <summary>
        /// Allocates the virtual machine for a user, or hands out the user's allocation again for a known AuthToken.
        /// </summary>
        /// <param name="message">Username, CourseOid, AllocationReason and (to reconnect) AuthToken.</param>
        /// <returns>The machine's VNC and gateway data and the AuthToken.</returns>
        [OperationContract(Action = "http://tempuri.org/IVncProxyService/AllocateVirtualMachine", ReplyAction = "http://tempuri.org/IVncProxyService/AllocateVirtualMachineResponse")]
        [FaultContract(typeof(VncProxyServiceMessage), Action = "http://tempuri.org/IVncProxyService/AllocateVirtualMachineVncProxyServiceMessageFault", Name = "VncProxyServiceMessage", Namespace = "http://schemas.datacontract.org/2004/07/Sfb.Shared.VncProxy")]
        VncProxyServiceMessage AllocateVirtualMachine(VncProxyServiceMessage message);

        /// <summary>
        /// Disconnects from the machine; releases it when ReleaseVm is set.
        /// </summary>
        /// <param name="message">Username, AuthToken and ReleaseVm.</param>
        /// <returns>Success.</returns>
        [OperationContract(Action = "http://tempuri.org/IVncProxyService/DisconnectVirtualMachine", ReplyAction = "http://tempuri.org/IVncProxyService/DisconnectVirtualMachineResponse")]
        [FaultContract(typeof(VncProxyServiceMessage), Action = "http://tempuri.org/IVncProxyService/DisconnectVirtualMachineVncProxyServiceMessageFault", Name = "VncProxyServiceMessage", Namespace = "http://schemas.datacontract.org/2004/07/Sfb.Shared.VncProxy")]
        VncProxyServiceMessage DisconnectVirtualMachine(VncProxyServiceMessage message);

        /// <summary>
        /// Keeps the allocation alive.
        /// </summary>
        /// <param name="message">Username and AuthToken.</param>
        /// <returns>Success.</returns>
        [OperationContract(Action = "http://tempuri.org/IVncProxyService/KeepaliveVirtualMachine", ReplyAction = "http://tempuri.org/IVncProxyService/KeepaliveVirtualMachineResponse")]
        [FaultContract(typeof(VncProxyServiceMessage), Action = "http://tempuri.org/IVncProxyService/KeepaliveVirtualMachineVncProxyServiceMessageFault", Name = "VncProxyServiceMessage", Namespace = "http://schemas.datacontract.org/2004/07/Sfb.Shared.VncProxy")]
        VncProxyServiceMessage KeepaliveVirtualMachine(VncProxyServiceMessage message);

        /// <summary>
        /// Tells the state of the allocated machine.
        /// </summary>
        /// <param name="message">Username and AuthToken.</param>
        /// <returns>Success and VmStatus.</returns>
        [OperationContract(Action = "http://tempuri.org/IVncProxyService/CheckVirtualMachine", ReplyAction = "http://tempuri.org/IVncProxyService/CheckVirtualMachineResponse")]
        [FaultContract(typeof(VncProxyServiceMessage), Action = "http://tempuri.org/IVncProxyService/CheckVirtualMachineVncProxyServiceMessageFault", Name = "VncProxyServiceMessage", Namespace = "http://schemas.datacontract.org/2004/07/Sfb.Shared.VncProxy")]
        VncProxyServiceMessage CheckVirtualMachine(VncProxyServiceMessage message);
    }
}
