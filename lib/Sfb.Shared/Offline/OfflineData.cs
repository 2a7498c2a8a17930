using System;
using System.Collections.Generic;
using Sfb.Shared.Offline.User;

namespace Sfb.Shared.Offline
{
    /// <summary>
    /// The offline package of one user: the user, the orders with their progress and the sync state. Stored as one XML file.
    /// </summary>
    public class OfflineData
    {
        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        public UserData User { get; set; } = new UserData();

        /// <summary>
        /// Gets or sets the orders.
        /// </summary>
        public List<OrderData> Orders { get; set; } = new List<OrderData>();

        /// <summary>
        /// Gets or sets the id of the computer the package belongs to.
        /// </summary>
        public string ComputerID { get; set; }

        /// <summary>
        /// Gets or sets the id of the last sync request.
        /// </summary>
        public Guid? SyncId { get; set; }

        /// <summary>
        /// Gets or sets the time the package was created.
        /// </summary>
        public DateTime? CreationTimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the time the package was imported.
        /// </summary>
        public DateTime? ImportedAt { get; set; }

        /// <summary>
        /// Gets or sets the time a sync was last requested.
        /// </summary>
        public DateTime? LastSyncRequestAt { get; set; }

        /// <summary>
        /// Gets or sets the time the platform answered the last sync request.
        /// </summary>
        public DateTime? SyncResponseTimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the time the package was last synchronized.
        /// </summary>
        public DateTime? LastSyncedAt { get; set; }
    }
}
