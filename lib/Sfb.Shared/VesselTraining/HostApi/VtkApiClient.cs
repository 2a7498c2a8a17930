using System.Threading.Tasks;

namespace Sfb.Shared.VesselTraining.HostApi
{
    /// <summary>
    /// The VTK host's virtual machine service over its HTTP API: POST vm/request, vm/keepalive and vm/disconnect.
    /// </summary>
    public class VtkApiClient : IVtkApiClient
    {
        private readonly VtkHttpClient http;

        /// <summary>
        /// Initializes a new instance of the <see cref="VtkApiClient"/> class.
        /// </summary>
        /// <param name="http">The HTTP client of the API.</param>
        public VtkApiClient(VtkHttpClient http)
        {
            this.http = http;
        }

        /// <inheritdoc />
        public async Task<(string Address, int Port, string Password, bool CursorLocal)> RequestVmAsync(string userName, int courseOid, string softwarePrefix, string publisherPrefix)
        {
            var request = new VtkVmRequest { UserName = userName, CourseOid = courseOid, SoftwarePrefix = softwarePrefix, PublisherPrefix = publisherPrefix };
            var vm = await this.http.PostAsync<VtkVmRequest, VtkVmResponse>("vm/request", request).ConfigureAwait(false);
            if (!vm.Ready)
            {
                throw new VtkVmNotReadyException(vm.Message);
            }

            return (vm.Address, vm.Port, vm.Password, vm.CursorLocal);
        }

        /// <inheritdoc />
        public Task DisconnectVirtualMachine(string softwarePrefix, string publisherPrefix, bool release)
        {
            var request = new VtkVmRequest { SoftwarePrefix = softwarePrefix, PublisherPrefix = publisherPrefix, Release = release };
            return this.http.PostAsync<VtkVmRequest, VtkVmResponse>("vm/disconnect", request);
        }

        /// <inheritdoc />
        public Task KeepaliveVirtualMachine(string userName, string softwarePrefix, string publisherPrefix)
        {
            var request = new VtkVmRequest { UserName = userName, SoftwarePrefix = softwarePrefix, PublisherPrefix = publisherPrefix };
            return this.http.PostAsync<VtkVmRequest, VtkVmResponse>("vm/keepalive", request);
        }
    }
}
