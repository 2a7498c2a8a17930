namespace Sfb.Configuration.Ext
{
    /// <summary>
    /// The user name and password sent with every platform call.
    /// </summary>
    public class ServiceCredentials
    {
        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }
    }
}
