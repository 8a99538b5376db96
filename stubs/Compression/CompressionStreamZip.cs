// Stand-in for CompressionStreamZip of the maker's IXVEVO.Manageability.Compression library, which no registry serves; it packs with System.IO.Compression.
using System.IO;
using System.IO.Compression;
using IXVEVO.Manageability.Compression.Interfaces;

namespace IXVEVO.Manageability.Compression
{
    /// <summary>
    /// Packs files into a zip archive written to a stream.
    /// </summary>
    public class CompressionStreamZip : ICompressionPackStream
    {
        private readonly Stream _stream;

        private CompressionStreamZip(Stream stream)
        {
            this._stream = stream;
        }

        /// <summary>
        /// Starts a zip archive on a stream.
        /// </summary>
        /// <param name="stream">Stream that receives the archive; it stays open.</param>
        /// <returns>The pack stream.</returns>
        public static ICompressionPackStream Pack(Stream stream)
        {
            return new CompressionStreamZip(stream);
        }

        /// <inheritdoc />
        public void PackFiles(string folder, string searchPattern, bool recursive)
        {
            using (var archive = new ZipArchive(this._stream, ZipArchiveMode.Create, true))
            {
                foreach (string file in CompressionStream.GetRelativeFiles(folder, searchPattern, recursive))
                {
                    archive.CreateEntryFromFile(Path.Combine(folder, file), file.Replace(Path.DirectorySeparatorChar, '/'));
                }
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }
    }
}
