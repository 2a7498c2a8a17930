// STAND-IN: the gateway (repeater) of the VncProxy service, which relays a client's RFB connection to its allocated machine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sfb.Stubs.Platform.Vm;

namespace Sfb.Stubs.Platform.VncProxy
{
    /// <summary>
    /// Listens on the loopback at <see cref="VmSettings.GatewayPort"/>. A client first sends 250 bytes "ID:&lt;AuthToken&gt;"
    /// (zero-padded); for an allocated token the gateway connects to the machine's VNC port and relays bytes both ways,
    /// otherwise it closes the connection.
    /// </summary>
    public class VncGateway
    {
        private readonly VncProxyService proxy;

        private readonly VmSettings settings;

        private readonly List<TcpClient> open = new List<TcpClient>();

        private TcpListener listener;

        /// <summary>
        /// Initializes a new instance of the <see cref="VncGateway"/> class.
        /// </summary>
        /// <param name="proxy">The service that knows the allocations.</param>
        /// <param name="settings">The machine and the gateway port.</param>
        public VncGateway(VncProxyService proxy, VmSettings settings)
        {
            this.proxy = proxy;
            this.settings = settings;
        }

        /// <summary>
        /// Starts listening.
        /// </summary>
        public void Start()
        {
            this.listener = new TcpListener(IPAddress.Loopback, this.settings.GatewayPort);
            this.listener.Start();
            new Thread(this.Accept) { IsBackground = true, Name = "VncGateway" }.Start();
        }

        /// <summary>
        /// Stops listening and drops every relayed connection.
        /// </summary>
        public void Stop()
        {
            this.listener.Stop();
            lock (this.open)
            {
                this.open.ForEach(c => c.Close());
                this.open.Clear();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = this.listener.AcceptTcpClient();
                    Task.Run(() => this.Relay(client));
                }
            }
            catch (SocketException)
            {
                // stopped
            }
            catch (ObjectDisposedException)
            {
                // stopped
            }
        }

        private async Task Relay(TcpClient client)
        {
            TcpClient vm = null;
            lock (this.open)
            {
                this.open.Add(client);
            }

            try
            {
                var stream = client.GetStream();
                var id = new byte[250];
                for (var read = 0; read < id.Length;)
                {
                    var n = await stream.ReadAsync(id, read, id.Length - read);
                    if (n == 0)
                    {
                        return;
                    }

                    read += n;
                }

                var text = Encoding.ASCII.GetString(id).TrimEnd('\0');
                var token = text.StartsWith("ID:") ? text.Substring(3) : null;
                if (!this.proxy.IsAllocated(token))
                {
                    Console.WriteLine("VncGateway: unknown AuthToken, connection closed");
                    return;
                }

                vm = new TcpClient();
                await vm.ConnectAsync(this.settings.VncHost, this.settings.VncPort);
                lock (this.open)
                {
                    this.open.Add(vm);
                }

                var vmStream = vm.GetStream();
                await Task.WhenAny(stream.CopyToAsync(vmStream), vmStream.CopyToAsync(stream));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"VncGateway: {ex.GetType().Name}: {ex.Message}");
            }
            finally
            {
                client.Close();
                vm?.Close();
                lock (this.open)
                {
                    this.open.Remove(client);
                    this.open.Remove(vm);
                }
            }
        }
    }
}
