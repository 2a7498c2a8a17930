// STAND-IN: the VncProxy service that allocates virtual machines (WCF, basicHttpBinding), with its gateway.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Sfb.Shared.VncProxy;
using Sfb.Stubs.Platform.Vm;
using Sfb.VCloud;

namespace Sfb.Stubs.Platform.VncProxy
{
    /// <summary>
    /// Hands out the configured VNC server as the virtual machine under an AuthToken and tracks the allocations.
    /// The binding sends no credentials, so a call is accepted when its AuthToken is allocated to its Username;
    /// anything else fails with a FaultException of VncProxyServiceMessage. Allocations without a call for
    /// <see cref="VmSettings.AllocationTimeout"/> are dropped.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class VncProxyService : IVncProxyService
    {
        private readonly VmSettings settings;

        private readonly Dictionary<string, Allocation> allocations = new Dictionary<string, Allocation>();

        private ServiceHost host;

        private VncGateway gateway;

        /// <summary>
        /// Initializes a new instance of the <see cref="VncProxyService"/> class.
        /// </summary>
        /// <param name="settings">The machine and the addresses.</param>
        public VncProxyService(VmSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Opens the service at <see cref="VmSettings.VncProxyUrl"/> and starts the gateway.
        /// </summary>
        public void Start()
        {
            this.host = new ServiceHost(this);
            this.host.AddServiceEndpoint(typeof(IVncProxyService), new BasicHttpBinding(), this.settings.VncProxyUrl);
            this.host.Open();
            this.gateway = new VncGateway(this, this.settings);
            this.gateway.Start();
            Console.WriteLine($"VncProxy service at {this.settings.VncProxyUrl}, gateway on port {this.settings.GatewayPort}");
        }

        /// <summary>
        /// Stops the gateway (dropping its connections) and closes the service.
        /// </summary>
        public void Stop()
        {
            this.gateway?.Stop();
            this.host?.Close();
        }

        /// <inheritdoc />
        public VncProxyServiceMessage AllocateVirtualMachine(VncProxyServiceMessage message)
        {
            string token;
            lock (this.allocations)
            {
                this.Expire();
                token = message.AuthToken != null && this.allocations.TryGetValue(message.AuthToken, out var known) && known.UserName == message.Username
                    ? message.AuthToken
                    : Guid.NewGuid().ToString("N");
                this.allocations[token] = new Allocation { UserName = message.Username, LastCall = DateTime.UtcNow };
            }

            return new VncProxyServiceMessage
            {
                Success = true,
                VmStatus = VmProvisioningStatus.Ready,
                Username = message.Username,
                CourseOid = message.CourseOid,
                AllocationReason = message.AllocationReason,
                AuthToken = token,
                VncHost = this.settings.VncHost,
                VncPort = this.settings.VncPort,
                VncPass = this.settings.VncPassword,
                GatewayHost = this.settings.GatewayHost,
                GatewayPort = this.settings.GatewayPort,
                Encoding = this.settings.Encoding,
                UseCursorRemotely = this.settings.UseCursorRemotely,
            };
        }

        /// <inheritdoc />
        public VncProxyServiceMessage DisconnectVirtualMachine(VncProxyServiceMessage message)
        {
            lock (this.allocations)
            {
                this.CheckAllocation(message);
                if (message.ReleaseVm)
                {
                    this.allocations.Remove(message.AuthToken);
                }
            }

            return new VncProxyServiceMessage { Success = true, Username = message.Username, Message = message.ReleaseVm ? "Released" : "Disconnected" };
        }

        /// <inheritdoc />
        public VncProxyServiceMessage KeepaliveVirtualMachine(VncProxyServiceMessage message)
        {
            lock (this.allocations)
            {
                this.CheckAllocation(message);
            }

            return new VncProxyServiceMessage { Success = true, Username = message.Username, AuthToken = message.AuthToken };
        }

        /// <inheritdoc />
        public VncProxyServiceMessage CheckVirtualMachine(VncProxyServiceMessage message)
        {
            lock (this.allocations)
            {
                this.CheckAllocation(message);
            }

            return new VncProxyServiceMessage { Success = true, Username = message.Username, AuthToken = message.AuthToken, VmStatus = VmProvisioningStatus.Ready };
        }

        /// <summary>
        /// Tells whether an AuthToken is allocated (asked by the gateway).
        /// </summary>
        /// <param name="authToken">The token.</param>
        /// <returns><c>true</c> if the token has a live allocation.</returns>
        public bool IsAllocated(string authToken)
        {
            lock (this.allocations)
            {
                this.Expire();
                return authToken != null && this.allocations.ContainsKey(authToken);
            }
        }

        private void CheckAllocation(VncProxyServiceMessage message)
        {
            this.Expire();
            if (message.AuthToken == null || !this.allocations.TryGetValue(message.AuthToken, out var allocation) || allocation.UserName != message.Username)
            {
                var fault = new VncProxyServiceMessage { Success = false, Username = message.Username, Error = "UnknownAuthToken", Message = "No virtual machine is allocated to this user under this AuthToken" };
                throw new FaultException<VncProxyServiceMessage>(fault, fault.Message);
            }

            allocation.LastCall = DateTime.UtcNow;
        }

        private void Expire()
        {
            foreach (var token in this.allocations.Where(a => DateTime.UtcNow - a.Value.LastCall > this.settings.AllocationTimeout).Select(a => a.Key).ToList())
            {
                this.allocations.Remove(token);
            }
        }

        private class Allocation
        {
            public string UserName { get; set; }

            public DateTime LastCall { get; set; }
        }
    }
}
