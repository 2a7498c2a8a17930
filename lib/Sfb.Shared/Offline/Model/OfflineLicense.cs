using System;

namespace Sfb.Shared.Offline.Model
{
    /// <summary>
    /// The licence of a USB stick for offline USB mode, stored as an XML file in the stick's bin folder.
    /// </summary>
    public class OfflineLicense
    {
        /// <summary>
        /// Gets or sets the activation key.
        /// </summary>
        public string ActivationKey { get; set; }

        /// <summary>
        /// Gets or sets the name of the licensed company.
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Gets or sets the oid of the licensed company.
        /// </summary>
        public int CompanyOid { get; set; }

        /// <summary>
        /// Gets or sets the USB product id of the stick the licence is bound to.
        /// </summary>
        public string DeviceProductId { get; set; }

        /// <summary>
        /// Gets or sets the USB vendor id of the stick the licence is bound to.
        /// </summary>
        public string DeviceVendorId { get; set; }

        /// <summary>
        /// Gets or sets the time (UTC) the licence was last validated.
        /// </summary>
        public DateTime LastAccessDate { get; set; }

        /// <summary>
        /// Gets or sets the time (UTC) the licence ends.
        /// </summary>
        public DateTime LicenseEndDate { get; set; }
    }
}
