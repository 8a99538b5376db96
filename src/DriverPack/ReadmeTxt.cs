/*
 * Writes a plain-text report of a driver pack build to the path given at construction. WriteFile
 * passes the same writer through the header, warning counts, per-status result lists, the list of
 * included inf paths and a footer, in that order. Every list comes from one result list filtered
 * on AnalyzeStatus. The warning counts use the same filters, so the numbers in different sections
 * agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVEVO.Manageability.Core.DriverPack
{
    public class DriverPackReadmeTxt
    {
        private String _path;

        public DriverPackReadmeTxt(String path)
        {
            _path = path;
        }

        public void WriteFile(String driverPackName, String targetOsCode, String softPaqExtractedPath,
            String dataFilePath, List<AnalyzeResult> resultList, int numFailedCopy)
        {
            // Existing content is overwritten because append is false, and ASCII encoding turns
            // any non-ASCII character, such as one in a path or name, into '?'.
            using (StreamWriter writer = new StreamWriter(_path, false, System.Text.Encoding.ASCII))
            {
                // AutoFlush pushes each line to the file as soon as it is written.
                writer.AutoFlush = true;

                WriteHeader(writer, driverPackName, targetOsCode, softPaqExtractedPath, dataFilePath);
                WriteWarnings(writer, resultList, numFailedCopy);
                WriteStatus(writer, resultList);
                WritePathList(writer, resultList);
                WriteFooter(writer);

                writer.Close();
            }
        }

        private void WriteStatus(StreamWriter writer, List<AnalyzeResult> resultList)
        {
            // Every result counts as selected, whatever its status.
            WriteSelected(writer, resultList.ToArray(), Constants.SoftPaqSelectedLabel);

            // Downloaded covers Ok plus SoftPaqExtractFailure. For example, five results with
            // three Ok, one extract failure and one SoftPaqExePathNotExist list four downloaded,
            // three candidates and two rejected.
            AnalyzeResult[] downloadResults = resultList.Where(x =>
                x.Status.Equals(AnalyzeStatus.Ok) || x.Status.Equals(AnalyzeStatus.SoftPaqExtractFailure)).ToArray();
            WriteDownloaded(writer, downloadResults, Constants.ReadmeSoftPaqDownloadedLabel);

            AnalyzeResult[] candidateResults =
                resultList.Where(x => x.Status.Equals(AnalyzeStatus.Ok)).ToArray();
            WriteCandidateOrRejected(writer, candidateResults, Constants.SoftPaqCandidatesLabel);

            AnalyzeResult[] failedCandidateResults =
                resultList.Where(x => !x.Status.Equals(AnalyzeStatus.Ok)).ToArray();
            WriteCandidateOrRejected(writer, failedCandidateResults, Constants.SoftPaqRejectedLabel);
        }

        private void WriteHeader(StreamWriter writer, String driverPackName, String targetOsCode,
            String softPaqExtractedPath, String dataFilePath)
        {
            // The date and time come from a single DateTime.Now read and use the current culture's
            // long patterns.
            DateTime now = DateTime.Now;
            writer.WriteLine(Constants.ReadmeTitle);
            writer.WriteLine("");
            writer.WriteLine(@"Driver Pack Name: " + driverPackName);
            writer.WriteLine(@"Date Created: " + now.ToLongDateString());
            writer.WriteLine(@"Time Created: " + now.ToLongTimeString());
            writer.WriteLine(@"Author: IXVEVO Driver Pack Builder");
            writer.WriteLine("OS-Bitness: [" + targetOsCode + "]");
            writer.WriteLine(@"Input Directory: " + softPaqExtractedPath);
            writer.WriteLine(@"Output Directory: " + dataFilePath);
            writer.WriteLine("");
        }

        private void WriteWarnings(StreamWriter writer, List<AnalyzeResult> resultList, int numFailedCopy)
        {
            writer.WriteLine(@"*****WARNINGS * ****");
            // Rejected means everything not Ok, so it equals the rejected list count; download
            // failed counts only SoftPaqExePathNotExist.
            writer.WriteLine(
                $"# SoftPaqs rejected: {resultList.Count - resultList.Count(x => x.Status.Equals(AnalyzeStatus.Ok))}");
            writer.WriteLine(
                $"# Download failed: {resultList.Count(x => x.Status.Equals(AnalyzeStatus.SoftPaqExePathNotExist))}");
            // The caller supplies the failed-copy count; nothing here derives it.
            writer.WriteLine($"# Failed directories: {numFailedCopy}");
            writer.WriteLine(@"*****WARNINGS * ****");
            writer.WriteLine();
        }

        private void WriteSelected(StreamWriter writer, AnalyzeResult[] results, String label)
        {
            writer.WriteLine($"{label}: {results.Length}");
            foreach (var result in results)
            {
                // Selected entries show only the identifier in brackets, indented by two spaces.
                writer.WriteLine("  [" + result.GetId() + "]");
            }

            writer.WriteLine("");
        }

        private void WriteDownloaded(StreamWriter writer, AnalyzeResult[] results, String label)
        {
            writer.WriteLine($"{label}: {results.Length}");
            foreach (var result in results)
            {
                // Each result must carry a Cva with a General section, because its vendor version
                // and category are printed.
                writer.WriteLine("[" + result.GetId() + "] [Title] [" + result.Cva.General.VendorVersion +
                                 "] [" + result.Cva.General.Category + "]");
                writer.WriteLine("");
            }

            writer.WriteLine("");
        }


        private void WriteCandidateOrRejected(StreamWriter writer, AnalyzeResult[] results, String label)
        {
            // No space follows the colon here, unlike the selected and downloaded headings.
            writer.WriteLine($"{label}:{results.Length}");
            foreach (var result in results)
            {
                writer.WriteLine("[" + result.GetId() + "] [Title] [" + result.Cva.General.VendorVersion +
                                 "] [" + result.Cva.General.Category + "] [" + result.StatusDescription + "]");
                writer.WriteLine("");
            }

            writer.WriteLine("");
        }

        private void WritePathList(StreamWriter writer, List<AnalyzeResult> resultList)
        {
            writer.WriteLine("");
            writer.WriteLine("");
            writer.WriteLine(Constants.ReadmeDriverPathSectionDivider);

            var selectedResults = resultList.Where(x => x.Status.Equals(AnalyzeStatus.Ok)).ToArray();
            // The count is of Ok results, not of path lines; a result with three inf paths prints
            // three lines below.
            writer.WriteLine("{0}:{1}", Constants.DriverPathLabel, selectedResults.Count());
            foreach (var result in selectedResults)
            {
                // An Ok result with no inf paths adds no line.
                foreach (var path in result.InfPaths)
                {
                    writer.WriteLine("[Success] - [" + result.GetId() + "] - [Title] - [" +
                                     result.Cva.General.VendorVersion + "] - [" +
                                     result.Cva.General.Category + "] - [" +
                                     result.StatusDescription + "] - [" +
                                     path + "]");
                }
            }
            writer.WriteLine("");
            writer.WriteLine("Failed SoftPaq Directories in Driver Pack:0");

            writer.WriteLine("");
        }

        private void WriteFooter(StreamWriter writer)
        {
            writer.WriteLine("");
            writer.WriteLine(
                $"Generated by IXVEVO Driver Pack Builder Version {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}");
            writer.WriteLine(Constants.CopyrightLabel);
        }
    }
}
