/*
 * Checks AnalyzeResult against SoftPaq fixtures from SoftPaqMaker. Each test writes a .cva file in
 * a fresh folder, runs Analyze, and only then reads Status, GetId and InfPaths. The cases cover
 * one accepted SoftPaq, four rejected ones, and payload files with SoftPaq lines removed.
 */
using System.IO;
using System.Linq;
using IXVEVO.Manageability.Core.DriverPack;
using Xunit;

namespace IXVEVO.Manageability.Core.Tests
{
    public class AnalyzeResultTests
    {
        [Fact]
        public void Analyze_AcceptsACompliantSoftPaqWithInfPathsForTheOs()
        {
            var result = new AnalyzeResult(SoftPaqMaker.Make(SoftPaqMaker.NewFolder(), "sp1001"), "W10_64");

            result.Analyze();

            Assert.Equal(AnalyzeStatus.Ok, result.Status);
            Assert.Equal("sp1001", result.GetId());
            // The expected list keeps the file order and the trailing slash of the first path, so
            // InfPaths is compared as an ordered list, not a set.
            Assert.Equal(new[] { "src/x64/", "src/common" }, result.InfPaths);
        }

        /// <summary>
        /// Each row changes one fixture input and names the status expected: DPB_Compliant 0, no
        /// exe written, a SHA-256 of 00FF, and an OS of W7_32 while W10_64 is analysed.
        /// </summary>
        [Theory]
        [InlineData("0", "W10_64", true, null, AnalyzeStatus.NotApplicable)]
        [InlineData("1", "W10_64", false, null, AnalyzeStatus.SoftPaqExePathNotExist)]
        [InlineData("1", "W10_64", true, "00FF", AnalyzeStatus.SoftPaqSha256NotMatch)]
        [InlineData("1", "W7_32", true, null, AnalyzeStatus.InvalidInfPathSectionError)]
        public void Analyze_RejectsASoftPaqThatCannotBeUsed(string dpbCompliant, string os, bool writeExe, string sha256, AnalyzeStatus expected)
        {
            string cva = SoftPaqMaker.Make(SoftPaqMaker.NewFolder(), "sp1001", dpbCompliant, os, writeExe, sha256);
            var result = new AnalyzeResult(cva, "W10_64");

            result.Analyze();

            Assert.Equal(expected, result.Status);
        }

        [Theory]
        [InlineData(AnalyzeStatus.Ok, "[Softpaq]", "SoftpaqNumber=", "SoftPaqSHA256=")]
        [InlineData(AnalyzeStatus.Ok, "SoftpaqNumber=")]
        [InlineData(AnalyzeStatus.NotApplicable, "[Softpaq]", "SoftpaqNumber=", "SoftPaqSHA256=", "[Private]", "DPB_Compliant=", "Private_SSMCompliant=")]
        public void Analyze_ReadsAPayloadThatIsNotASoftPaq(AnalyzeStatus expected, params string[] droppedLines)
        {
            string cva = Path.Combine(SoftPaqMaker.NewFolder(), "payload.cva");
            // Lines are dropped by prefix. Dropping only SoftpaqNumber= still gives Ok, while
            // dropping the [Private] lines as well gives NotApplicable; in every row GetId is
            // empty.
            File.WriteAllLines(cva, SoftPaqMaker.CvaLines("sp1001", "00FF").Where(line => !droppedLines.Any(line.StartsWith)));
            var result = new AnalyzeResult(cva, "W10_64");

            result.Analyze();

            Assert.Equal(expected, result.Status);
            Assert.Equal(string.Empty, result.GetId());
        }
    }
}
