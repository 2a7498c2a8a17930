using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Sfb.Shared.Hardware;
using Sfb.Shared.Logging;
using Sfb.Shared.Offline.Model;

namespace Sfb.Shared.Offline
{
    /// <summary>
    /// The licence of offline USB mode: the file OfflineLicense.xml (an <see cref="Model.OfflineLicense"/>) in the
    /// stick's bin folder, bound to the stick by its USB vendor and product id.
    /// </summary>
    public class OfflineLicenseManager
    {
        private readonly Log Log = Log.GetLog<OfflineLicenseManager>();

        private readonly string licenseFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineLicenseManager"/> class.
        /// </summary>
        /// <param name="usbBinPath">The stick's bin folder.</param>
        public OfflineLicenseManager(string usbBinPath)
        {
            this.licenseFile = Path.Combine(usbBinPath, "OfflineLicense.xml");
        }

        /// <summary>
        /// Gets a value indicating whether there is a licence file.
        /// </summary>
        public bool LicenseExists => File.Exists(this.licenseFile);

        /// <summary>
        /// Gets the licence, once <see cref="ValidateLicense"/> accepted it; null before.
        /// </summary>
        public OfflineLicense OfflineLicense { get; private set; }

        /// <summary>
        /// Validates the licence: it must parse, must not have ended, must not have been used later than now (a clock
        /// set back) and must belong to a connected USB drive. On success the access time is stored in the licence.
        /// </summary>
        /// <returns>true when the licence is valid.</returns>
        public bool ValidateLicense()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(OfflineLicense));
                OfflineLicense license;
                using (var stream = File.OpenRead(this.licenseFile))
                {
                    license = (OfflineLicense)serializer.Deserialize(stream);
                }

                var now = DateTime.UtcNow;
                if (license.LicenseEndDate.ToUniversalTime() < now)
                {
                    this.Log.Warn($"Licence {this.licenseFile} refused: it expired on {license.LicenseEndDate:u}");
                    return false;
                }

                if (license.LastAccessDate.ToUniversalTime() > now)
                {
                    this.Log.Warn($"Licence {this.licenseFile} refused: its last access {license.LastAccessDate:u} lies in the future");
                    return false;
                }

                // A device id reads USB\VID_<vendor>&PID_<product>\<serial>; both ids are compared whole.
                var device = new[] { $"VID_{license.DeviceVendorId}", $"PID_{license.DeviceProductId}" };
                if (!WmiHelper.GetUsbDriveDeviceIds().Any(id => id.Split('\\', '&').Intersect(device, StringComparer.OrdinalIgnoreCase).Count() == 2))
                {
                    this.Log.Warn($"Licence {this.licenseFile} refused: no connected USB drive has vendor id {license.DeviceVendorId} and product id {license.DeviceProductId}");
                    return false;
                }

                license.LastAccessDate = now;
                using (var stream = File.Create(this.licenseFile))
                {
                    serializer.Serialize(stream, license);
                }

                this.OfflineLicense = license;
                return true;
            }
            catch (Exception exception)
            {
                this.Log.Error($"Licence {this.licenseFile} refused: it could not be read or updated", exception);
                return false;
            }
        }
    }
}
