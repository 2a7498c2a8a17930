using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Sfb.App.Client.VncProxy;
using Sfb.Shared.VncProxy;
using Sfb.Stubs.Platform.Vm;
using Sfb.Stubs.Platform.VncProxy;
using Sfb.VCloud;
using Xunit;

namespace Sfb.Client.Tests.Vnc
{
    [Collection("Xvnc")]
    public class VncProxyTests
    {
        private readonly VmSettings vm;

        public VncProxyTests(XvncServer xvnc)
        {
            this.vm = new VmSettings
            {
                VncPort = xvnc.Port,
                VncPassword = XvncServer.Password,
                VncProxyUrl = $"http://localhost:{XvncServer.FreePort()}/VncProxyService",
                GatewayPort = XvncServer.FreePort(),
            };
        }

        [Fact]
        public void AllocatedTokenConnectsThroughTheGatewayUntilTheLinkDrops()
        {
            var proxy = new VncProxyService(this.vm);
            proxy.Start();
            var client = new VncProxyServiceClient(new BasicHttpBinding(), new EndpointAddress(this.vm.VncProxyUrl));
            VncProxyServiceMessage res = null;
            var allocated = new ManualResetEventSlim();
            // The handler is attached before the async call so the completion cannot be missed.
            client.AllocateVirtualMachineCompleted += (s, e) =>
            {
                res = e.Result;
                allocated.Set();
            };
            client.AllocateVirtualMachineAsync(new VncProxyServiceMessage { Username = "learner", CourseOid = 7, AllocationReason = VmAllocationReason.FreePlay });
            Assert.True(allocated.Wait(10000));
            Assert.True(res.Success);

            var connected = new ManualResetEventSlim();
            var disconnected = new ManualResetEventSlim();
            var vnc = Gateway(res, connected, disconnected);
            vnc.Connect();
            Assert.True(connected.Wait(10000));
            Assert.Equal(XvncServer.Width, vnc.FrameBufferWidth);

            // Stopping the service drops the gateway link, which the client reports as
            // Disconnected.
            proxy.Stop();
            Assert.True(disconnected.Wait(10000));
            Assert.False(vnc.IsConnected);
        }

        [Fact]
        public void ReleasedOrForeignTokensFail()
        {
            var proxy = new VncProxyService(this.vm);
            proxy.Start();
            try
            {
                var client = new VncProxyServiceClient(new BasicHttpBinding(), new EndpointAddress(this.vm.VncProxyUrl));
                var res = client.AllocateVirtualMachine(new VncProxyServiceMessage { Username = "learner", CourseOid = 7 });
                var token = new VncProxyServiceMessage { Username = "learner", AuthToken = res.AuthToken };
                // A keepalive with the owning user succeeds and the machine reports Ready.
                Assert.True(client.KeepaliveVirtualMachine(token).Success);
                Assert.Equal(VmProvisioningStatus.Ready, client.CheckVirtualMachine(token).VmStatus);
                // The same token under another username is refused with a typed fault.
                Assert.Throws<FaultException<VncProxyServiceMessage>>(() => client.KeepaliveVirtualMachine(new VncProxyServiceMessage { Username = "other", AuthToken = res.AuthToken }));
                // ReleaseVm frees the allocation, so the token is unknown to every call after
                // this.
                Assert.True(client.DisconnectVirtualMachine(new VncProxyServiceMessage { Username = "learner", AuthToken = res.AuthToken, ReleaseVm = true }).Success);

                // The generated async path, as the view models read it: Result throws and Error holds the fault.
                DisconnectVirtualMachineCompletedEventArgs args = null;
                var done = new ManualResetEventSlim();
                client = new VncProxyServiceClient(new BasicHttpBinding(), new EndpointAddress(this.vm.VncProxyUrl));
                client.DisconnectVirtualMachineCompleted += (s, e) =>
                {
                    args = e;
                    done.Set();
                };
                client.DisconnectVirtualMachineAsync(token);
                Assert.True(done.Wait(10000));
                // Reading Result after the failed call throws TargetInvocationException, and the
                // fault detail names the cause.
                Assert.Throws<TargetInvocationException>(() => args.Result);
                Assert.Equal("UnknownAuthToken", Assert.IsType<FaultException<VncProxyServiceMessage>>(args.Error).Detail.Error);

                var connected = new ManualResetEventSlim();
                var disconnected = new ManualResetEventSlim();
                // The released token is refused at the gateway, so the client gets only
                // Disconnected.
                Gateway(res, connected, disconnected).Connect();
                Assert.True(disconnected.Wait(10000));
                Assert.False(connected.IsSet);
            }
            finally
            {
                // Stopped in finally so a failed assertion does not leave the service holding its
                // port.
                proxy.Stop();
            }
        }

        /// <summary>
        /// A client configured from an allocation as OnlineMainViewModel does it.
        /// </summary>
        private static Sfb.Shared.RfbUtil.VncHelper Gateway(VncProxyServiceMessage res, ManualResetEventSlim connected, ManualResetEventSlim disconnected)
        {
            // Starts from the direct client and overrides address, token, gateway and encoding
            // from the allocation; Convert.ToUInt16 throws OverflowException for a port above
            // 65535.
            var vnc = VncHelperTests.Client(Convert.ToUInt16(res.VncPort), res.VncPass, connected, disconnected);
            var p = vnc.ConnectionProperties;
            p.ServerAddress = res.VncHost;
            p.AuthToken = res.AuthToken;
            p.GatewayHost = res.GatewayHost;
            p.GatewayPort = Convert.ToUInt16(res.GatewayPort);
            // Replaces the zlib encoding Client set with the one the allocation names.
            p.Encoding = Convert.ToInt32(res.Encoding);
            p.UseCursorRemotely = res.UseCursorRemotely;
            p.IsUsingRepeater = true;
            return vnc;
        }
    }
}
