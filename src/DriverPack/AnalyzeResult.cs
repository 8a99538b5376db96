using System;
using System.IO;
using IXVEVO.Manageability.Core.Cva;

namespace IXVEVO.Manageability.Core.DriverPack
{
    /// <summary>
    /// The result of an analyzed input SoftPaq exe file and its associated cva file in terms of
    /// CVA content, applicability to a specific target OS and the corresponding INF path folders.
    /// An identifier is added to the class in order to distinguish multiple analyze results.
    /// </summary>
    public class AnalyzeResult
    {
        /// <summary>
        /// Construct an analyze result.
        /// </summary>
        /// <param name="cvaFileSpec">The full path to an associated Committed Version Attribute (.cva) resource.</param>
        /// <param name="targetOs">The target OS code. See CvaHardwareApplicability.Os.</param>
        public AnalyzeResult(string cvaFileSpec, string targetOs)
        {
            // Status stays NotAnalyzedYet until Analyze runs.
            CvaPath = cvaFileSpec;
            Status = AnalyzeStatus.NotAnalyzedYet;
            TargetOs = targetOs;
        }

        /// <summary>
        /// Gets the full path to an associated CVA file.
        /// </summary>
        public string CvaPath { get; }

        /// <summary>
        /// Gets the expected exe path of the SoftPaq according to cva.
        /// </summary>
        public string ExePath { get; private set; }

        /// <summary>
        /// Gets the SoftPaq content folder path.
        /// </summary>
        public string ContentPath { get; set; }

        /// <summary>
        /// Gets the target OS code.
        /// </summary>
        public string TargetOs { get; }

        /// <summary>
        /// Gets the target SoftPaq INF file names for the specified target OS.
        /// </summary>
        public string[] InfPaths { get; private set; }

        /// <summary>
        /// Gets or sets the analyze status.
        /// </summary>
        public AnalyzeStatus Status { get; set; }

        /// <summary>
        /// Gets the description of the analyze status.
        /// </summary>
        public string StatusDescription { get; private set; }

        /// <summary>
        /// Gets a value indicating whether it is a SoftPaq payload.
        /// </summary>
        public bool IsSoftPaq { get; private set; }

        /// <summary>
        /// Gets the parsed CVA entity.
        /// </summary>
        public CvaEntity Cva { get; private set; }

        /// <summary>
        /// Get the CVA file name without full path.
        /// </summary>
        /// <returns>The CVA file name without full path.</returns>
        public string GetCvaFileName()
        {
            return new FileInfo(this.CvaPath).Name;
        }

        /// <summary>
        /// Analyze the result SoftPaq file and its associated CVA for compliance, applicability to target OS and the referenced INF path folders.
        /// </summary>
        public void Analyze()
        {
            this.Cva = CvaParser.Parse(File.ReadAllLines(this.CvaPath));
            if (this.Cva == null)
            {
                this.Status = AnalyzeStatus.CvaParseError;
                this.StatusDescription = "Failed to parse the cva file " + this.CvaPath;
                return;
            }

            // A payload counts as a SoftPaq only when the Softpaq section has a number. Other
            // payloads skip the exe and hash checks.
            this.IsSoftPaq = (this.Cva.Softpaq != null && !string.IsNullOrEmpty(this.Cva.Softpaq.SoftpaqNumber));
            if (this.IsSoftPaq)
            {
                // Replace changes every occurrence of the cva extension text in the path, not only
                // the one at the end.
                this.ExePath = this.CvaPath.Replace(Constants.CvaExtension, Constants.ExeExtension);
                if (!File.Exists(this.ExePath))
                {
                    // No StatusDescription is set for this status.
                    this.Status = AnalyzeStatus.SoftPaqExePathNotExist;
                    return;
                }
            }

            // The hash is checked after the existence test because hashing reads ExePath.
            if (this.IsSoftPaq && !this.IsSha256Match())
            {
                this.Status = AnalyzeStatus.SoftPaqSha256NotMatch;
                return;
            }

            // A missing Private section counts as non-compliant. It yields NotApplicable, not an
            // error status.
            if (this.Cva.Private?.IsDpbCompliant() != true)
            {
                this.Status = AnalyzeStatus.NotApplicable;
                this.StatusDescription = "Not a driver pack builder compliant payload.";
                return;
            }

            if (!this.VerifyInfPaths())
            {
                return; // Error description has been set in VerifyInfPaths.
            }

            this.Status = AnalyzeStatus.Ok;
        }

        /// <summary>
        ///  Fetch the list of INF paths from DevicesInfPath section for the target OS. If anything is invalid, a reason is set for Status.
        /// </summary>
        /// <returns>True if INF paths exist for the target OS; otherwise false.</returns>
        public bool VerifyInfPaths()
        {
            // Null-safe so the method can also run on an instance whose Cva was never parsed.
            if (this.Cva?.DevicesInfPath?.DevicesInfPathItems == null || this.Cva.DevicesInfPath.DevicesInfPathItems.Length == 0)
            {
                this.Status = AnalyzeStatus.InvalidInfPathSectionError;
                this.StatusDescription = "Empty DEVICES_INFPATH section for " + this.Cva?.Softpaq?.SoftpaqNumber + "!";
                return false;
            }

            // Only paths for TargetOs are kept. An empty result is treated like an empty section.
            this.InfPaths = this.Cva.DevicesInfPath.GetInfPathList(this.TargetOs);
            if (this.InfPaths == null || this.InfPaths.Length == 0)
            {
                this.Status = AnalyzeStatus.InvalidInfPathSectionError;
                this.StatusDescription = "No INF path has been specified for " + this.TargetOs;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if the actual SoftPaq binary file hash matches the one in CVA.
        /// </summary>
        /// <returns>True if matche; otherwise false.</returns>
        public bool IsSha256Match()
        {
            string actualHash = Common.Utilities.CryptographyHelper.GetSHA256Hash(this.ExePath);
            string cvaHash = this.Cva.Softpaq.SoftPaqSHA256;
            // The comparison ignores case, so hex digits in either case match. A missing CVA hash
            // never matches.
            if (!string.Compare(actualHash, cvaHash, true, System.Globalization.CultureInfo.InvariantCulture).Equals(0))
            {
                this.StatusDescription = "CVA hash [" + cvaHash + "] and actual SoftPaq hash [" + actualHash + "] do not match.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the id of this SoftPaq in its cva file.
        /// </summary>
        /// <returns>The id of this SoftPaq from CVA.</returns>
        public string GetId()
        {
            if (this.Cva == null)
            {
                return string.Empty;
            }

            // Lowercased to match the level folder name that DriverPackBuild.CreateLevelFolders
            // derives from the same number.
            return this.IsSoftPaq ? this.Cva.Softpaq.SoftpaqNumber.ToLower() : string.Empty;
        }
    }
}
