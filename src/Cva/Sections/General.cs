using System;
using System.Text.RegularExpressions;

namespace IXVEVO.Manageability.Core.Cva.Sections
{
    public class General
    {
        public string PN { get; set; }
        public string Version { get; set; }
        public string Revision { get; set; }
        public string Pass { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string TargetPartition { get; set; }
        public string SystemMustBeRebooted { get; set; }
        public string VendorName { get; set; }
        public string VendorVersion { get; set; }

        /// <summary>
        /// This method returns true if it is a firmware otherwise returns false.
        /// </summary>
        /// <returns>returns true if it is a firmware otherwise returns false.</returns>
        public bool IsFirmware()
        {
            if (Category == null)
            {
                return false;
            }

            // All whitespace is removed first, so "Device - Firmware" matches "device-firmware".
            // Comparison is ordinal and ignores case.
            var categoryRemoveSpaces = Regex.Replace(Category, @"\s+", "");
            return string.Compare(categoryRemoveSpaces, "firmware",
                       StringComparison.OrdinalIgnoreCase) == 0 ||
                   string.Compare(categoryRemoveSpaces, "device-firmware",
                       StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// This method returns true if it is a DriverPack otherwise returns false.
        /// </summary>
        /// <returns>returns true if it is a DriverPack otherwise returns false.</returns>
        public bool IsDriverPack()
        {
            // A null Category is never a driver pack, as in IsFirmware.
            if (Category == null)
            {
                return false;
            }

            // "Manageability - DriverPack" matches after whitespace removal.
            var categoryRemoveSpaces = Regex.Replace(Category, @"\s+", "");
            return string.Compare(categoryRemoveSpaces, "manageability-driverpack",
                       StringComparison.OrdinalIgnoreCase) == 0 ||
                   string.Compare(categoryRemoveSpaces, "driverpack",
                       StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
