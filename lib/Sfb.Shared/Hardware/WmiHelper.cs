using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Sfb.Shared.Logging;

namespace Sfb.Shared.Hardware
{
    /// <summary>
    /// Reads hardware facts of this computer through WMI.
    /// </summary>
    public static class WmiHelper
    {
        private static readonly Log Log = Log.GetLog(typeof(WmiHelper));

        /// <summary>
        /// Calculates the id of this computer (the id an offline user-data package is bound to) from the processor id,
        /// the main board serial number and the BIOS serial number.
        /// </summary>
        /// <returns>The id: 64 hex digits.</returns>
        /// <exception cref="InvalidOperationException">WMI is not available, so the computer cannot be identified.</exception>
        public static string CalculateComputerID()
        {
            var facts = new StringBuilder();
            try
            {
                facts.Append(ReadFirst("Win32_Processor", "ProcessorId")).Append('|');
                facts.Append(ReadFirst("Win32_BaseBoard", "SerialNumber")).Append('|');
                facts.Append(ReadFirst("Win32_BIOS", "SerialNumber"));
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("The id of this computer could not be determined, because WMI is not available.", exception);
            }

            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(facts.ToString()))).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Gets the PnP device ids of the connected USB drives (e.g. USB\VID_0781&amp;PID_5567\serial). Where WMI is not
        /// available no drive can be seen, so the list is empty.
        /// </summary>
        /// <returns>The device ids.</returns>
        public static List<string> GetUsbDriveDeviceIds()
        {
            var ids = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_PnPEntity WHERE Service = 'USBSTOR' OR Service = 'UASPStor'"))
                {
                    foreach (var device in searcher.Get())
                    {
                        ids.Add((string)device["DeviceID"]);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error("The connected USB drives could not be read through WMI", exception);
            }

            return ids;
        }

        private static string ReadFirst(string wmiClass, string property)
        {
            using (var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}"))
            {
                foreach (var item in searcher.Get())
                {
                    return Convert.ToString(item[property])?.Trim();
                }
            }

            return string.Empty;
        }
    }
}
