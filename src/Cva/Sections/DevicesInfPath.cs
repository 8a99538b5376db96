/*
 * Parses the devices inf path section into sets of relative inf paths keyed by OS code, and
 * answers which paths or codes it holds. Parse strips the "_INFPath" suffix from each key and
 * fills both DevicesInfPathItems and the shared Dictionary. GetInfPathList reads the Dictionary,
 * while SupportsOs reads the item array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Manageability.Core.Cva.Sections
{
    public class DevicesInfPath : IEnumerable<DevicesInfPath.Item>
    {
        /// <summary>
        /// Keys compare ignoring case, and each set also drops paths that differ only by case, so a
        /// repeated path for one OS is stored once.
        /// </summary>
        public Dictionary<string, HashSet<string>> Dictionary = new Dictionary<string, HashSet<string>>(StringComparer.InvariantCultureIgnoreCase);
        private const string OsArchitectureSuffix = "_INFPath";

        public Item[] DevicesInfPathItems { get; set; }

        /// <summary>
        /// This method parses the DevicesInfPath section of the CVA.INI file.
        /// </summary>
        /// <param name="keyValues"></param>
        public void Parse(IEnumerable<(string, string)> keyValues)
        {
            DevicesInfPathItems = keyValues.Select(kv => new DevicesInfPath.Item
            {
                OsArchitecture = kv.Item1.Replace(OsArchitectureSuffix, string.Empty),
                RelativeInfPath = kv.Item2
            }).ToArray();

            // The Dictionary is never cleared, so a second call to Parse adds to the sets from
            // earlier calls.
            foreach (var item in DevicesInfPathItems)
            {
                if (!Dictionary.ContainsKey(item.OsArchitecture))
                {
                    Dictionary.Add(item.OsArchitecture, new HashSet<string>(StringComparer.CurrentCultureIgnoreCase));
                }
                Dictionary[item.OsArchitecture].Add(item.RelativeInfPath);
            }
        }

        /// <summary>
        /// This method returns inf path list for the given target os string from the dictionary.
        /// </summary>
        /// <param name="targetOs"></param>
        /// <returns>string array</returns>
        public string[] GetInfPathList(string targetOs)
        {
            // An empty code returns null, while a null code throws at the Length access.
            if (targetOs.Length.Equals(0))
            {
                return null;
            }

            if (targetOs.Equals("WT32",
                StringComparison.CurrentCultureIgnoreCase) ||
                targetOs.Equals("WT64",
                    StringComparison.CurrentCultureIgnoreCase) ||
                targetOs.Equals("WTIOT64",
                    StringComparison.CurrentCultureIgnoreCase))
            {
                // Windows PE not supported anymore
                throw new InvalidOperationException();
            }

            // An exact key with at least one path wins before any partial match.
            if (Dictionary.ContainsKey(targetOs) && Dictionary[targetOs].Count > 0)
            {
                return Dictionary[targetOs].ToArray();
            }

            // Fallback: the first key, in dictionary enumeration order, that targetOs contains
            // (case-sensitive) is used, so key "ABC" matches target "ABC_X".
            foreach (var item in Dictionary)
            {
                if (targetOs.Contains(item.Key))
                {
                    return item.Value.ToArray();
                }
            }

            return null;
        }

        public bool SupportsOs(string targetOs)
        {
            if (DevicesInfPathItems == null || DevicesInfPathItems.Length < 1 || string.IsNullOrEmpty(targetOs))
            {
                return false;
            }

            // Unlike GetInfPathList, this checks for an exact match against the item list, with no
            // substring fallback.
            if (targetOs.EndsWith(OsArchitectureSuffix, StringComparison.CurrentCultureIgnoreCase))
            {
                targetOs = targetOs.Replace(OsArchitectureSuffix, string.Empty);
            }

            return DevicesInfPathItems.Any(entry =>
                entry.OsArchitecture.Equals(targetOs, StringComparison.CurrentCultureIgnoreCase));
        }

        public IEnumerator<Item> GetEnumerator()
        {
            // Enumerating before Parse yields nothing instead of failing.
            return ((IEnumerable<Item>)(DevicesInfPathItems ?? new Item[0])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class Item
        {
            public string OsArchitecture { get; set; }
            public string RelativeInfPath { get; set; }
        }
    }
}
