/*
 * Finds the drive letter of a USB disk whose volume label is CANGATEWAY. It uses WMI association
 * queries to go from each USB disk drive to its first partition, then from that partition to a
 * logical disk with the matching label. The First extension does the filtering for both steps.
 */
using System;
using System.Linq;
using System.Management;

namespace CanGatewaySetup.Classes
{
    internal sealed class UsbDriveHandler
    {
        public string GetDriveLetter() 
        {
            var driveLetter = string.Empty;

            var disks = new ManagementObjectSearcher("SELECT DeviceID, Model from Win32_DiskDrive WHERE InterfaceType='USB'");

            foreach (ManagementObject disk in disks.Get())
            {
                // associate physical disks with partitions
                var partitions = new ManagementObjectSearcher(string.Format("associators of {{Win32_DiskDrive.DeviceID='{0}'}} where AssocClass = Win32_DiskDriveToDiskPartition", disk["DeviceID"]));

                // With no filter, this takes only the first partition of each disk.
                var partitionObject = partitions.First();

                if (partitionObject is not null)
                {
                    var logicalDrives = new ManagementObjectSearcher(string.Format("associators of {{Win32_DiskPartition.DeviceID='{0}'}} where AssocClass= Win32_LogicalDiskToPartition", partitionObject["DeviceID"]));

                    const string volumeName = "CANGATEWAY";

                    // The label is compared without regard to case.
                    var logicalDriveObject = logicalDrives.First("VolumeName", volumeName);

                    if (logicalDriveObject is null)
                        continue;

                    // Name holds the logical drive name, for example "E:".
                    driveLetter = logicalDriveObject["Name"].ToString();
                    break;
                }
            }

            // Empty when no USB disk carries the label.
            return driveLetter;
        }
    }

    internal static class UsbDriveHandlerExtensions
    {
        /// <summary>
        /// An empty key or value returns the first ManagementObject. Otherwise it keeps an object
        /// that has a property with that name, whose value text equals value, both compared
        /// case-insensitively. Returns null when nothing matches.
        /// </summary>
        public static ManagementObject First(this ManagementObjectSearcher searcher, string key = "", string value = "")
        {
            ManagementObject result = null;

            foreach (var item in searcher.Get())
            {
                if (item is not ManagementObject mo)
                    continue;

                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                {
                    result = mo;
                    break;
                }

                foreach (PropertyData prop in mo.Properties)
                    if (string.Equals(key, prop.Name, StringComparison.InvariantCultureIgnoreCase) && 
                        string.Equals(value, prop.Value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = mo;
                        break;
                    }
            }

            return result;
        }
    }
}
