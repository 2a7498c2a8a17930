// STAND-IN: a media server known to the platform (stubs/Platform/Data/Platform.xml).
using Sfb.Shared.Communication;

namespace Sfb.Stubs.Platform
{
    /// <summary>
    /// A media server of the platform stand-in.
    /// </summary>
    public class MediaServer
    {
        /// <summary>
        /// Gets or sets the host and path the course media are streamed from.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the server as the account data lists it.
        /// </summary>
        public MediaServiceDataMessage Service { get; set; }
    }
}
