namespace Sfb.Shared.Communication
{
    /// <summary>
    /// A media server the course media can be streamed from.
    /// </summary>
    public class MediaServiceDataMessage
    {
        /// <summary>
        /// Gets or sets the oid.
        /// </summary>
        public int? ServerOid { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is the default server.
        /// </summary>
        public bool DefaultService { get; set; }
    }
}
