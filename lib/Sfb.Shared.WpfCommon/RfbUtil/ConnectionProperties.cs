namespace Sfb.Shared.RfbUtil
{
    /// <summary>
    /// Where and how <see cref="VncHelper"/> connects: directly to the VNC server, or through the gateway (repeater) with an AuthToken.
    /// </summary>
    public class ConnectionProperties
    {
        /// <summary>
        /// Gets or sets the host of the VNC server.
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the port of the VNC server.
        /// </summary>
        public ushort ServerPort { get; set; }

        /// <summary>
        /// Gets or sets the VNC password (used when the server asks for VNC authentication).
        /// </summary>
        public string ServerPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the connection goes through the gateway (<see cref="GatewayHost"/>, <see cref="GatewayPort"/>, <see cref="AuthToken"/>).
        /// </summary>
        public bool IsUsingRepeater { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether other clients may stay connected to the server (the RFB shared flag).
        /// </summary>
        public bool IsShared { get; set; }

        /// <summary>
        /// Gets or sets the RFB encoding to prefer (see Sfb.Shared.VncProxy.EncodingType); used first when the client can decode it.
        /// </summary>
        public int Encoding { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the server draws the cursor into the screen; otherwise the cursor is drawn locally.
        /// </summary>
        public bool UseCursorRemotely { get; set; }

        /// <summary>
        /// Gets or sets the token the gateway knows the allocated machine by.
        /// </summary>
        public string AuthToken { get; set; }

        /// <summary>
        /// Gets or sets the host of the gateway.
        /// </summary>
        public string GatewayHost { get; set; }

        /// <summary>
        /// Gets or sets the port of the gateway.
        /// </summary>
        public ushort GatewayPort { get; set; }
    }
}
