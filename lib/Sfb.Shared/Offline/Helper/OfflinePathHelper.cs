using System;
using System.IO;

namespace Sfb.Shared.Offline.Helper
{
    /// <summary>
    /// Where the offline user-data packages are kept: locally under the user's application data, in USB mode on the
    /// stick in a "users" folder beside the program folder (where "bin" with the licence and "data" with the courses are).
    /// Constructing one makes it the <see cref="Instance"/>.
    /// </summary>
    public class OfflinePathHelper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OfflinePathHelper"/> class and makes it the <see cref="Instance"/>.
        /// </summary>
        /// <param name="usbMode">true in offline USB mode.</param>
        public OfflinePathHelper(bool usbMode)
        {
            var root = usbMode
                ? Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "users")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalvino", "OfflineUsers");
            this.OfflineUsersPath = new DirectoryInfo(root);
            Instance = this;
        }

        /// <summary>
        /// Gets the helper constructed last.
        /// </summary>
        public static OfflinePathHelper Instance { get; private set; }

        /// <summary>
        /// Gets the folder of the user-data packages.
        /// </summary>
        public DirectoryInfo OfflineUsersPath { get; }
    }
}
