using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Sfb.Shared.Offline.Helper
{
    /// <summary>
    /// The offline user-data store in <see cref="OfflinePathHelper.OfflineUsersPath"/>: one XML file per user, named
    /// OfflineRequest_&lt;username&gt;.xml while it is an activation request waiting for the platform's answer (requested,
    /// not imported) and OfflineUser_&lt;username&gt;.xml else.
    /// </summary>
    public static class OfflineUserDataHelper
    {
        private const string UserFilePrefix = "OfflineUser_";

        private const string RequestFilePrefix = "OfflineRequest_";

        private const string FileExtension = ".xml";

        /// <summary>
        /// Lists the user-data files of the store.
        /// </summary>
        /// <returns>The full paths.</returns>
        /// <exception cref="DirectoryNotFoundException">The store folder does not exist.</exception>
        public static string[] CheckUserOfflineFiles()
        {
            return Directory.GetFiles(OfflinePathHelper.Instance.OfflineUsersPath.FullName)
                .Where(file => ParseUserNameFromFileName(Path.GetFileName(file)) != null)
                .ToArray();
        }

        /// <summary>
        /// Checks a package loaded from the store before it is listed.
        /// </summary>
        /// <param name="data">The package.</param>
        /// <param name="listedUsers">The packages listed so far.</param>
        /// <param name="isOfflineUsbMode">true in offline USB mode, where the packages come with the stick: they are not
        /// imported, and the password may still be empty (it is set at the first login).</param>
        /// <returns>false for a package that can not be used to log in: an activation request, or locally a package that
        /// was not imported or has no password.</returns>
        /// <exception cref="InvalidDataException">The package holds no user, or its user is listed already.</exception>
        public static bool ValitateUserOfflineData(OfflineData data, IEnumerable<OfflineData> listedUsers, bool isOfflineUsbMode)
        {
            if (data?.User == null || string.IsNullOrWhiteSpace(data.User.Username))
            {
                throw new InvalidDataException("An offline user data package is corrupted: it holds no user.");
            }

            if (listedUsers.Any(listed => listed.User.Username.Equals(data.User.Username, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new InvalidDataException($"The offline user data of user {data.User.Username} is present twice.\r\nPlease remove one of the packages.");
            }

            if (IsActivationRequest(data))
            {
                return false;
            }

            return isOfflineUsbMode || (data.ImportedAt != null && !string.IsNullOrEmpty(data.User.Password));
        }

        /// <summary>
        /// Writes the package into the store under <see cref="ComposeFileName"/>.
        /// </summary>
        /// <param name="data">The package.</param>
        public static void SaveUserData(OfflineData data)
        {
            var file = Path.Combine(OfflinePathHelper.Instance.OfflineUsersPath.FullName, ComposeFileName(data));
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(OfflineData)).Serialize(stream, data);
            }
        }

        /// <summary>
        /// Deletes the package's file from the store.
        /// </summary>
        /// <param name="data">The package.</param>
        public static void RemoveOfflineUserData(OfflineData data)
        {
            File.Delete(Path.Combine(OfflinePathHelper.Instance.OfflineUsersPath.FullName, ComposeFileName(data)));
        }

        /// <summary>
        /// Composes the file name of a package: OfflineRequest_&lt;username&gt;.xml for an activation request,
        /// OfflineUser_&lt;username&gt;.xml else.
        /// </summary>
        /// <param name="data">The package.</param>
        /// <returns>The file name.</returns>
        public static string ComposeFileName(OfflineData data)
        {
            return (IsActivationRequest(data) ? RequestFilePrefix : UserFilePrefix) + data.User.Username + FileExtension;
        }

        /// <summary>
        /// Reads the user name from a file name made by <see cref="ComposeFileName"/>.
        /// </summary>
        /// <param name="fileName">The file name, without folder.</param>
        /// <returns>The user name, or null when the name is not of that form.</returns>
        public static string ParseUserNameFromFileName(string fileName)
        {
            foreach (var prefix in new[] { UserFilePrefix, RequestFilePrefix })
            {
                if (fileName.Length > prefix.Length + FileExtension.Length
                    && fileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                    && fileName.EndsWith(FileExtension, StringComparison.OrdinalIgnoreCase))
                {
                    return fileName.Substring(prefix.Length, fileName.Length - prefix.Length - FileExtension.Length);
                }
            }

            return null;
        }

        /// <summary>
        /// Merges a synchronization package from the platform into the stored package of the same user: orders new to the
        /// target are added, the booking of known orders (payment, training, period) is taken from the source (the linked
        /// content folder stays), and of each step's progress and of the last step the newer one (by TimeStamp) is kept.
        /// </summary>
        /// <param name="target">The stored package.</param>
        /// <param name="source">The synchronization package.</param>
        public static void SyncronizeUserData(OfflineData target, OfflineData source)
        {
            foreach (var sourceOrder in source.Orders)
            {
                var targetOrder = target.Orders.Find(order => order.Training.TrainingOid == sourceOrder.Training.TrainingOid);
                if (targetOrder == null)
                {
                    target.Orders.Add(sourceOrder);
                    continue;
                }

                targetOrder.PaymentOid = sourceOrder.PaymentOid;
                targetOrder.PaymentStatus = sourceOrder.PaymentStatus;
                targetOrder.Training = sourceOrder.Training;
                targetOrder.TrainingStartDate = sourceOrder.TrainingStartDate;
                targetOrder.TrainingDuration = sourceOrder.TrainingDuration;

                foreach (var sourceStep in sourceOrder.TrainingProgress)
                {
                    var index = targetOrder.TrainingProgress.FindIndex(step => step.StepOid == sourceStep.StepOid);
                    if (index < 0)
                    {
                        targetOrder.TrainingProgress.Add(sourceStep);
                    }
                    else if (sourceStep.TimeStamp > targetOrder.TrainingProgress[index].TimeStamp)
                    {
                        targetOrder.TrainingProgress[index] = sourceStep;
                    }
                }

                if (sourceOrder.LastStep != null && (targetOrder.LastStep == null || sourceOrder.LastStep.TimeStamp > targetOrder.LastStep.TimeStamp))
                {
                    targetOrder.LastStep = sourceOrder.LastStep;
                }
            }
        }

        private static bool IsActivationRequest(OfflineData data)
        {
            return data.ImportedAt == null && data.LastSyncRequestAt != null;
        }
    }
}
