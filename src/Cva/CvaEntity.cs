using IXVEVO.Manageability.Core.Cva.Sections;

namespace IXVEVO.Manageability.Core.Cva
{
    /// <summary>
    /// Each section-typed property here must also have a type whose name equals the header once
    /// spaces and underscores are removed. Otherwise the parser skips that section.
    /// </summary>
    public class CvaEntity
    {
        /* The cva parser maps each section header of the cva content to the property with the same name,
         * ignoring spaces and underscores, and stores the section content there.
         */
        #region Headers
        public string PrivateFixes { get; set; }
        /// <summary>
        /// The string properties get the section's raw lines joined with "\n" and trimmed. They
        /// become empty when the section yields no lines and stay null when the header is absent.
        /// </summary>
        public string PrivateSoftpaqInstall { get; set; }
        #endregion

        #region Cva_File_Information
        public CvaFileInformation CvaFileInformation { get; set; }
        #endregion

        #region General
        public General General { get; set; }
        #endregion

        #region Install_Execution
        public InstallExecution InstallExecution { get; set; }
        #endregion

        #region System_Information
        public SystemInformation SystemInformation { get; set; }
        #endregion

        #region Softpaq
        public Softpaq Softpaq { get; set; }
        #endregion

        #region Private
        public Private Private { get; set; }
        #endregion

        #region Detail_File_Information
        public DetailFileInformation DetailFileInformation { get; set; }
        #endregion

        #region Devices_Inf_Path
        public DevicesInfPath DevicesInfPath { get; set; }
        #endregion

        #region Return_Code
        public ReturnCode ReturnCode { get; set; }
        #endregion
    }
}
