/*
 * Checks that OfflineLicenseManager refuses a bad licence file without changing it. Each case
 * writes OfflineLicense.xml, or plain text, into its own temporary folder. It then expects
 * validation to fail, OfflineLicense to stay null, the file to keep its text, and a warning that
 * names the file and the reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Sfb.Shared.Logging;
using Sfb.Shared.Offline;
using Sfb.Shared.Offline.Model;
using Xunit;

namespace Sfb.Client.Tests.Offline
{
    public class OfflineLicenseTests
    {
        private static readonly List<LogEntry> Entries = new List<LogEntry>();

        /// <summary>
        /// Warnings of this log go into the shared Entries list; the static constructor adds the
        /// target once for the class.
        /// </summary>
        static OfflineLicenseTests()
        {
            Log.GetLog<OfflineLicenseTests>().AddTarget(new LogTargetICollection(Entries) { Level = LogLevel.Warn });
        }

        /// <summary>
        /// Days are offsets from now. The cases are an end in the past, a last access after now,
        /// valid dates with a device that is expected not to be connected, and null for text that
        /// is no licence.
        /// </summary>
        [Theory]
        [InlineData(-1, -2, "expired")]
        [InlineData(30, 1, "lies in the future")]
        [InlineData(30, -1, "no connected USB drive has vendor id 0781 and product id 5567")]
        [InlineData(null, null, "could not be read")]
        public void LicenceIsRefused(int? endInDays, int? lastAccessInDays, string reason)
        {
            var bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bin" + Guid.NewGuid().ToString("N")));
            var file = Path.Combine(bin.FullName, "OfflineLicense.xml");
            try
            {
                var manager = new OfflineLicenseManager(bin.FullName);
                // No file exists yet; once it is written, LicenseExists is true on the same
                // manager.
                Assert.False(manager.LicenseExists);
                if (endInDays == null)
                {
                    File.WriteAllText(file, "not a licence");
                }
                else
                {
                    var license = new OfflineLicense { DeviceVendorId = "0781", DeviceProductId = "5567", LicenseEndDate = DateTime.UtcNow.AddDays(endInDays.Value), LastAccessDate = DateTime.UtcNow.AddDays(lastAccessInDays.Value) };
                    using (var stream = File.Create(file))
                    {
                        new XmlSerializer(typeof(OfflineLicense)).Serialize(stream, license);
                    }
                }

                var written = File.ReadAllText(file);
                Assert.True(manager.LicenseExists);
                Assert.False(manager.ValidateLicense());
                Assert.Null(manager.OfflineLicense);
                Assert.Equal(written, File.ReadAllText(file));
                lock (Entries)
                {
                    Assert.Contains(Entries, e => e.Message.Contains(file) && e.Message.Contains(reason));
                }
            }
            finally
            {
                bin.Delete(true);
            }
        }
    }
}
