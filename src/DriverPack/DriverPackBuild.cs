using IXVEVO.Common.Utilities;
using IXVEVO.Manageability.Compression;
using IXVEVO.Manageability.Compression.Interfaces;
using IXVEVO.Manageability.Core.Cva;
using IXVEVO.Manageability.Core.DriverPack;
using IXVEVO.Manageability.Core.Interfaces;
using IXVEVO.Logging.Serilog;
using Serilog;
using System.Collections.Specialized;
using System;
using System.Collections.Generic;
using System.IO;

namespace IXVEVO.Manageability.Core.DriverPack
{
    /// <summary>
    /// Driver pack builder.
    /// </summary>
    public class DriverPackBuild
    {
        private string _softPaqPath;
        private string _cvaOsCode;
        private string _driverPackName;
        private bool _addOsFolder;

        /// <summary>
        /// Callers may set this before Build. PrepareDriverPackContentFolder then reassigns it to
        /// the timestamped subfolder it creates.
        /// </summary>
        public string DriverPackContentPath;

        private const string Line = "-------------------------------------------------------";

        /// <summary>
        /// Construct a builder with input info.
        /// </summary>
        /// <param name="softPaqPath">Path to the source SoftPaqs with CVAs.</param>
        /// <param name="cvaOsCode">OS code in CVA.</param>
        /// <param name="driverPackName">Name for the driver pack content.</param>
        /// <param name="compressionFormat">Archive format for driver pack content. Default is no archive.</param>
        /// <param name="archiveFileSpec">Archive file to store the driver pack content. Required for .CAB, .WIM, or .ZIP.</param>
        /// <param name="addOsFolder">Indicate if adding OS folder level to the output folder hierarch.</param>
        public DriverPackBuild(string softPaqPath, string cvaOsCode, string driverPackName, CompressionFormat compressionFormat, string archiveFileSpec = "", bool addOsFolder = false)
        {
            _softPaqPath = softPaqPath;
            _cvaOsCode = cvaOsCode;
            _driverPackName = driverPackName;
            _addOsFolder = addOsFolder;
            SetTargetArchive(archiveFileSpec, compressionFormat);
        }

        /// <summary>
        /// Gets the target driver pack archive format. Possible values are .wim, .zip, .cab.
        /// </summary>
        public CompressionFormat TargetArchiveFormat { get; private set; }

        /// <summary>
        /// Gets the target driver pack archive file.
        /// If the file exists, it is overwritten.
        /// </summary>
        public string TargetArchive { get; private set; }

        /// <summary>
        /// Gets the data file output path for driver pack content.
        /// </summary>
        public string DataFilePath { get; private set; }

        /// <summary>
        /// Gets or sets the extraction path of input SoftPaqs.
        /// </summary>
        public string ExtractPath { get; set; }

        /// <summary>
        /// A list of analyze results for input SoftPaqs.
        /// </summary>
        public readonly List<AnalyzeResult> AnalyzeResultList = new List<AnalyzeResult>();

        /// <summary>
        /// Validate the target archive file.
        /// If the extension is not specified, add the extension for the compression option.
        /// </summary>
        /// <param name="archiveFileSpec">File path of the archive file. Can be empty.</param>
        /// <param name="format">Option of compression type. If the archive file has an extension, the compression type must be consistent with the file extension.</param>
        private void SetTargetArchive(string archiveFileSpec, CompressionFormat format)
        {
            this.TargetArchive = archiveFileSpec;
            this.TargetArchiveFormat = format;

            // Uncompressed and unknown formats fall back to ".cab". TargetArchive gets that
            // extension even though Pack is never called for Uncompressed.
            string ext = ".cab";
            switch (this.TargetArchiveFormat)
            {
                case CompressionFormat.Cab:
                    ext = ".cab";
                    break;
                case CompressionFormat.Zip:
                    ext = ".zip";
                    break;
                case CompressionFormat.Wim:
                    ext = ".wim";
                    break;
                default:
                    break;
            }

            // The suffix test is case-sensitive. "pack.ZIP" becomes "pack.ZIP.zip", and "pack.zip"
            // with Cab becomes "pack.zip.cab".
            if (!archiveFileSpec.EndsWith(ext))
            {
                this.TargetArchive += ext;
            }
        }

