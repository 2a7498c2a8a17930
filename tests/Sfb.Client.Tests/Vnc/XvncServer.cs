/*
 * Starts one Xvnc server with VNC password authentication, shared by every test in the "Xvnc"
 * collection, and stops it when the collection is disposed. The constructor writes the password
 * with vncpasswd into a fresh temp folder. It then tries display numbers upward, giving each
 * attempt a free loopback port. It keeps the first server whose port accepts a TCP connection, and
 * throws if no display works. Dispose stops the process and deletes the folder with its password
 * file and log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Sfb.Client.Tests.Vnc
{
    /// <summary>
    /// A real VNC server for the tests: Xvnc with VNC authentication on a free display and port, stopped at the end.
    /// </summary>
    [CollectionDefinition("Xvnc")]
    public sealed class XvncServer : ICollectionFixture<XvncServer>, IDisposable
    {
        public const string Password = "secret1";

        public const int Width = 320;

        public const int Height = 240;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "xvnc-" + Guid.NewGuid().ToString("N"));

        private readonly Process process;

        public XvncServer()
        {
            Directory.CreateDirectory(this.folder);
            var passwordFile = Path.Combine(this.folder, "passwd");
            Run("sh", $"-c \"echo {Password} | vncpasswd -f > '{passwordFile}'\"").WaitForExit();
            // Starting at a random display from 20 to 79 makes a clash with parallel runs less
            // likely. The search ends at display 199, after which the constructor throws.
            for (var display = 20 + new Random().Next(60); display < 200; display++)
            {
                if (File.Exists($"/tmp/.X{display}-lock"))
                {
                    continue;
                }

                this.Port = FreePort();
                this.process = Run("sh", $"-c \"exec Xvnc :{display} -rfbport {this.Port} -localhost -geometry {Width}x{Height} -depth 24 " +
                    $"-SecurityTypes VncAuth -rfbauth '{passwordFile}' > '{this.folder}/log' 2>&1\"");
                // SpinUntil ends early either on a crash or on an accepting port. The extra
                // HasExited check separates the two, and a ten-second timeout also counts as
                // failure.
                if (SpinWait.SpinUntil(() => this.process.HasExited || Accepts(this.Port), 10000) && !this.process.HasExited)
                {
                    return;
                }

                this.Stop();
            }

            throw new InvalidOperationException("Xvnc did not start");
        }

        public int Port { get; }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port, which is read back before the
            // listener is closed.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            this.Stop();
            Directory.Delete(this.folder, true);
        }

        private void Stop()
        {
            if (!this.process.HasExited)
            {
                // The shell was started with exec, so this id now belongs to Xvnc itself and the
                // signal reaches the server.
                Run("kill", "-TERM " + this.process.Id).WaitForExit();
                this.process.WaitForExit(5000);
            }
        }

        private static Process Run(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
        }

        private static bool Accepts(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                // This paces the polling inside SpinUntil to about ten connection attempts per
                // second.
                Thread.Sleep(100);
                return false;
            }
        }
    }
}
