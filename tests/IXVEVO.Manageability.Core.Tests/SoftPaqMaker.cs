/*
 * Builds SoftPaq test fixtures on disk. NewFolder gives a fresh temporary directory. Make writes a
 * zip archive named number.exe into it, hashes it with SHA-256, can then delete it, and writes
 * number.cva from the CvaLines template with the number, hash, DPB flag and OS key filled in.
 * Tests get the cva path back, and the exe sits beside it under the same number.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace IXVEVO.Manageability.Core.Tests
{
    /// <summary>
    /// Makes SoftPaqs for the tests: a zip named spNNNN.exe and the spNNNN.cva beside it.
    /// </summary>
    internal static class SoftPaqMaker
    {
        internal static string NewFolder()
        {
            // The random name gives each call its own folder, and CreateDirectory also creates the
            // shared ixvevo-tests parent if it is missing.
            string path = Path.Combine(Path.GetTempPath(), "ixvevo-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The os value names two INFPath keys, so with the default both src/x64/ and src/common
        /// lines are written under W10_64_INFPath.
        /// </summary>
        internal static string[] CvaLines(string number, string sha256, string dpbCompliant = "1", string os = "W10_64")
        {
            return $@"[CVA File Information]
CVATimeStamp=20200512T103000-500
[General]
PN={number}
Category=Driver-Network
VendorName=Acme
VendorVersion=22.40.0.7, A, 1
[Install Execution]
SilentInstall=""msiexec /i driver.msi /qn""
[System Information]
SysId1=0x8549
SysName1=EliteBook 840 G7, EliteBook 850 G7
[Softpaq]
SoftpaqNumber={number}
SoftPaqSHA256={sha256}
[Private]
DPB_Compliant={dpbCompliant}
Private_SSMCompliant=1
[Private_Fixes]
; not a fix
Fixes a link=down issue.
[Detail File Information]
bios.bin=ROM,Q78,01,15,20,20
net.sys=src/x64/net.sys,0x0016,0x0028,0x0000,0x0007,WIN10,WIN11
broken.sys=src/x64/broken.sys,0x00ZZ,0,0,0,WIN10
short.sys=src/x64/short.sys,1
[Devices_INFPath]
{os}_INFPath=src/x64/
{os}_INFPath=src/common
W11_64_INFPath=src/w11
[ReturnCode]
0:SUCCESS:NOREBOOT=The installation was successful
3010:SUCCESS:REBOOT=A reboot is needed
1603:FAILURE:NOREBOOT=Fatal error
abc:SUCCESS:NOREBOOT=Not a number
1602:CANCEL=Malformed".Split('\n');
        }

        /// <summary>
        /// Writes a SoftPaq whose exe holds src/x64, src/common, src/w11 and setup.txt.
        /// </summary>
        /// <returns>The path to the cva file.</returns>
        internal static string Make(string folder, string number, string dpbCompliant = "1", string os = "W10_64", bool writeExe = true, string sha256 = null)
        {
            string exe = Path.Combine(folder, number + ".exe");
            // Create mode fails if number.exe already exists, so each number can be made only once
            // per folder.
            using (ZipArchive zip = ZipFile.Open(exe, ZipArchiveMode.Create))
            {
                foreach (string entry in new[] { "src/x64/" + number + ".inf", "src/x64/" + number + ".sys", "src/common/common.cat", "src/w11/" + number + ".inf", "setup.txt" })
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                    {
                        // Each entry's content includes the number, so SoftPaqs with different
                        // numbers hash differently.
                        writer.Write(number + " " + entry);
                    }
                }
            }

            // Hashing happens after the archive is disposed, so the file is complete. A
            // caller-given sha256 is written unchecked and can differ from the exe.
            sha256 = sha256 ?? Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(exe)));
            if (!writeExe)
            {
                // The cva still records the hash of the deleted exe.
                File.Delete(exe);
            }

            string cva = Path.Combine(folder, number + ".cva");
            File.WriteAllLines(cva, CvaLines(number, sha256, dpbCompliant, os));
            return cva;
        }
    }
}
