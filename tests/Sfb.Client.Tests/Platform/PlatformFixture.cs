using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Sfb.Stubs.Platform;

namespace Sfb.Client.Tests.Platform
{
    /// <summary>
    /// The platform stand-in, hosted in-process on a free localhost port from the shipped data.
    /// </summary>
    public class PlatformFixture : IDisposable
    {
        public PlatformFixture()
        {
            this.Host = new PlatformHost(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), $"http://localhost:{FreePort()}/Platform");
            this.Host.Start();
        }

        public PlatformHost Host { get; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            this.Host.Stop();
        }
    }
}
