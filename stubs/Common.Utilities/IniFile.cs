// Stand-in for IniFile and Interfaces.IIniFile of the maker's IXVEVO.Common.Utilities library, which no registry serves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Common.Utilities.Interfaces
{
    /// <summary>
    /// Read access to the sections of an ini file.
    /// </summary>
    public interface IIniFile
    {
        /// <summary>
        /// Gets the names of all sections, in file order.
        /// </summary>
        /// <returns>The section names.</returns>
        string[] GetAllSections();

        /// <summary>
        /// Gets the lines of a section.
        /// </summary>
        /// <param name="sectionName">Section name, case-insensitive.</param>
        /// <param name="includeComments">Keep the comment lines.</param>
        /// <param name="includeEmptyLines">Keep the empty lines.</param>
        /// <returns>The lines of the section, or null if there is no such section.</returns>
        string[] GetSection(string sectionName, bool includeComments, bool includeEmptyLines);

        /// <summary>
        /// Gets the key=value entries of a section, in file order.
        /// </summary>
        /// <param name="sectionName">Section name, case-insensitive.</param>
        /// <param name="allowDuplicateKeys">Keep every entry of a repeated key; otherwise only the first.</param>
        /// <returns>Each entry as a [key, value] array.</returns>
        string[][] GetKeyValues(string sectionName, bool allowDuplicateKeys);
    }
}

namespace IXVEVO.Common.Utilities
{
    using IXVEVO.Common.Utilities.Interfaces;

    /// <summary>
    /// Ini file content: [Section] headers, key=value lines and ; comment lines.
    /// </summary>
    public class IniFile : IIniFile
    {
        private readonly List<KeyValuePair<string, List<string>>> _sections = new List<KeyValuePair<string, List<string>>>();

        /// <summary>
        /// Construct from the lines of an ini file.
        /// </summary>
        /// <param name="content">The lines of the file.</param>
        public IniFile(string[] content)
        {
            List<string> lines = null;
            foreach (string line in content)
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    string name = trimmed.Substring(1, trimmed.Length - 2).Trim();
                    lines = this.FindSection(name);
                    if (lines == null)
                    {
                        lines = new List<string>();
                        this._sections.Add(new KeyValuePair<string, List<string>>(name, lines));
                    }
                }
                else if (lines != null)
                {
                    lines.Add(line);
                }
            }
        }

        /// <inheritdoc />
        public string[] GetAllSections()
        {
            return this._sections.Select(section => section.Key).ToArray();
        }

        /// <inheritdoc />
        public string[] GetSection(string sectionName, bool includeComments, bool includeEmptyLines)
        {
            return this.FindSection(sectionName)?
                .Where(line => (includeComments || !IsComment(line)) && (includeEmptyLines || line.Trim().Length > 0))
                .ToArray();
        }

        /// <inheritdoc />
        public string[][] GetKeyValues(string sectionName, bool allowDuplicateKeys)
        {
            var keyValues = new List<string[]>();
            foreach (string line in this.GetSection(sectionName, false, false) ?? new string[0])
            {
                int index = line.IndexOf('=');
                if (index < 0)
                {
                    continue;
                }

                string key = line.Substring(0, index).Trim();
                if (allowDuplicateKeys || !keyValues.Any(kv => kv[0].Equals(key, StringComparison.OrdinalIgnoreCase)))
                {
                    keyValues.Add(new[] { key, line.Substring(index + 1).Trim() });
                }
            }

            return keyValues.ToArray();
        }

        private static bool IsComment(string line)
        {
            return line.TrimStart().StartsWith(";");
        }

        private List<string> FindSection(string sectionName)
        {
            return this._sections.FirstOrDefault(section => section.Key.Equals(sectionName, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }
}
