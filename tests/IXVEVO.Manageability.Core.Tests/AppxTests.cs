/*
 * Tests the UWP package readers AppxInfo, AppxBundleInfo and AppxInfoComparer on small zip files
 * written here. MakePackage writes a zip that holds only a manifest, with an Identity element and
 * a Packages list, and MakeBundle builds on it. The tests check identity names, architecture
 * matching, listing a folder, and comparison by full name.
 */
using System.IO;
using System.IO.Compression;
using IXVEVO.Manageability.Core.Uwp;
using Xunit;

namespace IXVEVO.Manageability.Core.Tests
{
    public class AppxTests
    {
        private const string Microsoft = "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US";
        /// <summary>
        /// Written into XML attributes as it stands, so &amp;amp; here is an XML escape; the bundle
        /// test expects Publisher to come back with a single &amp;.
        /// </summary>
        private const string Contoso = "CN=Contoso Ltd, O=Contoso &amp; Co";

        /// <summary>
        /// A null packages selects a single-package manifest named AppxManifest.xml rooted at
        /// Package. Any other value, even an empty one, selects AppxMetadata/AppxBundleManifest.xml
        /// rooted at Bundle, with packages inserted as raw XML inside Packages.
        /// </summary>
        private static string MakePackage(string folder, string file, string identity, string packages = null)
        {
            string path = Path.Combine(folder, file);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(packages == null ? "AppxManifest.xml" : "AppxMetadata/AppxBundleManifest.xml").Open()))
            {
                string root = packages == null ? "Package" : "Bundle";
                // identity is spliced into the Identity element as raw attribute text, so callers
                // pass ready-quoted name="value" pairs.
                writer.Write($"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<{root} xmlns=\"urn:x\">\n  <Identity {identity} />\n  <Packages>{packages}</Packages>\n</{root}>");
            }

