/*
 * Tests CvaParser and the section objects of CvaEntity against one fixture: SoftPaqMaker.CvaLines
 * for sp1001 with hash ABCD. Cva is parsed once from raw lines and shared by the tests, which only
 * read it. The first test also parses the same lines through IniFile to show that both inputs map
 * alike. The rest check the helpers for system IDs, models, INF paths per OS, return codes,
 * install commands, categories and compliance flags.
 */
using System;
using System.Linq;
using IXVEVO.Common.Utilities;
using IXVEVO.Manageability.Core.Cva;
using Xunit;

namespace IXVEVO.Manageability.Core.Tests
{
    public class CvaParserTests
    {
        private static readonly CvaEntity Cva = CvaParser.Parse(SoftPaqMaker.CvaLines("sp1001", "ABCD"));

        [Fact]
        public void Parse_MapsEverySectionFromLinesAndFromAnIniFile()
        {
            CvaEntity fromIni = CvaParser.Parse(new IniFile(SoftPaqMaker.CvaLines("sp1001", "ABCD")));

            foreach (CvaEntity cva in new[] { Cva, fromIni })
            {
                Assert.Equal("20200512T103000-500", cva.CvaFileInformation.CvaTimeStamp);
                Assert.Equal("sp1001", cva.General.PN);
                Assert.Equal("22.40.0.7, A, 1", cva.General.VendorVersion);
                // SilentInstall keeps the surrounding quotes from the file;
                // GetSanitizedSilentInstall, tested below, returns the command without them.
                Assert.Equal("\"msiexec /i driver.msi /qn\"", cva.InstallExecution.SilentInstall);
                Assert.Equal("0x8549", cva.SystemInformation.Single().SystemId);
                Assert.Equal("ABCD", cva.Softpaq.SoftPaqSHA256);
                Assert.Equal("1", cva.Private.DPB_Compliant);
                // The expected text holds an = sign, so the value must not be cut at that point.
                Assert.Equal("Fixes a link=down issue.", cva.PrivateFixes);
                Assert.Equal(4, cva.DetailFileInformation.Count());
                Assert.Equal(3, cva.DevicesInfPath.Count());
                Assert.Equal(5, cva.ReturnCode.Count());
            }
        }

        [Fact]
        public void SystemInformation_MatchesSystemIdsWithOrWithoutPrefixAndModelNames()
        {
            // IDs match with or without the 0x prefix, whether the file stores 0x8549 or bare
            // 8549.
            Assert.True(Cva.SystemInformation.SupportsSystemId("8549"));
            Assert.True(Cva.SystemInformation.SupportsSystemId("0x8549"));
            Assert.False(Cva.SystemInformation.SupportsSystemId("8550"));
            var withoutPrefix = CvaParser.Parse(new[] { "[System Information]", "SysId1=8549" }).SystemInformation;
            Assert.True(withoutPrefix.SupportsSystemId("8549"));
            Assert.True(withoutPrefix.SupportsSystemId("0x8549"));
            // Model names match regardless of case and surrounding spaces, and a different model
            // number does not match.
            Assert.True(Cva.SystemInformation.SupportsModel(" elitebook 850 G7 "));
            Assert.False(Cva.SystemInformation.SupportsModel("EliteBook 860 G7"));
        }

        [Fact]
        public void DevicesInfPath_ListsThePathsOfAnOs()
        {
            // GetInfPathList returns the paths for one OS key in file order. It returns null for
            // W7_32, which the file lacks, and throws InvalidOperationException for WT64.
            Assert.Equal(new[] { "src/x64/", "src/common" }, Cva.DevicesInfPath.GetInfPathList("W10_64"));
            Assert.Equal(new[] { "src/w11" }, Cva.DevicesInfPath.GetInfPathList("W11_64_22H2"));
            Assert.Null(Cva.DevicesInfPath.GetInfPathList("W7_32"));
            Assert.Throws<InvalidOperationException>(() => Cva.DevicesInfPath.GetInfPathList("WT64"));
            // SupportsOs is asked with the full key including the _INFPath suffix; W7_32, absent
            // from the file, gives false.
            Assert.True(Cva.DevicesInfPath.SupportsOs("W10_64_INFPath"));
            Assert.False(Cva.DevicesInfPath.SupportsOs("W7_32"));
        }

        [Fact]
        public void ReturnCode_TellsSuccessAndReboot()
        {
            // 0 is success without a reboot and 3010 is success with one; 1603, 1602 and the
            // unlisted 42 all fail.
            Assert.True(Cva.ReturnCode.IsSuccessful(0, out bool reboot));
            Assert.False(reboot);
            Assert.True(Cva.ReturnCode.IsSuccessful(3010, out reboot));
            Assert.True(reboot);
            Assert.False(Cva.ReturnCode.IsSuccessful(1603, out _));
            Assert.False(Cva.ReturnCode.IsSuccessful(1602, out _));
            Assert.False(Cva.ReturnCode.IsSuccessful(42, out _));
            // Items holds only the keys 0, 3010 and 1603 in this order, fewer than the five
            // entries ReturnCode enumerates.
            Assert.Equal(new[] { 0, 3010, 1603 }, Cva.ReturnCode.Items.Keys);
        }

        [Fact]
        public void SectionHelpers_AnswerFromTheParsedValues()
        {
            Assert.Equal("msiexec /i driver.msi /qn", Cva.InstallExecution.GetSanitizedSilentInstall());
            Assert.Equal("driver.msi", Cva.InstallExecution.GetMsiFile());
            Assert.False(Cva.General.IsFirmware());
            Assert.False(Cva.General.IsDriverPack());
            // A General with only Category set is enough for IsFirmware or IsDriverPack; the
            // fixture's category is neither.
            Assert.True(new Core.Cva.Sections.General { Category = "Device - Firmware" }.IsFirmware());
            Assert.True(new Core.Cva.Sections.General { Category = "Manageability - DriverPack" }.IsDriverPack());
            Assert.True(Cva.Private.IsDpbCompliant());
            Assert.True(Cva.Private.IsSsmCompliant());
            // A Private with no values set is not SSM compliant.
            Assert.False(new Core.Cva.Sections.Private().IsSsmCompliant());
        }

        [Fact]
        public void DetailFileInformation_ReadsBiosFamiliesAndFileVersions()
        {
            // Bios entries supply the family list and a parsed Date; File entries expose the
            // relative path, version and OS list as written.
            Assert.Equal(new[] { "Q78" }, Cva.DetailFileInformation.GetBiosFamilies());
            Assert.Equal(new DateTime(2020, 1, 15), Cva.DetailFileInformation.Bios.Single().Date);
            var file = Cva.DetailFileInformation.File.Single();
            Assert.Equal("src/x64/net.sys", file.RelativePath);
            Assert.Equal("22.40.0.7", file.FileVersion);
            Assert.Equal("WIN10,WIN11", file.OsData);
        }
    }
}
