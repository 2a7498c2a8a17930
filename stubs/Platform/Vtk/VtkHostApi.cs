// STAND-IN: the VTK host API (HTTP and JSON) that hands out the course's virtual machine once it accepts VNC connections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using Sfb.Shared.VesselTraining.HostApi;
using Sfb.Stubs.Platform.Vm;

namespace Sfb.Stubs.Platform.Vtk
{
    /// <summary>
    /// An HttpListener at <see cref="VmSettings.VtkApiUrl"/> taking POSTs of VtkVmRequest JSON:
    /// vm/request answers Ready=false until the machine's VNC port accepts a connection, then its address, port,
    /// password and cursor flag, and keeps the machine for the prefixes; vm/keepalive answers Ready=false for prefixes without
    /// a machine (the client keeps alive from entering the course on, before it requests one); vm/disconnect (Release drops
    /// the machine) answers 404 for them.
    /// </summary>
    public class VtkHostApi
    {
        private readonly VmSettings settings;

        private readonly Dictionary<string, string> machines = new Dictionary<string, string>();

        private HttpListener listener;

        /// <summary>
        /// Initializes a new instance of the <see cref="VtkHostApi"/> class.
        /// </summary>
        /// <param name="settings">The machine and the address of the API.</param>
        public VtkHostApi(VmSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Starts listening.
        /// </summary>
        public void Start()
        {
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(this.settings.VtkApiUrl);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true, Name = "VtkHostApi" }.Start();
            Console.WriteLine($"VTK host API at {this.settings.VtkApiUrl}");
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    var request = (VtkVmRequest)new DataContractJsonSerializer(typeof(VtkVmRequest)).ReadObject(context.Request.InputStream);
                    var path = context.Request.Url.AbsolutePath;
                    var answer = path.EndsWith("/vm/request") ? this.RequestVm(request)
                        : path.EndsWith("/vm/keepalive") || path.EndsWith("/vm/disconnect") ? this.Touch(request, path.EndsWith("/vm/disconnect"))
                        : null;
                    if (answer == null)
                    {
                        Answer(context, 404, Encoding.UTF8.GetBytes($"No virtual machine for {request.SoftwarePrefix}/{request.PublisherPrefix} at {path}"));
                        continue;
                    }

                    var body = new MemoryStream();
                    new DataContractJsonSerializer(typeof(VtkVmResponse)).WriteObject(body, answer);
                    Answer(context, 200, body.ToArray());
                }
                catch (Exception ex)
                {
                    Answer(context, 400, Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        private static void Answer(HttpListenerContext context, int status, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private VtkVmResponse RequestVm(VtkVmRequest request)
        {
            try
            {
                using (var probe = new TcpClient())
                {
                    probe.Connect(this.settings.VncHost, this.settings.VncPort);
                }
            }
            catch (SocketException)
            {
                return new VtkVmResponse { Ready = false, Message = "The virtual machine is starting" };
            }

            lock (this.machines)
            {
                this.machines[request.SoftwarePrefix + "/" + request.PublisherPrefix] = request.UserName;
            }

            return new VtkVmResponse
            {
                Ready = true,
                Address = this.settings.VncHost,
                Port = this.settings.VncPort,
                Password = this.settings.VncPassword,
                CursorLocal = !this.settings.UseCursorRemotely,
            };
        }

        /// <summary>
        /// Keepalive, or disconnect (which drops the machine on Release); for prefixes without a machine not ready, or null to disconnect.
        /// </summary>
        private VtkVmResponse Touch(VtkVmRequest request, bool disconnect)
        {
            var key = request.SoftwarePrefix + "/" + request.PublisherPrefix;
            lock (this.machines)
            {
                if (!this.machines.ContainsKey(key))
                {
                    return disconnect ? null : new VtkVmResponse { Ready = false, Message = "No virtual machine is requested for " + key };
                }

                if (disconnect && request.Release)
                {
                    this.machines.Remove(key);
                }
            }

            return new VtkVmResponse { Ready = true, Address = this.settings.VncHost, Port = this.settings.VncPort };
        }
    }
}
