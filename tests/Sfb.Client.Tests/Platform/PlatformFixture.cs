using System;
using System.IO;
using Sfb.Client.Tests.Vnc;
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
            this.Host = new PlatformHost(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), $"http://localhost:{XvncServer.FreePort()}/Platform");
            this.Host.Start();
        }

        public PlatformHost Host { get; }

        public void Dispose()
        {
            this.Host.Stop();
        }
    }
}
