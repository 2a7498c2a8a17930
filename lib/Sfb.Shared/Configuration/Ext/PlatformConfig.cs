using System.Configuration;

namespace Sfb.Configuration.Ext
{
    /// <summary>
    /// The platform settings, read from the appSettings of the application's configuration file.
    /// Every value can be set in code as well (the tests point them at the stand-ins).
    /// </summary>
    public static class PlatformConfig
    {
        /// <summary>
        /// Gets or sets the build target (the settings of each target are kept apart).
        /// </summary>
        public static string Target { get; set; } = ConfigurationManager.AppSettings["Target"] ?? "Release";

        /// <summary>
        /// Gets or sets a value indicating whether this is the vessel training (VTK) build.
        /// </summary>
        public static bool VtkBuild { get; set; } = bool.TryParse(ConfigurationManager.AppSettings["VtkBuild"], out var vtk) && vtk;

        /// <summary>
        /// Gets or sets the address of the VTK host API.
        /// </summary>
        public static string VtkApiUrl { get; set; } = ConfigurationManager.AppSettings["VtkApiUrl"] ?? string.Empty;

        /// <summary>
        /// Gets the address of the platform's customer service.
        /// </summary>
        public static ServiceAddress CustomerService { get; } = new ServiceAddress { ServerAddress = ConfigurationManager.AppSettings["CustomerServiceAddress"] };

        /// <summary>
        /// Gets the credentials sent with every platform call.
        /// </summary>
        public static ServiceCredentials Credentials { get; } = new ServiceCredentials();
    }
}
