using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Manageability.Core.Cva.Sections
{
    /// <summary>
    /// The SystemInformation section defines information used to determine which devices the SoftPaq supports. Currently, DriverPackBuilder supports devices based on SystemID and model name.
    /// </summary>
    public class SystemInformation : IEnumerable<SystemInformation.Item>
    {
        public class Item
        {
            public string SystemId { get; set; }
            public string[] ModelNames { get; set; }
        }

        // Parsed Data
        private Item[] _items = new Item[0];

        /// <summary>
        /// Pairs each SysIdN key with the SysNameN key of the same suffix. SysId2=0x1234 with
        /// SysName2="A, B" gives ModelNames ["A","B"].
        /// </summary>
        public void Parse(IEnumerable<(string Key, string Value)> keyValues)
        {
            // The pairs are materialized once because the nested lookup enumerates them again for
            // every SysId key.
            var kvs = keyValues as (string Key, string Value)[] ?? keyValues.ToArray();
            // The SysId prefix test is case-sensitive, while the SysName lookup ignores case.
            _items = kvs.Where(kv => kv.Key.StartsWith("SysId"))
             .Select(kv => (kv, sysIdNum: kv.Key.Substring("SysId".Length)))
             .Select(a => (a.kv, modelNames: kvs.Where(kv2 => kv2.Key.Equals("SysName" + a.sysIdNum, StringComparison.CurrentCultureIgnoreCase))
                 .Select(kv2 => kv2.Value).FirstOrDefault()))
             .Select(a => new Item
             {
                 SystemId = a.kv.Value,
                 ModelNames = a.modelNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray()
             }).ToArray();
        }

        /// <summary>
        /// Given a SystemId string, it checks to see if this SoftPaq supports the SysID.
        /// </summary>
        /// <param name="sysId">The SysID string.</param>
        /// <returns>True if the system ID is supported, else false.</returns>
        public bool SupportsSystemId(string sysId)
        {
            if (_items == null || _items.Length < 1 || string.IsNullOrEmpty(sysId))
            {
                return false;
            }

            // some sys Ids in the cva don't have a 0x prefixed, so to make sure we match we will add it to both
            if (!sysId.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
            {
                sysId = "0x" + sysId;
            }

            return _items.Any(entry => (entry.SystemId.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase) ? entry.SystemId : "0x" + entry.SystemId).Equals(sysId, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Given a system model name, it checks to see if the model name is supported.
        /// </summary>
        /// <param name="modelName">The model name to check.</param>
        /// <returns>True if the model name is supported, else false.</returns>
        public bool SupportsModel(string modelName)
        {
            if (_items == null || _items.Length < 1 || string.IsNullOrEmpty(modelName))
            {
                return false;
            }

            // The input is trimmed to match the trimmed stored names.
            modelName = modelName.Trim();

            // Entries without model names never match.
            return _items.Where(entry => entry.ModelNames != null && entry.ModelNames.Length > 0)
                    .Any(entry => entry.ModelNames.Any(name => name.Equals(modelName, StringComparison.CurrentCultureIgnoreCase)));
        }

        public IEnumerator<Item> GetEnumerator()
        {
            return ((IEnumerable<Item>)_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
