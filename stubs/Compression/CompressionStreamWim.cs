// Stand-in for CompressionStreamWim of the maker's IXVEVO.Manageability.Compression library, which no registry serves; it packs with Debian's 7zip (7zz).
using System.IO;
using IXVEVO.Manageability.Compression.Interfaces;

namespace IXVEVO.Manageability.Compression
{
    /// <summary>
    /// Packs files into a wim image file.
    /// </summary>
    public class CompressionStreamWim : ICompressionPackStream
    {
        private readonly string _archivePath;

        private CompressionStreamWim(string archivePath)
        {
            this._archivePath = Path.GetFullPath(archivePath);
        }

        /// <summary>
        /// Starts a wim image file; an existing file is overwritten.
        /// </summary>
        /// <param name="archivePath">Path to the wim file.</param>
        /// <returns>The pack stream.</returns>
        public static ICompressionPackStream Pack(string archivePath)
        {
            return new CompressionStreamWim(archivePath);
        }

        /// <inheritdoc />
        public void PackFiles(string folder, string searchPattern, bool recursive)
        {
            string listFile = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(listFile, CompressionStream.GetRelativeFiles(folder, searchPattern, recursive));
                File.Delete(this._archivePath);
                CompressionStream.Run(folder, "7zz", "a -twim -bd " + CompressionStream.Quote(this._archivePath) + " @" + CompressionStream.Quote(listFile));
            }
            finally
            {
                File.Delete(listFile);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }
    }
}
