// Stand-in for CompressionStream of the maker's IXVEVO.Manageability.Compression library, which no registry serves; it unpacks with Debian's 7zip (7zz).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.Manageability.Compression.Interfaces;

namespace IXVEVO.Manageability.Compression
{
    /// <summary>
    /// Archive access: unpacks a zip, a cab or a self-extracting exe, and is the base of the packers.
    /// </summary>
    public class CompressionStream : ICompressionUnpackStream
    {
        private readonly string _archivePath;

        /// <summary>
        /// Construct for an archive file.
        /// </summary>
        /// <param name="archivePath">Path to the archive file.</param>
        private CompressionStream(string archivePath)
        {
            this._archivePath = archivePath;
        }

        /// <summary>
        /// Opens an archive for extraction; its format is told by its content.
        /// </summary>
        /// <param name="archivePath">Path to the archive file.</param>
        /// <returns>The unpack stream.</returns>
        public static ICompressionUnpackStream Unpack(string archivePath)
        {
            return new CompressionStream(archivePath);
        }

        /// <inheritdoc />
        public void ExtractFiles(string destFolder, string searchPattern)
        {
            Directory.CreateDirectory(destFolder);
            string filter = searchPattern == null ? string.Empty : " -r " + Quote(searchPattern);
            Run(destFolder, "7zz", "x -y -bd " + Quote(Path.GetFullPath(this._archivePath)) + filter);
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }

        /// <summary>
        /// Lists the files of a folder to pack, relative to it.
        /// </summary>
        /// <param name="folder">Folder to pack.</param>
        /// <param name="searchPattern">File search pattern; null for every file.</param>
        /// <param name="recursive">Include the files of the sub-folders.</param>
        /// <returns>The relative file paths.</returns>
        internal static string[] GetRelativeFiles(string folder, string searchPattern, bool recursive)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Directory.GetFiles(root, searchPattern ?? "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(file => file.Substring(root.Length))
                .ToArray();
        }

        /// <summary>
        /// Runs an archiver and waits for it.
        /// </summary>
        /// <param name="workingFolder">Working folder of the archiver.</param>
        /// <param name="fileName">Archiver program.</param>
        /// <param name="arguments">Command line arguments.</param>
        internal static void Run(string workingFolder, string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = workingFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (Process process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new IOException(fileName + " " + arguments + " failed with exit code " + process.ExitCode + ": " + error.Result);
                }
            }
        }

        /// <summary>
        /// Quotes a command line argument.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <returns>The argument in double quotes.</returns>
        internal static string Quote(string argument)
        {
            return "\"" + argument.Replace("\"", "\\\"") + "\"";
        }
    }
}
