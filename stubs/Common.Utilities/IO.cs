// Stand-in for IO of the maker's IXVEVO.Common.Utilities library, which no registry serves.
using System.IO;

namespace IXVEVO.Common.Utilities
{
    /// <summary>
    /// File system helpers.
    /// </summary>
    public static class IO
    {
        /// <summary>
        /// Deletes a directory if it exists.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="recursive">Also delete its files and sub-directories.</param>
        public static void DirectoryDelete(string path, bool recursive)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }
    }
}
