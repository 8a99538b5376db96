using System;

namespace IXVEVO.Manageability.Core.Cva.Sections
{
    /// <summary>
    /// The InstallExecution section defines information needed to install and verify the SoftPaq. 
    /// </summary>
    public class InstallExecution
    {
        /// <summary>
        /// Install
        /// <para>This field is no longer used as the sppgenerator patches it back in.</para>
        /// </summary>
        public string Install { get; set; }

        /// <summary>
        /// SilentInstall
        /// <para>This field defines the command line arguments used to install the SoftPaq silently.</para>
        /// <para>This should be prepended to the argument properties in the SoftPaq to ensure that the installer runs in silent mode.</para>
        /// </summary>
        public string SilentInstall { get; set; }

        /// <summary>
        /// Processes the SilentInstall field, trimming quotation marks if necessary, to get the original command.
        /// </summary>
        /// <returns>The command line installer used by the softpaq to install silently with quotation marks removed.</returns>
        public string GetSanitizedSilentInstall()
        {
            if (this.SilentInstall == null)
            {
                return null;
            }

            string sanitizedInstall = this.SilentInstall;

            // Length must exceed 2, so an empty quoted pair "" is returned unchanged rather than
            // reduced to an empty string. For example, "setup.exe" in quotes becomes setup.exe.
            if (sanitizedInstall.Length > 2 && sanitizedInstall[0] == '"' && sanitizedInstall[sanitizedInstall.Length - 1] == '"')
            {
                var trimmedInstall = sanitizedInstall.Substring(1, sanitizedInstall.Length - 2);
                // Strip only when the outer pair encloses the whole command. In "a.exe" /x "b",
                // the first and last quotes belong to different tokens, and removing them would
                // unbalance the rest.
                if (trimmedInstall.IndexOf('"') < 0)
                {
                    sanitizedInstall = trimmedInstall;
                }
            }

            return sanitizedInstall;
        }

        /// <summary>
        /// Attempts to extract the msi file from the silent install string.
        /// </summary>
        /// <returns>The extracted file name or an empty string.</returns>
        public string GetMsiFile()
        {
            if (this.SilentInstall == null)
            {
                // Null input gives null, while an empty string gives an empty string.
                return null;
            }

            string msiFilePath = this.SilentInstall;
            string msiFile = string.Empty;

            if (!string.IsNullOrEmpty(msiFilePath))
            {
                // Only the first ".msi" is used, matched case-insensitively.
                var msiIndex = msiFilePath.IndexOf(".msi", StringComparison.OrdinalIgnoreCase);
                if (msiIndex >= 0)
                {
                    msiIndex += ".msi".Length;
                    // msiUpper keeps the end of ".msi", while msiIndex moves past any spaces to
                    // look for a closing quote.
                    int msiUpper = msiIndex;
                    while (msiIndex < msiFilePath.Length && msiFilePath[msiIndex] == ' ')
                        msiIndex++;
                    if (msiFilePath.Length > msiIndex && msiFilePath[msiIndex] == '"')
                    {
                        // The name is taken from after the nearest earlier quote. For example,
                        // msiexec /i "a b.msi" /qn yields a b.msi.
                        var msiQuote = msiFilePath.Substring(0, msiIndex).LastIndexOf('"');

                        if (msiQuote < 0)
                            msiFile = msiFilePath.Substring(0, msiIndex);
                        else
                            msiFile = msiFilePath.Substring(msiQuote + 1, msiIndex - msiQuote - 1);
                    }
                    else if (msiFilePath.IndexOf("msiexec", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        // An unquoted name runs from the last space before ".msi". For example,
                        // msiexec /i app.msi /qn yields app.msi. With no space, the result stays
                        // empty.
                        var spaceIndex = msiFilePath.Substring(0, msiUpper).LastIndexOf(' ');
                        if (spaceIndex >= 0)
                            msiFile = msiFilePath.Substring(spaceIndex + 1, msiUpper - spaceIndex - 1);
                    }
                    else
                    {
                        // Without msiexec, everything from the start through ".msi" is taken as
                        // the file.
                        msiFile = msiFilePath.Substring(0, msiUpper);
                    }
                }
            }

            return msiFile;
        }
    }
}
