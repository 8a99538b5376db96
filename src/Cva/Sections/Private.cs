using System;

namespace IXVEVO.Manageability.Core.Cva.Sections
{
    /// <summary>
    /// The Private section tells the driver pack which drivers it contains and which format is being followed in this CVA.
    /// </summary>
    public class Private
    {
        /// <summary>
        /// SSM Compliant
        /// <para>1 indicates SSM compliant.</para>
        /// <para>2 or blank indicates not compliant.</para>
        /// </summary>
        public string Private_SSMCompliant { get; set; }

        /// <summary>
        /// DPB Compliant
        /// <para>1 indicates that the SoftPaq contains a driver located in the location specified in \\CVA\OSVersionInfo\DriverPath.</para>
        /// <para>2 or blank indicates not compliant.</para>
        /// </summary>
        public string DPB_Compliant { get; set; }

        /// <summary>
        /// MS_Store_App
        /// <para>Extra field added to unique driver pack softpaqs that are shipped outside the regular SoftPaqs.</para>
        /// </summary>
        public string MS_Store_App { get; set; }

        /// <summary>
        /// DriveType
        /// <para>This is only set by pan builder.</para>
        /// </summary>
        public string DriverType { get; set; }

        /// <summary>
        /// Convenience function to determine SSM compliancy.
        /// </summary>
        /// <returns>Whether or not the SoftPaq is SSM compliant.</returns>
        public bool IsSsmCompliant()
        {
            if (this.Private_SSMCompliant == null)
            {
                return false;
            }

            // Only the exact value "1" counts as compliant. "2", blank, " 1" or any other text
            // returns false.
            return string.Compare(this.Private_SSMCompliant, "1", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Convenience function to determine DPB compliancy.
        /// </summary>
        /// <returns>Whether or not the SoftPaq is DPB compliant.</returns>
        public bool IsDpbCompliant()
        {
            if (this.DPB_Compliant == null)
            {
                return false;
            }

            // As with SSM, only the exact value "1" is compliant.
            return string.Compare(this.DPB_Compliant, "1", StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
