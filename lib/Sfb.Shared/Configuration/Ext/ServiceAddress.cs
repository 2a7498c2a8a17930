namespace Sfb.Configuration.Ext
{
    /// <summary>
    /// The address of a platform service.
    /// </summary>
    public class ServiceAddress
    {
        /// <summary>
        /// Gets or sets the address the service is reached at.
        /// </summary>
        public string ServerAddress { get; set; }
    }
}
