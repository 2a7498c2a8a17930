// STAND-IN: the virtual machine that the VncProxy and VTK host stand-ins hand out (a local VNC server), and their addresses.
using System;
using System.Configuration;
using Sfb.Shared.VncProxy;

namespace Sfb.Stubs.Platform.Vm
{
    /// <summary>
    /// The VNC server handed out as the virtual machine, and where the VncProxy service, its gateway and the VTK host API listen.
    /// </summary>
    public class VmSettings
    {
        /// <summary>
        /// Gets or sets the host of the VNC server.
        /// </summary>
        public string VncHost { get; set; } = "localhost";

        /// <summary>
        /// Gets or sets the port of the VNC server.
        /// </summary>
        public int VncPort { get; set; } = 5901;

        /// <summary>
        /// Gets or sets the VNC password of the server.
        /// </summary>
        public string VncPassword { get; set; }

        /// <summary>
        /// Gets or sets the RFB encoding the VncProxy service tells the client to prefer.
        /// </summary>
        public int Encoding { get; set; } = EncodingType.Zlib;

        /// <summary>
        /// Gets or sets a value indicating whether the server draws the cursor.
        /// </summary>
        public bool UseCursorRemotely { get; set; }

        /// <summary>
        /// Gets or sets the address of the VncProxy service (basicHttpBinding).
        /// </summary>
        public string VncProxyUrl { get; set; } = "http://localhost:8733/VncProxyService";

        /// <summary>
        /// Gets or sets the host name the gateway is announced with.
        /// </summary>
        public string GatewayHost { get; set; } = "localhost";

        /// <summary>
        /// Gets or sets the port the gateway listens on (loopback).
        /// </summary>
        public int GatewayPort { get; set; } = 5500;

        /// <summary>
        /// Gets or sets how long an allocation lives without a call for it.
        /// </summary>
        public TimeSpan AllocationTimeout { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Gets or sets the base address of the VTK host API (an HttpListener prefix, ending with "/").
        /// </summary>
        public string VtkApiUrl { get; set; } = "http://localhost:8734/vtk/";

        /// <summary>
        /// Reads the settings from the appSettings (keys Vm.VncHost, Vm.VncPort, Vm.VncPassword, Vm.Encoding,
        /// Vm.UseCursorRemotely, Vm.VncProxyUrl, Vm.GatewayHost, Vm.GatewayPort, Vm.VtkApiUrl); missing keys keep their defaults.
        /// </summary>
        /// <returns>The settings.</returns>
        public static VmSettings FromAppSettings()
        {
            var settings = new VmSettings();
            var appSettings = ConfigurationManager.AppSettings;
            settings.VncHost = appSettings["Vm.VncHost"] ?? settings.VncHost;
            settings.VncPort = appSettings["Vm.VncPort"] != null ? int.Parse(appSettings["Vm.VncPort"]) : settings.VncPort;
            settings.VncPassword = appSettings["Vm.VncPassword"];
            settings.Encoding = appSettings["Vm.Encoding"] != null ? int.Parse(appSettings["Vm.Encoding"]) : settings.Encoding;
            settings.UseCursorRemotely = appSettings["Vm.UseCursorRemotely"] != null && bool.Parse(appSettings["Vm.UseCursorRemotely"]);
            settings.VncProxyUrl = appSettings["Vm.VncProxyUrl"] ?? settings.VncProxyUrl;
            settings.GatewayHost = appSettings["Vm.GatewayHost"] ?? settings.GatewayHost;
            settings.GatewayPort = appSettings["Vm.GatewayPort"] != null ? int.Parse(appSettings["Vm.GatewayPort"]) : settings.GatewayPort;
            settings.VtkApiUrl = appSettings["Vm.VtkApiUrl"] ?? settings.VtkApiUrl;
            return settings;
        }
    }
}