        /// <summary>
        /// Analyze all the input SoftPaqs.
        /// </summary>
        /// <returns>True if all the input SoftPaqs can be successfully used to build a valid driver pack; otherwise false.</returns>
        private bool Analyze()
        {
            // Paths must exist before the folder is prepared, and the log is set up last because
            // its file lives in DataFilePath.
            this.InitializePaths();
            this.PrepareDriverPackContentFolder();
            this.InitializeLog();

            Log.Information("Start analyzing input");
            if (this._softPaqPath.Length > 0 && !Directory.Exists(this._softPaqPath))
            {
                string msg = "SoftPaq path does not exists: " + this._softPaqPath;
                Log.Error(msg);
                throw new InvalidDataException(msg);
            }

            // Only results with status Ok are added to the list.
            this.AnalyzeInputPathContent(this._softPaqPath);
            // Extraction follows analysis because only Ok SoftPaq results are extracted.
            this.ExtractSoftPaqs();

            Log.Information("Complete analyzing input");
            // The list holds only Ok results, or ones extraction turned into failures. An empty
            // list passes, so a folder with no cva files still builds.
            return this.AnalyzeResultList.TrueForAll(y => y.Status == AnalyzeStatus.Ok || y.Status == AnalyzeStatus.NotApplicable);
        }

        /// <summary>
        /// Build a IXVEVO driver-pack.
        /// </summary>
        /// <returns>True if all required INF content has been copied; otherwise false.</returns>
        public bool Build()
        {
            if (!this.Analyze())
            {
                string msg = "Failed to analyze the input SoftPaq folder " + _softPaqPath + ". Exit build.";
                Log.Error(msg);
                // Analysis failure throws instead of returning false.
                throw new Exception(msg);
            }

            Log.Information("Start building the driver pack content.");

            bool allCopied = true;
            string rootPath = this.DataFilePath;

            // Stores the list of INF paths that failed copy.
            List<string> failedCopyInfList = new List<string>();

            foreach (var input in this.AnalyzeResultList)
            {
                // Reached only when every result is Ok or NotApplicable, and NotApplicable results
                // are never in the list.
                if (input.Status == AnalyzeStatus.Ok)
                {
                    string targetPath;
                    // Creates category, vendor and id folders under DataFilePath.
                    this.CreateLevelFolders(rootPath, input.Cva, input.IsSoftPaq, out targetPath);
                    Log.Information("---------------");
                    Log.Information("Created content path for " + input.GetId() + ": " + targetPath);

                    // Copy the cva from source to driver pack content folder.
                    File.Copy(input.CvaPath, Path.Combine(targetPath, input.GetCvaFileName()), true);
                    // This matches each result's TargetOs, since AnalyzeInputPathContent passes
                    // the same OS code.
                    var requiredInfFolders = input.Cva.DevicesInfPath.GetInfPathList(this._cvaOsCode);

                    foreach (var requiredInfFolder in requiredInfFolders)
                    {
                        string inputPath = Path.Combine(input.ContentPath, requiredInfFolder);
                        string outputPath = Path.Combine(targetPath, requiredInfFolder);
                        // Path.Combine returns a rooted second argument unchanged and keeps "..",
                        // so paths are checked after combining.
                        if (!IsPathWithin(input.ContentPath, inputPath) || !IsPathWithin(targetPath, outputPath))
                        {
                            Log.Error("INF path " + requiredInfFolder + " of " + input.GetId() + " is outside of the SoftPaq content folder.");
                            allCopied = false;
                            // Failed folders are recorded once by name across all SoftPaqs. The
                            // count goes to the readme.
                            if (!failedCopyInfList.Contains(requiredInfFolder))
                            {
                                failedCopyInfList.Add(requiredInfFolder);
                            }

                            continue;
                        }

                        Log.Information("Copying INF and related files from " + inputPath + " to " + outputPath);
                        // A failed copy leaves whatever was already copied.
                        if (!this.DirectoryCopy(inputPath, outputPath))
                        {
                            allCopied = false;
                            if (!failedCopyInfList.Contains(requiredInfFolder))
                            {
                                failedCopyInfList.Add(requiredInfFolder);
                            }
                        }
                    }
                }
            }

            Log.Information("Complete building the driver pack content.");
            Log.Information(Line);
            // The log is flushed and closed before packing, so the log file inside DataFilePath is
            // complete. Serilog's CloseAndFlush resets the static logger, so later Log calls go
            // nowhere.
            Log.CloseAndFlush();

            // Data files are written before packing so they end up in the archive.
            this.WriteDataFiles(failedCopyInfList.Count);

            if (this.TargetArchiveFormat != CompressionFormat.Uncompressed)
            {
                // The archive is built even when some INF folders failed to copy.
                this.Pack();
            }

            return allCopied;
        }

