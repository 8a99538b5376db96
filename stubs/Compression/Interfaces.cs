// Stand-in for Interfaces.ICompressionPackStream and ICompressionUnpackStream of the maker's IXVEVO.Manageability.Compression library, which no registry serves.
using System;

namespace IXVEVO.Manageability.Compression.Interfaces
{
    /// <summary>
    /// Packs files into an archive.
    /// </summary>
    public interface ICompressionPackStream : IDisposable
    {
        /// <summary>
        /// Packs the files of a folder, stored relative to it.
        /// </summary>
        /// <param name="folder">Folder to pack.</param>
        /// <param name="searchPattern">File search pattern; null for every file.</param>
        /// <param name="recursive">Also pack the files of the sub-folders, with their sub-folder paths.</param>
        void PackFiles(string folder, string searchPattern, bool recursive);
    }

    /// <summary>
    /// Extracts files from an archive.
    /// </summary>
    public interface ICompressionUnpackStream : IDisposable
    {
        /// <summary>
        /// Extracts the files of the archive, with their folders.
        /// </summary>
        /// <param name="destFolder">Destination folder, created if missing.</param>
        /// <param name="searchPattern">File search pattern; null for every file.</param>
        void ExtractFiles(string destFolder, string searchPattern);
    }
}
