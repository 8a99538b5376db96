namespace IXVEVO.Manageability.Core.Cva.Sections
{
    /// <summary>
    /// The Softpaq section tells the driver pack details about the SoftPaqs it is trying to use.
    /// </summary>
    public class Softpaq
    {
        /// <summary>
        /// SoftPaqNumber
        /// <para>The Softpaq identification number.</para>
        /// </summary>
        public string SoftpaqNumber { get; set; }

        /// <summary>
        /// SupersededSoftpaqNumber
        /// <para>If the read SoftPaq supersedes another, the SoftPaq identification number of the superseded SoftPaq.</para>
        /// </summary>
        public string SupersededSoftpaqNumber { get; set; }

        /// <summary>
        /// SoftPaqMD5
        /// <para>The MD5 hash of the SoftPaq.</para>
        /// </summary>
        public string SoftPaqMD5 { get; set; }

        /// <summary>
        /// SoftPaqSHA256
        /// <para>The SHA256 hash of the SoftPaq.</para>
        /// </summary>
        public string SoftPaqSHA256 { get; set; }
    }
}
