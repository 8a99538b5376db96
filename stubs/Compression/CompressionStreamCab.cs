// Stand-in for CompressionStreamCab of the maker's IXVEVO.Manageability.Compression library, which no registry serves; it packs with Debian's gcab.
using System.IO;
using System.Linq;
using IXVEVO.Manageability.Compression.Interfaces;

namespace IXVEVO.Manageability.Compression
{
    /// <summary>
    /// Packs files into a cabinet written to a stream.
    /// </summary>
    public class CompressionStreamCab : ICompressionPackStream
    {
        private readonly Stream _stream;

        private CompressionStreamCab(Stream stream)
        {
            this._stream = stream;
        }

        /// <summary>
        /// Starts a cabinet on a stream.
        /// </summary>
        /// <param name="stream">Stream that receives the cabinet; it stays open.</param>
        /// <returns>The pack stream.</returns>
        public static ICompressionPackStream Pack(Stream stream)
        {
            return new CompressionStreamCab(stream);
        }

        /// <inheritdoc />
        public void PackFiles(string folder, string searchPattern, bool recursive)
        {
            string cabFile = Path.GetTempFileName();
            try
            {
                string files = string.Join(" ", CompressionStream.GetRelativeFiles(folder, searchPattern, recursive).Select(CompressionStream.Quote));
                CompressionStream.Run(folder, "gcab", "-c -z " + CompressionStream.Quote(cabFile) + " " + files);
                using (FileStream cab = File.OpenRead(cabFile))
                {
                    cab.CopyTo(this._stream);
                }
            }
            finally
            {
                File.Delete(cabFile);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }
    }
}
