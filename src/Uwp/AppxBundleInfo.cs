using IXVEVO.Manageability.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IXVEVO.Manageability.Core.Uwp
{
    /// <summary>
    /// The helper class to get info from an Appx bundle file.
    /// </summary>
    public class AppxBundleInfo : AppxInfo, IAppxBundleInfo
    {
        /// <summary>
        /// Supported Appx bundle file extensions.
        /// </summary>
        public static readonly string[] Extensions = { ".appxbundle", ".msixbundle" };

        /// <summary>
        /// Helper class to get info from an Appx bundle.
        /// </summary>
        /// <param name="filePath">Input full path to the Appx bundle file.</param>
        public AppxBundleInfo(string filePath)
        {
            List<IAppxInfo> itemList = new List<IAppxInfo>();
            // A 64-bit process cannot load a 32-bit native library, so the export is called from
            // the library that matches the process bitness. Both libraries export the same entry
            // point.
            string manifestLine = Environment.Is64BitProcess ? GetAppxBundleManifest64(filePath) : GetAppxBundleManifest(filePath);
            // The first record describes the bundle itself, and each remaining record describes
            // one package inside it.
            string[] records = manifestLine.Split('\r');
            if (records.Length > 0)
            {
                Set(records[0]);
                for (int index = 1; index < records.Length; ++index)
                {
                    var item = new AppxInfo();
                    item.Set(records[index]);
                    itemList.Add(item);
                }
            }

            // When the manifest holds only the bundle record, AppxItems is an empty array, not
            // null.
            AppxItems = itemList.ToArray();
        }

        /// <summary>
        /// Returns the list of Appx items within this Appx bundle. Each item contains only manifest info without binary content.
        /// </summary>
        public IAppxInfo[] AppxItems { get; }

        /// <summary>
        /// Native api to get Appx bundle manifest.
        /// The returned string contains package info avaible from manifest.
        /// If the package is Appx bundle, the returned string consists of both bundle
        /// info and all packages within the bundle. Each bundle block is separated by
        /// new lines.
        /// </summary>
        /// <param name="appxFilePath">Input full path to an Appx/Msix package or bundle, case in-sensitive.</param>
        /// <returns>Appv info including tab-spaced properties above and separated by newline for items in the bundle.</returns>
		[DllImport("MgmtCoreApi", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.BStr)]
		private static extern string GetAppxBundleManifest(string appxFilePath);

        /// <summary>
        /// Native api of the 64-bit library to get Appx bundle manifest.
        /// </summary>
        /// <param name="appxFilePath">Input full path to an Appx/Msix package or bundle, case in-sensitive.</param>
        /// <returns>Appv info including tab-spaced properties and separated by newline for items in the bundle.</returns>
        [DllImport("MgmtCoreApi64", EntryPoint = "GetAppxBundleManifest", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string GetAppxBundleManifest64(string appxFilePath);

		/// <summary>
        /// Get the item detailed info of an appx.
        /// </summary>
        /// <param name="folderPath">Folder path to start searching.</param>
        /// <returns>Array of app <seealso cref="AppxInfo" />.</returns>
        public static Dictionary<string, IAppxBundleInfo> Get(string folderPath)
        {
            var appxBundles = new Dictionary<string, IAppxBundleInfo>();

            // A missing folder yields an empty dictionary rather than an exception.
            if (!Directory.Exists(folderPath))
            {
                return appxBundles;
            }

            foreach (var extension in Extensions)
            {
                DirectoryInfo di = new DirectoryInfo(folderPath);
                // Subfolders are searched too. The list is built in full before any manifest is
                // read.
                FileInfo[] fiArray = di.EnumerateFiles("*" + extension, SearchOption.AllDirectories).ToArray();

                foreach (FileInfo fi in fiArray)
                {
                    // Each file costs one native manifest call, and an exception from it stops the
                    // whole scan.
                    AppxBundleInfo appxBundleInfo = new AppxBundleInfo(fi.FullName);
                    // Bundles rejected by IncludeAppxInfo are read but not returned.
                    if (IncludeAppxInfo(appxBundleInfo))
                    {
                        // Keyed by full path. The indexer replaces an existing entry for the same
                        // path instead of throwing.
                        appxBundles[fi.FullName] = appxBundleInfo;
                    }
                }
            }

            return appxBundles;
        }
    }
}
