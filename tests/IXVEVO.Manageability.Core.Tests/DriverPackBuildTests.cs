/*
 * Runs DriverPackBuild end to end on folders of SoftPaq fixtures and checks the driver pack it
 * writes. NewBuild points extraction and content at a fresh work folder. MakeSoftPaqFolder writes
 * two DPB-compliant SoftPaqs and one with DPB_Compliant set to 0. The tests cover the uncompressed
 * content, a missing input folder, and packing to zip, cab and wim; each archive is unpacked again
 * with CompressionStream and compared file by file with the content folder.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using IXVEVO.Manageability.Compression;
using IXVEVO.Manageability.Core.DriverPack;
using Xunit;

namespace IXVEVO.Manageability.Core.Tests
{
    /// <summary>
    /// Builds share Serilog's static logger, so they run one at a time.
    /// </summary>
    [Collection("DriverPackBuild")]
    public class DriverPackBuildTests
    {
        /// <summary>
        /// Each build gets its own work folder, so content from other tests cannot mix in. The OS
        /// is always W10_64 and the title is Test Pack.
        /// </summary>
        private static DriverPackBuild NewBuild(string softPaqPath, CompressionFormat format = CompressionFormat.Uncompressed, string archive = "")
        {
            string work = SoftPaqMaker.NewFolder();
            return new DriverPackBuild(softPaqPath, "W10_64", "Test Pack", format, archive)
            {
                ExtractPath = Path.Combine(work, "extract"),
                DriverPackContentPath = Path.Combine(work, "content"),
            };
        }

        private static string MakeSoftPaqFolder()
        {
            string input = SoftPaqMaker.NewFolder();
            SoftPaqMaker.Make(input, "sp1001");
            SoftPaqMaker.Make(input, "sp1002");
            // sp1003 is not DPB compliant, which gives the build one SoftPaq to skip.
            SoftPaqMaker.Make(input, "sp1003", dpbCompliant: "0");
            return input;
        }

        [Fact]
        public void Build_CopiesTheInfFoldersForTheOsAndWritesTheDataFiles()
        {
            DriverPackBuild build = NewBuild(MakeSoftPaqFolder());

            Assert.True(build.Build());

            string pack = build.DriverPackContentPath;
            foreach (string number in new[] { "sp1001", "sp1002" })
            {
                // Content is laid out as category, vendor and SoftPaq number. Only the W10_64 INF
                // folders and the .cva are copied, so src/w11 and setup.txt are absent.
                string softPaq = Path.Combine(pack, "Network", "Acme", number);
                Assert.True(File.Exists(Path.Combine(softPaq, number + ".cva")));
                Assert.True(File.Exists(Path.Combine(softPaq, "src", "x64", number + ".inf")));
                Assert.True(File.Exists(Path.Combine(softPaq, "src", "x64", number + ".sys")));
                Assert.True(File.Exists(Path.Combine(softPaq, "src", "common", "common.cat")));
                Assert.False(Directory.Exists(Path.Combine(softPaq, "src", "w11")));
                Assert.False(File.Exists(Path.Combine(softPaq, "setup.txt")));
            }

            Assert.False(Directory.Exists(Path.Combine(pack, "Network", "Acme", "sp1003")));
            // The number appears without its sp prefix, and the version is quoted because it
            // contains commas.
            Assert.Contains(",,Success,1002,Title,\"22.40.0.7, A, 1\",src/common", File.ReadAllLines(Path.Combine(pack, "Driver_Pack_Contents.csv")));
            Assert.Contains("Test Pack", File.ReadAllText(Path.Combine(pack, "readme.txt")));
            Assert.Contains("Complete building the driver pack content.", File.ReadAllText(Path.Combine(pack, "DriverPackBuilder.log")));

            // No ValidationEventHandler is set, so Load throws if the manifest does not match the
            // XSD written beside it.
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add(null, Path.Combine(pack, "HPDriverPackManifest.xsd"));
            var manifest = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(Path.Combine(pack, "HPDriverPackManifest.xml"), settings))
            {
                manifest.Load(reader);
            }

            // Only the two compliant SoftPaqs appear; the ids are sorted because the manifest
            // order is not asserted.
            Assert.Equal(new[] { "sp1001", "sp1002" }, manifest.SelectNodes("//SoftPaqNumber").Cast<XmlNode>().Select(node => node.InnerText).OrderBy(id => id));
        }

        [Fact]
        public void Build_ThrowsWhenTheSoftPaqFolderDoesNotExist()
        {
            // Both the constructor and Build run inside the lambda, so this shows an
            // InvalidDataException is thrown by the end of Build, not which of the two throws it.
            Assert.Throws<InvalidDataException>(() => NewBuild(Path.Combine(SoftPaqMaker.NewFolder(), "missing")).Build());
        }

        [Theory]
        [InlineData(CompressionFormat.Zip, ".zip")]
        [InlineData(CompressionFormat.Cab, ".cab")]
        [InlineData(CompressionFormat.Wim, ".wim")]
        public void Build_PacksTheDriverPackIntoTheArchive(CompressionFormat format, string extension)
        {
            // archive has no extension; the build adds the one for the format and exposes the full
            // path as TargetArchive.
            string archive = Path.Combine(SoftPaqMaker.NewFolder(), "pack");
            DriverPackBuild build = NewBuild(MakeSoftPaqFolder(), format, archive);

            Assert.True(build.Build());

            Assert.Equal(archive + extension, build.TargetArchive);
            string unpacked = SoftPaqMaker.NewFolder();
            using (var stream = CompressionStream.Unpack(build.TargetArchive))
            {
                stream.ExtractFiles(unpacked, null);
            }

            // Both sides are made relative and sorted, so the comparison ignores listing order;
            // the Contains check rules out both sides being empty.
            string[] expected = Directory.GetFiles(build.DriverPackContentPath, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(build.DriverPackContentPath, f)).OrderBy(f => f).ToArray();
            string[] actual = Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(unpacked, f)).OrderBy(f => f).ToArray();
            Assert.Contains(Path.Combine("Network", "Acme", "sp1002", "src", "x64", "sp1002.inf"), actual);
            Assert.Equal(expected, actual);
        }
    }
}
