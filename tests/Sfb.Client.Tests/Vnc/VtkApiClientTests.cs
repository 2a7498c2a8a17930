using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Sfb.Shared.VesselTraining;
using Sfb.Shared.VesselTraining.HostApi;
using Sfb.Stubs.Platform.Vm;
using Sfb.Stubs.Platform.Vtk;
using Xunit;

namespace Sfb.Client.Tests.Vnc
{
    public class VtkApiClientTests
    {
        [Fact]
        public async Task NotReadyUntilTheVncPortAcceptsThenKeptUntilReleased()
        {
            var vm = new VmSettings { VncPort = XvncServer.FreePort(), VncPassword = "pw", VtkApiUrl = $"http://localhost:{XvncServer.FreePort()}/vtk/" };
            var host = new VtkHostApi(vm);
            host.Start();
            // Created but not started yet, so the VNC port refuses connections for the first
            // request.
            var vnc = new TcpListener(IPAddress.Loopback, vm.VncPort);
            try
            {
                IVtkApiClient client = new VtkApiClient(new VtkHttpClient(vm.VtkApiUrl, 5));
                await Assert.ThrowsAsync<VtkVmNotReadyException>(() => client.RequestVmAsync("learner", 3, "sw", "pub"));

                vnc.Start();
                Assert.Equal(("localhost", vm.VncPort, "pw", true), await client.RequestVmAsync("learner", 3, "sw", "pub"));
                await client.KeepaliveVirtualMachine("learner", "sw", "pub");
                await client.DisconnectVirtualMachine("sw", "pub", true);
                await client.KeepaliveVirtualMachine("learner", "sw", "pub");
                // The first disconnect released the machine, so a second one finds nothing and the
                // HTTP error carries 404.
                var gone = await Assert.ThrowsAnyAsync<System.Exception>(() => client.DisconnectVirtualMachine("sw", "pub", true));
                Assert.Contains("404", gone.Message);
            }
            finally
            {
                vnc.Stop();
                host.Stop();
            }
        }
    }
}