            return path;
        }

        private static string MakeBundle(string folder)
        {
            // The two inner packages mix double and single quotes. The application package has an
            // Architecture and no ResourceId; the resource package has a ResourceId and no
            // Architecture.
            return MakePackage(folder, "Tools.appxbundle", $"Name=\"Contoso.Tools\" Publisher=\"{Contoso}\" Version=\"2.0.0.0\"",
                "<Package Type=\"application\" Version=\"2.0.0.0\" Architecture=\"x64\" FileName=\"Tools_x64.appx\" />"
                + "<Package Type='resource' Version='2.0.0.0' ResourceId='scale-200' FileName='Tools_scale-200.appx'><Resources><Resource Scale='200' /></Resources></Package>");
        }

        [Fact]
        public void AppxInfo_ReadsThePackageIdentity()
        {
            string folder = SoftPaqMaker.NewFolder();
            var info = new AppxInfo(MakePackage(folder, "App.msix", $"Name=\"Microsoft.App\" Publisher=\"{Microsoft}\" Version=\"1.2.3.0\" ProcessorArchitecture=\"x64\""));

            // With ProcessorArchitecture x64, the family name is Name_PublisherId. The full name
            // is Name_Version_Architecture__PublisherId, where the empty slot between the two
            // underscores is the resource id.
            Assert.Equal("Microsoft.App_8wekyb3d8bbwe", info.FamilyName);
            Assert.Equal("Microsoft.App_1.2.3.0_x64__8wekyb3d8bbwe", info.FullName);
            Assert.Equal(Microsoft, info.Publisher);
            Assert.Equal("1.2.3.0", info.Version);
            Assert.Equal("8wekyb3d8bbwe", info.PublisherId());
            // IsArchitectureApplicable takes a bitness string, 64 or 32, and its out flag reports
            // whether the package is neutral.
            Assert.True(info.IsArchitectureApplicable("64", out bool isNeutral));
            Assert.False(isNeutral);
            Assert.False(info.IsArchitectureApplicable("32", out _));

            // Without a ProcessorArchitecture attribute, Architecture equals
            // AppxPackageArchitecture2Neutral, which matches 32 and sets isNeutral to true.
            var neutral = new AppxInfo(MakePackage(folder, "Neutral.appx", $"Name=\"Contoso.App\" Publisher=\"{Contoso}\" Version=\"1.0.0.0\""));
            Assert.Equal(AppxInfo.AppxPackageArchitecture2Neutral, neutral.Architecture);
            Assert.True(neutral.IsArchitectureApplicable("32", out isNeutral));
            Assert.True(isNeutral);

            // Architecture is settable. After it is set to x86, the same package matches 32 but
            // not 64, so the match reads the property and not the manifest.
            neutral.Architecture = AppxInfo.AppxPackageArchitecture2X86;
            Assert.True(neutral.IsArchitectureApplicable("32", out _));
            Assert.False(neutral.IsArchitectureApplicable("64", out _));
        }

        [Fact]
        public void AppxBundleInfo_ReadsTheBundleAndItsPackages()
        {
            var bundle = new AppxBundleInfo(MakeBundle(SoftPaqMaker.NewFolder()));

            // The bundle full name puts neutral and ~ in the architecture and resource slots.
            Assert.Equal("Contoso.Tools_2.0.0.0_neutral_~_474wevmfcrmgw", bundle.FullName);
            Assert.Equal("CN=Contoso Ltd, O=Contoso & Co", bundle.Publisher);
            // AppxItems keep manifest order: the application package first, then the resource
            // package. Each uses the bundle's name, version and publisher id.
            Assert.Equal(2, bundle.AppxItems.Length);
            Assert.Equal("Contoso.Tools_2.0.0.0_x64__474wevmfcrmgw", bundle.AppxItems[0].FullName);
            Assert.Equal("X64", bundle.AppxItems[0].Architecture);
            Assert.Equal("Contoso.Tools_2.0.0.0_neutral_scale-200_474wevmfcrmgw", bundle.AppxItems[1].FullName);
            Assert.Equal("scale-200", bundle.AppxItems[1].ResourceId);
        }

        [Fact]
        public void CvaStorePackageInfo_ListsThirdPartyPackagesAndBundles()
        {
            // Fixture: one bundle in a sub-folder, two packages with the Contoso publisher, one
            // with the Microsoft publisher, and one .appx file that is plain text rather than a
            // zip.
            string folder = SoftPaqMaker.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            MakeBundle(Path.Combine(folder, "sub"));
            MakePackage(folder, "Viewer.appx", $"Name=\"Contoso.Viewer\" Publisher=\"{Contoso}\" Version=\"1.0.0.0\" ProcessorArchitecture=\"x86\"");
            MakePackage(folder, "Editor.msix", $"Name=\"Contoso.Editor\" Publisher=\"{Contoso}\" Version=\"1.0.0.0\" ProcessorArchitecture=\"x64\"");
            MakePackage(folder, "Store.appx", $"Name=\"Microsoft.Store\" Publisher=\"{Microsoft}\" Version=\"1.0.0.0\"");
            File.WriteAllText(Path.Combine(folder, "NotAPackage.appx"), "text");

            // The bundle is found under sub, so Get searches sub-folders. A count of 2 packages
            // shows that the Microsoft package and the text file are left out.
            Assert.Single(AppxBundleInfo.Get(folder));
            Assert.Equal(2, AppxInfo.Get(folder).Count);
            // Each line is FullName=BundleFullName. Bundle items come first, in bundle order,
            // followed by the standalone packages with nothing after the equals sign.
            Assert.Equal(
                new[]
                {
                    "Contoso.Tools_2.0.0.0_x64__474wevmfcrmgw=Contoso.Tools_2.0.0.0_neutral_~_474wevmfcrmgw",
                    "Contoso.Tools_2.0.0.0_neutral_scale-200_474wevmfcrmgw=Contoso.Tools_2.0.0.0_neutral_~_474wevmfcrmgw",
                    "Contoso.Viewer_1.0.0.0_x86__474wevmfcrmgw=",
                    "Contoso.Editor_1.0.0.0_x64__474wevmfcrmgw=",
                },
                AppxInfo.CvaStorePackageInfo(folder));
        }

        [Fact]
        public void AppxInfoComparer_ComparesByFullName()
        {
            string folder = SoftPaqMaker.NewFolder();
            string file = MakePackage(folder, "App.appx", $"Name=\"Contoso.App\" Publisher=\"{Contoso}\" Version=\"1.0.0.0\"");
            var first = new AppxInfo(file);
            var second = new AppxInfo(file);
            var other = new AppxInfo(MakePackage(folder, "Other.appx", $"Name=\"Contoso.App\" Publisher=\"{Contoso}\" Version=\"1.0.0.1\""));
            var comparer = new AppxInfoComparer();

            // Two objects read from the same file compare equal and hash alike. A different
            // Version changes the full name, so those compare unequal, and null compares unequal
            // without throwing.
            Assert.True(comparer.Equals(first, second));
            Assert.Equal(comparer.GetHashCode(first), comparer.GetHashCode(second));
            Assert.False(comparer.Equals(first, other));
            Assert.False(comparer.Equals(first, null));
        }
    }
}
