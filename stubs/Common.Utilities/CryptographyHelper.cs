// Stand-in for CryptographyHelper of the maker's IXVEVO.Common.Utilities library, which no registry serves.
using System;
using System.IO;
using System.Security.Cryptography;

namespace IXVEVO.Common.Utilities
{
    /// <summary>
    /// Hash helpers.
    /// </summary>
    public static class CryptographyHelper
    {
        /// <summary>
        /// Gets the SHA-256 hash of a file.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <returns>The hash as upper-case hex digits.</returns>
        public static string GetSHA256Hash(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            using (SHA256 sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}