        private void Pack()
        {
            if (this.DriverPackContentPath.Length == 0 || !Directory.Exists(this.DriverPackContentPath))
            {
                string msg = "Failed to build the driver pack content previously, so cannot pack it.";
                Log.Information(msg);
                throw new InvalidDataException(msg);
            }

            try
            {
                switch (this.TargetArchiveFormat)
                {
                    case CompressionFormat.Zip:
                        // FileMode.Create overwrites an existing archive.
                        using (FileStream fs = new FileStream(this.TargetArchive, FileMode.Create))
                        {
                            CompressionStreamZip.Pack(fs).PackFiles(this.DriverPackContentPath, null, true);
                        }

                        break;
                    case CompressionFormat.Cab:
                        using (FileStream fs = new FileStream(this.TargetArchive, FileMode.Create))
                        {
                            CompressionStreamCab.Pack(fs).PackFiles(this.DriverPackContentPath, null, true);
                        }

                        break;
                    case CompressionFormat.Wim:
                        using (ICompressionPackStream stream = CompressionStreamWim.Pack(this.TargetArchive))
                        {
                            stream.PackFiles(this.DriverPackContentPath, null, true);
                        }

                        break;
                    default:
                        break;
                }

                // Checked after the stream is disposed, so the file on disk is complete.
                FileInfo fi = new FileInfo(this.TargetArchive);
                if (!fi.Exists)
                {
                    string msg = "The archive file " + this.TargetArchive + " does not exist!";
                    Log.Error(msg);
                    throw new Exception(msg);
                }

                if (fi.Length == 0)
                {
                    string msg = "The target archive file " + this.TargetArchive + " is empty!";
                    Log.Error(msg);
                    throw new Exception(msg);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to create an archive file for the driver pack");
                Log.Error($"{ex}");
                // Rethrown after logging, preserving the original stack.
                throw;
            }
        }

        private void WriteDataFiles(int numFailedCopy)
        {
            // Write driver pack content csv.
            DriverPackContentCsv commaSeparatedValues = new DriverPackContentCsv(Path.Combine(this.DataFilePath, Constants.ContentCsvFileName));
            commaSeparatedValues.WriteFile(this._driverPackName, this._cvaOsCode, this.ExtractPath, this.DataFilePath, this.AnalyzeResultList);

            // The schema is written before the manifest xml that it describes.
            this.WriteManifestXsd();

            // Write driver pack info xml.
            DriverPackManifestXml manifestXml = new DriverPackManifestXml(Path.Combine(this.DataFilePath, Constants.ManifestFileName));
            manifestXml.WriteFile(this._driverPackName, this.AnalyzeResultList);

            // Write driver pack read-me txt.
            DriverPackReadmeTxt readmeTxt = new DriverPackReadmeTxt(Path.Combine(this.DataFilePath, Constants.ReadMeFileName));
            readmeTxt.WriteFile(this._driverPackName, this._cvaOsCode, this.ExtractPath, this.DataFilePath, this.AnalyzeResultList, numFailedCopy);
        }

        private void WriteManifestXsd()
        {
            try
            {
                using (StreamWriter file = new StreamWriter(Path.Combine(this.DataFilePath, Constants.ManifestSchemaFileName)))
                {
                    // The root element requires a schemaVersion attribute of the form
                    // digits.digits, one to five digits on each side, e.g. "1.0".
                    file.Write("\r\n" +
                        "<!--W3C Schema generated by XMLSpy v2008 rel. 2 sp1 (http://www.altova.com)-->\r\n" +
                        "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>\r\n" +
                        "\t<xs:element name='SoftPaqTitle' type='xs:string'/>\r\n" +
                        "\t<xs:element name='Version' type='xs:string'/>\r\n" +
                        "\t<xs:element name='SoftPaqNumber' type='xs:string'/>\r\n" +
                        "\t<xs:element name='Dir' type='xs:string'/>\r\n" +
                        "\t<xs:element name='IncludedDir'>\r\n" +
                        "\t\t<xs:complexType>\r\n" +
                        "\t\t\t<xs:annotation>\r\n" +
                        "\t\t\t\t<xs:documentation>The list of locations to driver files in a SoftPaq</xs:documentation>\r\n" +
                        "\t\t\t</xs:annotation>\r\n" +
                        "\t\t\t<xs:sequence>\r\n" +
                        "\t\t\t\t<xs:element ref='Dir' minOccurs='0' maxOccurs='unbounded'/>\r\n" +
                        "\t\t\t</xs:sequence>\r\n" +
                        "\t\t</xs:complexType>\r\n" +
                        "\t</xs:element>\r\n" +
                        "\t<xs:element name='SoftPaq'>\r\n" +
                        "\t\t<xs:complexType>\r\n" +
                        "\t\t\t<xs:sequence>\r\n" +
                        "\t\t\t\t<xs:element ref='SoftPaqNumber'/>\r\n" +
                        "\t\t\t\t<xs:element ref='SoftPaqTitle'/>\r\n" +
                        "\t\t\t\t<xs:element ref='Version'/>\r\n" +
                        "\t\t\t\t<xs:element ref='IncludedDir'/>\r\n" +
                        "\t\t\t</xs:sequence>\r\n" +
                        "\t\t</xs:complexType>\r\n" +
                        "\t</xs:element>\r\n" +
                        "\t<xs:element name='DriverPackTitle' type='xs:string'/>\r\n" +
                        "\t<xs:element name='CreatedTime' type='xs:dateTime'/>\r\n" +
                        "\t<xs:element name='Author' type='xs:string'/>\r\n" +
                        "\t<xs:element name='Tool' type='xs:string'/>\r\n" +
                        "\t<xs:element name='GeneratedBy'>\r\n" +
                        "\t\t<xs:complexType>\r\n" +
                        "\t\t\t<xs:sequence>\r\n" +
                        "\t\t\t\t<xs:element ref='Tool'/>\r\n" +
                        "\t\t\t\t<xs:element ref='Version'/>\r\n" +
                        "\t\t\t</xs:sequence>\r\n" +
                        "\t\t</xs:complexType>\r\n" +
                        "\t</xs:element>\r\n" +
                        "\t<xs:element name='Info'>\r\n" +
                        "\t\t<xs:complexType>\r\n" +
                        "\t\t\t<xs:annotation>\r\n" +
                        "\t\t\t\t<xs:documentation>The general information about an IXVEVO driver pack</xs:documentation>\r\n" +
                        "\t\t\t</xs:annotation>\r\n" +
                        "\t\t\t<xs:sequence>\r\n" +
                        "\t\t\t\t<xs:element ref='DriverPackTitle'/>\r\n" +
                        "\t\t\t\t<xs:element ref='CreatedTime'/>\r\n" +
                        "\t\t\t\t<xs:element ref='Author'/>\r\n" +
                        "\t\t\t\t<xs:element ref='GeneratedBy'/>\r\n" +
                        "\t\t\t</xs:sequence>\r\n" +
                        "\t\t</xs:complexType>\r\n" +
                        "\t</xs:element>\r\n" +
                        "\t<xs:element name='IncludedSoftPaq'>\r\n" +
                        "\t\t<xs:complexType>\r\n" +
                        "\t\t\t<xs:sequence>\r\n" +
                        "\t\t\t\t<xs:element ref='SoftPaq' minOccurs='0' maxOccurs='unbounded'/>\r\n" +
                        "\t\t\t</xs:sequence>\r\n" +
                        "\t\t</xs:complexType>\r\n" +
                        "\t</xs:element>\r\n" +
                        "\t<xs:element name='HPDriverPack'>\r\n" +
                        "\t\t<xs:annotation>\r\n" +
                        "\t\t\t<xs:documentation>All the information about an IXVEVO driver pack</xs:documentation>\r\n" +
                        "\t\t</xs:annotation>\r\n" +
                        "\t\t<xs:complexType>\r\n" +
                        "\t\t\t<xs:sequence>\r\n" +
                        "\t\t\t\t<xs:element ref='Info'/>\r\n" +
                        "\t\t\t\t<xs:element ref='IncludedSoftPaq'/>\r\n" +
                        "\t\t\t</xs:sequence>\r\n" +
                        "\t\t\t<xs:attribute name='schemaVersion' use='required'>\r\n" +
                        "\t\t\t\t<xs:simpleType>\r\n" +
                        "\t\t\t\t\t<xs:restriction base='xs:string'>\r\n" +
                        "\t\t\t\t\t\t<xs:pattern value='\\d{1,5}\\.\\d{1,5}'/>\r\n" +
                        "\t\t\t\t\t</xs:restriction>\r\n" +
                        "\t\t\t\t</xs:simpleType>\r\n" +
                        "\t\t\t</xs:attribute>\r\n" +
                        "\t\t</xs:complexType>\r\n" +
                        "\t</xs:element>\r\n" +
                        "</xs:schema>\r\n");
                    file.Flush();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to create manifest xsd file. {ex}");
                throw;
            }
        }

        /// <summary>
        /// The Driver-Software levels are 1 and 2. The HPIA client category strings serequired for the hierarchy are 3 and 4, where 3 is the device category and 4 is the vendor.
        /// Please note that these category numbers are not related to the folder level numbers that include the level of extraction into the destination folder. Categories 3 and 4 have destination folder numbers 2 and 3,
        /// category 5 has destination folder number 4.
        /// </summary>
        /// <param name="category">Category string, e.g. "Driver-Prog".</param>
        /// <returns>Category for hierarchy folder names.</returns>
        private string GetCategoryLevelFolderName(string category)
        {
            string trimmable = "Driver";
            // Contains is case-sensitive. "Driver-Prog" gives "Prog" and "Driver - Network" gives
            // "Network", while "driver-x" gives "Other". Every "Driver" and hyphen is removed, not
            // just the leading ones.
            return category.Contains(trimmable) ? category.Replace(trimmable, "").Replace("-", "").Trim() : "Other";
        }

        /// <summary>
        /// Create hierarchic folders for a target cva. The returned output path is merely for customsoftpaq, where there is only one input SoftPaq, for other build types, this method has no use.
        /// </summary>
        /// <param name="path">The root path of target level folders.</param>
        /// <param name="cva">The target CVA.</param>
        /// <param name="isSoftPaq">Indicates the payload is a SoftPaq.</param>
        /// <param name="outputPath">The hierarchic folder path to be returned.</param>
        private void CreateLevelFolders(string path, CvaEntity cva, bool isSoftPaq, out string outputPath)
        {
            outputPath = path;

            // Levels 3 to 5 give three nested folders: category, vendor, then the SoftPaq number
            // or PN.
            for (int level = 3; level <= 5; level++)
            {
                string subFolder = string.Empty;
                switch (level)
                {
                    case 3:
                        subFolder = this.GetCategoryLevelFolderName(cva.General.Category);
                        break;
                    case 4:
                        subFolder = cva.General.VendorName;
                        break;
                    case 5:
                        // Lowercased, the same as AnalyzeResult.GetId.
                        subFolder = isSoftPaq ? cva.Softpaq.SoftpaqNumber.ToLower() : cva.General.PN;
                        break;
                    default:
                        break;
                }

                // CVA values could be rooted or hold "..", so every level is checked against the
                // root. A null value makes Path.Combine throw.
                outputPath = Path.Combine(outputPath, subFolder);
                if (!IsPathWithin(path, outputPath))
                {
                    string msg = "Level folder " + outputPath + " is outside of the driver pack content folder " + path;
                    Log.Error(msg);
                    throw new InvalidDataException(msg);
                }

                Log.Information("Creating level folder " + outputPath);
                // An empty value leaves outputPath unchanged, so no extra level is added.
                Directory.CreateDirectory(outputPath);
            }
        }

        /// <summary>
        /// References: http://msdn.microsoft.com/en-us/library/bb762914(v=vs.110).aspx
        /// </summary>
        /// <param name="source">Source directory path.</param>
        /// <param name="dest">Destination directory path.</param>
        /// <returns>True if all previously available content are copied; otherwise false.</returns>
        private bool DirectoryCopy(string source, string dest)
        {
            try
            {
                // Trailing separators are removed so Substring(source.Length + 1) drops exactly
                // the source and one separator. Source "C:\x\" and file "C:\x\a.inf" give "a.inf".
                source = source.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // The destination is created even when the source has no content.
                Directory.CreateDirectory(dest);

                // https://msdn.microsoft.com/library/wz42302f(v=vs.110).aspx
                foreach (string dirPath in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                {
                    // http://msdn.microsoft.com/en-us/library/system.io.directory.createdirectory(v=vs.110).aspx
                    // This method does not throw an exception if the specified directory already exists.
                    Directory.CreateDirectory(Path.Combine(dest, dirPath.Substring(source.Length + 1)));
                }

                // https://msdn.microsoft.com/library/wz42302f(v=vs.110).aspx
                foreach (string filePath in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    // No overwrite. An existing destination file throws, and the method returns
                    // false with a partial copy.
                    File.Copy(filePath, Path.Combine(dest, filePath.Substring(source.Length + 1)));
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to copy content from " + source + " to " + dest);
                Log.Error(ex.ToString());
                // Every exception, including a missing source folder, becomes false.
                return false;
            }
        }

        /// <summary>
        /// Prepare driver pack content folder.
        /// </summary>
        private void PrepareDriverPackContentFolder()
        {
            // Delete SoftPaq extraction folder if it exists.
            IO.DirectoryDelete(this.ExtractPath, true);

            // If a specified driver pack content folder exists, clean up its content first,
            // otherwise create it. This folder is always cleaned before each run.
            if (Directory.Exists(this.DriverPackContentPath))
            {
                // An existing folder is deleted only when it has content. It is recreated just
                // below either way.
                if (Directory.GetFiles(this.DriverPackContentPath).Length != 0 || Directory.GetDirectories(this.DriverPackContentPath).Length != 0)
                {
                    IO.DirectoryDelete(this.DriverPackContentPath, true);
                }
            }

            Directory.CreateDirectory(this.DriverPackContentPath);

            // Create log optput folder.
            this.DataFilePath = Path.Combine(this.DriverPackContentPath, (this._driverPackName + "_" + this._cvaOsCode + "_" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss")).Replace(" ", "_"));
            Directory.CreateDirectory(this.DataFilePath);
            // The content root becomes the timestamped folder, so Pack archives this folder and
            // not the cleaned parent.
            this.DriverPackContentPath = this.DataFilePath;

            // Add OS level subfolder
            if (this._addOsFolder)
            {
                // The OS folder moves only DataFilePath. The log, data files and level folders go
                // under it, while the archive root stays one level up.
                this.DataFilePath = Path.Combine(this.DataFilePath, this._cvaOsCode);
                Directory.CreateDirectory(this.DataFilePath);
            }
        }

        private void InitializeLog()
        {
            // set up logging
            NameValueCollection loggingConfig = new NameValueCollection
            {
                {"logging:filePath", Path.Combine(this.DataFilePath, Constants.DriverPackBuildLogFileName)},
                {"logging:destination", "Files"},
                {"logging:level", "Information"}
            };

            // The log file lands in DataFilePath, so it ends up in the packed content.
            LogInit.CreateLogger(loggingConfig);
        }

        /// <summary>
        /// Analyze all valid SoftPaqs.
        /// </summary>
        private void ExtractSoftPaqs()
        {
            // Create top level folder for extracted SoftPaqs.
            if (!Directory.Exists(this.ExtractPath))
            {
                Log.Information("Create the directory to store all extracted SoftPaq content " + this.ExtractPath);
                Directory.CreateDirectory(this.ExtractPath);
            }

            Log.Information("Start extracting SoftPaqs.");

            foreach (AnalyzeResult result in this.AnalyzeResultList)
            {
                // Non-SoftPaq payloads have no exe to extract.
                if (result.Status == AnalyzeStatus.Ok && result.IsSoftPaq)
                {
                    // The name of the extracted SoftPaq folder is the SoftPaq number.
                    string destPath = Path.Combine(this.ExtractPath, result.Cva.Softpaq.SoftpaqNumber);
                    // Stops a number that contains separators or ".." from writing outside
                    // ExtractPath.
                    if (!IsPathWithin(this.ExtractPath, destPath))
                    {
                        Log.Error("Extraction path " + destPath + " is outside of " + this.ExtractPath);
                        result.Status = AnalyzeStatus.SoftPaqExtractFailure;
                        result.ContentPath = string.Empty;
                        continue;
                    }

                    Log.Information("Extracting " + result.ExePath + " to " + destPath);
                    result.Status = this.ExtractSoftPaq(result.ExePath, destPath);
                    Log.Information("Extracting result=" + Enum.GetName(typeof(AnalyzeStatus), result.Status));
                    // ContentPath is cleared on failure.
                    result.ContentPath = result.Status == AnalyzeStatus.Ok ? destPath : string.Empty;
                }
            }

            Log.Information("Complete extracting SoftPaqs.");
            Log.Information(Line);
        }

        /// <summary>
        /// Both paths get one trailing separator, so "C:\a" does not contain "C:\ab" and equal
        /// paths count as within. Comparison is ordinal and ignores case.
        /// </summary>
        private static bool IsPathWithin(string basePath, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string fullBase = Path.GetFullPath(basePath).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private AnalyzeStatus ExtractSoftPaq(string exePath, string destPath)
        {
            try
            {
                if (Directory.Exists(destPath))
                {
                    IO.DirectoryDelete(destPath, true);
                }
                else
                {
                    Directory.CreateDirectory(destPath);
                }

                using (ICompressionUnpackStream stream = CompressionStream.Unpack(exePath))
                {
                    stream.ExtractFiles(destPath, null);
                }

                // Extraction that yields no files counts as a failure even without an exception.
                return Directory.GetFiles(destPath, "*", SearchOption.AllDirectories).Length == 0 ? AnalyzeStatus.SoftPaqExtractFailure : AnalyzeStatus.Ok;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to extract SoftPaq " + exePath + " to " + destPath);
                Log.Error($"{ex}");
                return AnalyzeStatus.SoftPaqExtractFailure;
            }
        }

        /// <summary>
        /// Set up default paths from input if not provided previously.
        /// </summary>
        private void InitializePaths()
        {
            // When unset, each run gets a new random folder under temp.
            if (this.DriverPackContentPath == null || this.DriverPackContentPath.Length == 0)
            {
                // Temp folder name is set by system.
                this.DriverPackContentPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            }

            if (this.ExtractPath == null || this.ExtractPath.Length == 0)
            {
                // The fixed name is shared by every build that leaves ExtractPath unset.
                this.ExtractPath = Path.Combine(Path.GetTempPath(), Constants.ExtractFolder);
            }
        }

        /// <summary>
        /// The method should only be called by Analyze().
        /// </summary>
        /// <param name="path">Target path to analyze.</param>
        private void AnalyzeInputPathContent(string path)
        {
            Log.Information("Start analyzing the content of " + path);

            // Only the top level is searched, not subfolders.
            foreach (string cvaFile in Directory.GetFiles(path, "*" + Constants.CvaExtension))
            {
                Log.Information(cvaFile);
                AnalyzeResult result = new AnalyzeResult(cvaFile, this._cvaOsCode);
                result.Analyze();
                // NotApplicable and error results are logged but dropped, so they never fail the
                // build.
                if (result.Status == AnalyzeStatus.Ok)
                {
                    this.AnalyzeResultList.Add(result);
                }

                Log.Information("Result=" + Enum.GetName(typeof(AnalyzeStatus), result.Status));
            }

            Log.Information("Complete analyzing the content of " + path);
            Log.Information(Line);
        }
    }
}
