using IXVEVO.Manageability.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IXVEVO.Manageability.Core.Uwp
{
    /// <summary>
    /// The helper class to get info from an Appx or an Msix package.
    /// </summary>
    public class AppxInfo : IAppxInfo
    {
        /// <summary>
        /// Appx package extetion string.
        /// </summary>
        public static readonly string Extension = ".appx";

        /// <summary>
        /// Supported Appx package architectures.
        /// AppxPackageArchitecture2Unknown does not exist in x64 PowerShell environment.
        /// </summary>
        public static readonly string AppxPackageArchitecture2Unknown = "UNKNOWN";

        /// <summary>
        /// Supported Appx package architectures.
        /// </summary>
        public static readonly string AppxPackageArchitecture2X86 = "X86";

        /// <summary>
        /// Supported Appx package architectures.
        /// </summary>
        public static readonly string AppxPackageArchitecture2Arm = "ARM";

        /// <summary>
        /// Supported Appx package architectures.
        /// </summary>
        public static readonly string AppxPackageArchitecture2X64 = "X64";

        /// <summary>
        /// Supported Appx package architectures.
        /// </summary>
        public static readonly string AppxPackageArchitecture2Neutral = "NEUTRAL";

        /// <summary>
        /// Supported Appx package architectures.
        /// </summary>
        public static readonly string AppxPackageArchitecture2Arm64 = "ARM64";

        /// <summary>
        /// Supported Appx package architectures.
        /// </summary>
        public static readonly string AppxPackageArchitecture2X86OnArm64 = "X86_ON_ARM64";

        /// <summary>
        /// Helper class to get info from an Appx package.
        /// </summary>
        /// <param name="filePath">Input full path to the Appx package file.</param>
        public AppxInfo(string filePath)
        {
            // The native library must match the process bitness. Its tab-separated result is
            // parsed by Set.
            Set(Environment.Is64BitProcess ? GetAppxManifest64(filePath) : GetAppxManifest(filePath));
        }

        /// <summary>
        /// Create an empty instance whose values are assigned later.
        /// </summary>
        internal AppxInfo()
        {
        }

        /// <summary>
        /// Package name in manifest.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Package family name in manifest.
        /// </summary>
        public string FamilyName { get; set; }

        /// <summary>
        /// Package full name in manifest.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Publisher string.
        /// </summary>
        public string Publisher { get; set; }

        /// <summary>
        /// Package resource ID.
        /// If the app has no resource packages, a zero-length string is returned.
        /// </summary>
        public string ResourceId { get; set; }

        /// <summary>
        /// Package version in 4-part format.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Architecture string.
        /// </summary>
        public string Architecture { get; set; }

        /// <summary>
        /// Native api to get the manifest info of an Appx package.
        /// </summary>
        /// <param name="appxFilePath">Input full path to an Appx/Msix package.</param>
        /// <returns>Package info as tab-spaced properties.</returns>
        [DllImport("MgmtCoreApi", EntryPoint = "GetAppxManifest", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string GetAppxManifest(string appxFilePath);

        /// <summary>
        /// Native api of the 64-bit library to get the manifest info of an Appx package.
        /// </summary>
        /// <param name="appxFilePath">Input full path to an Appx/Msix package.</param>
        /// <returns>Package info as tab-spaced properties.</returns>
        [DllImport("MgmtCoreApi64", EntryPoint = "GetAppxManifest", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string GetAppxManifest64(string appxFilePath);

        /// <summary>
        /// Assign values to properties.
        /// </summary>
        /// <param name="strInfo">A string of all properties separated by \t.</param>
        internal void Set(string strInfo)
        {
            // A null strInfo throws here. Fields are positional: name, family name, full name,
            // publisher, resource ID, version, architecture. Missing trailing fields become empty
            // strings, so a 5-field string leaves Version and Architecture empty.
            string[] infoArray = strInfo.Split('\t');

            // Split always returns at least one element, so Name is never null after Set, and
            // neither is any other property.
            Name = infoArray.Length > 0 ? infoArray[0] : string.Empty;
            FamilyName = infoArray.Length > 1 ? infoArray[1] : string.Empty;
            FullName = infoArray.Length > 2 ? infoArray[2] : string.Empty;
            Publisher = infoArray.Length > 3 ? infoArray[3] : string.Empty;
            ResourceId = infoArray.Length > 4 ? infoArray[4] : string.Empty;
            Version = infoArray.Length > 5 ? infoArray[5] : string.Empty;
            Architecture = infoArray.Length > 6 ? infoArray[6] : string.Empty;
        }

        /// <summary>
        /// Get the 13-character publisher ID from family name.
        /// </summary>
        /// <returns>The 13-character publisher ID from family name of the appx.</returns>
        public string PublisherId()
        {
            // A null or empty family name gives null rather than an empty string.
            if (string.IsNullOrEmpty(FamilyName))
            {
                return null;
            }

            // Publisher string is "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US"
            // The publisherId is part of family name after the last underscore "_"
            var split = FamilyName.Split('_');
            // Only a family name with exactly one underscore yields an ID. "App_abc" gives "abc",
            // while "A_B_C" and "App_" give null.
            if (split.Length == 2 && !string.IsNullOrEmpty(split[1]))
            {
                return split[1];
            }

            return null;
        }

        /// <summary>
        /// Helper function to verify if an architecture is applicable for a specific OS architecture.
        /// </summary>
        /// <param name="osArchitecture">Architecture of current OS, currently only "32" and "64" are valid values.</param>
        /// <param name="isNeutral">Indicates if the package architecture is "NEUTRAL"</param>
        /// <returns>True if the architecture is applicable.</returns>
        public bool IsArchitectureApplicable(string osArchitecture, out bool isNeutral)
        {
            // The comparisons are ordinal and case-sensitive, so the architecture value must match
            // the uppercase constants exactly.
            if (this.Architecture == AppxPackageArchitecture2Neutral)
            {
                isNeutral = true;
                return true;
            }

            isNeutral = false;

            // X64 applies only to "64", and X86 only to "32". ARM, ARM64, X86_ON_ARM64, UNKNOWN
            // and empty always return false.
            if (this.Architecture == AppxPackageArchitecture2X64)
            {
                return osArchitecture == "64";
            }

            return this.Architecture == AppxPackageArchitecture2X86 && osArchitecture == "32";
        }

        /// <summary>
        /// Get the item detailed info of an appx. No hard-coded publisher names are used to filter the found items.
        /// </summary>
        /// <param name="folderPath">Folder path to start searching.</param>
        /// <returns>Array of app <seealso cref="AppxInfo" />.</returns>
        public static Dictionary<string, IAppxInfo> Get(string folderPath)
        {
            var appxInfos = new Dictionary<string, IAppxInfo>();

            // A missing folder gives an empty dictionary, not an exception.
            if (!Directory.Exists(folderPath))
            {
                return appxInfos;
            }

            // Search within all sub-folders
            DirectoryInfo di = new DirectoryInfo(folderPath);
            // This finds both .appx and .msix files in every subfolder. ToArray materialises the
            // list before any native call is made.
            FileInfo[] fiArray = di.EnumerateFiles("*" + Extension, SearchOption.AllDirectories).Concat(di.EnumerateFiles("*.msix", SearchOption.AllDirectories)).ToArray();

            foreach (FileInfo fi in fiArray)
            {
                // Every file goes through the native call. A failure there propagates and stops
                // the whole scan.
                AppxInfo appxInfo = new AppxInfo(fi.FullName);
                if (IncludeAppxInfo(appxInfo))
                {
                    // Keys are full file paths, so each file gives at most one entry.
                    appxInfos[fi.FullName] = appxInfo;
                }
            }

            return appxInfos;
        }

        /// <summary>
        /// Check if a parsed AppxInfo should be included.
        /// </summary>
        /// <param name="appxInfo">The Appx object.</param>
        /// <returns>True if the item should be included; otherwise false.</returns>
        protected static bool IncludeAppxInfo(IAppxInfo appxInfo)
        {
            // Publisher must be non-null, which Set guarantees. The substring test is
            // case-sensitive and excludes any publisher containing "CN=Microsoft". ResourceId and
            // Architecture are not checked.
            return !appxInfo.Publisher.Contains("CN=Microsoft")
                && !string.IsNullOrEmpty(appxInfo.FullName)
                && !string.IsNullOrEmpty(appxInfo.Name)
                && !string.IsNullOrEmpty(appxInfo.Version);
        }

        /// <summary>
        /// Helper method to get current OS appx packages, bundles and their containing packages.
        /// File content is used by CVA storage APIs during an IXVEVO SoftPaq driver request.
        /// </summary>
        /// <param name="folderPath">Folder to check for appx bundles and packages.</param>
        /// <returns>A string aray of AppxPackageFullName=BundleFullName.</returns>
        public static string[] CvaStorePackageInfo(string folderPath)
        {
            // Each entry is "PackageFullName=BundleFullName". Standalone packages have nothing
            // after '='.
            List<string> resultList = new List<string>();

            // Write package info for bundles
            Dictionary<string, IAppxBundleInfo> applicableBundleInfo = AppxBundleInfo.Get(folderPath);
            foreach (var bundleInfo in applicableBundleInfo.Values)
            {
                // This adds one line per package contained in a bundle, each paired with that
                // bundle's full name.
                resultList.AddRange(bundleInfo.AppxItems.Select(appxInfo => appxInfo.FullName + "=" + bundleInfo.FullName));
            }

            // Append package info for standalone Appx packages
            var applicableInfo = AppxInfo.Get(folderPath);
            // Standalone packages pass the same filter as Get, so Microsoft-published and
            // incomplete packages are left out.
            resultList.AddRange(applicableInfo.Values.Select(appxInfo => appxInfo.FullName + "="));

            return resultList.ToArray();
        }
    }
}
