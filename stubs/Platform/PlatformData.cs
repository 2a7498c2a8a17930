// STAND-IN: the settings and texts of the platform (stubs/Platform/Data/Platform.xml).
using System.Collections.Generic;
using Sfb.Shared.Communication;

namespace Sfb.Stubs.Platform
{
    /// <summary>
    /// The address, media servers and texts of the platform stand-in.
    /// </summary>
    public class PlatformData
    {
        /// <summary>
        /// Gets or sets the address the services are hosted at when none is given.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the media servers.
        /// </summary>
        public List<MediaServer> MediaServers { get; set; } = new List<MediaServer>();

        /// <summary>
        /// Gets or sets the help text.
        /// </summary>
        public HelpMeMessage HelpMe { get; set; }

        /// <summary>
        /// Gets or sets the texts for errors, by error type name.
        /// </summary>
        public List<ExceptionMessage> ExceptionTexts { get; set; } = new List<ExceptionMessage>();
    }
}
