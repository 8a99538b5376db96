/*
 * Turns the key/value pairs of a CVA ReturnCode section into a lookup of installer exit codes,
 * then answers whether a given exit code means success and whether it needs a reboot. Each key
 * must have the form "code:result:reboot", such as "3010:SUCCESS:REBOOT", and its value becomes
 * the description. Parse must run before IsSuccessful; until then Items is empty and every code
 * reports failure.
 */
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Manageability.Core.Cva.Sections
{
    /// <summary>
    /// Holds one parsed entry; Parse stores it in Items under its ReturnCode.
    /// </summary>
    public class ReturnCodeKeyInfo
    {
        public int ReturnCode { get; set; }
        public ReturnCode.Result InstallationResult { get; set; }
        public bool RebootRequirement { get; set; }
        public string ReturnCodeDescription { get; set; }
    }

    /// <summary>
    /// The ReturnCode section defines the primary return codes from the installer, which will be expected by the installer. For each ReturnCode, a return value, if the return code indicates a reboot, and a description are needed.
    /// </summary>
    public class ReturnCode : IEnumerable<ReturnCode.Item>
    {
        public static readonly string Success = "SUCCESS";
        public static readonly string Failure = "FAILURE";
        public static readonly string Cancel = "CANCEL";
        public static readonly string Reboot = "REBOOT";
        public static readonly string NoReboot = "NOREBOOT";

        // Data from CVA
        private Item[] RawItems { get; set; }

        // Parsed data
        public Dictionary<int, ReturnCodeKeyInfo> Items { get; } = new Dictionary<int, ReturnCodeKeyInfo>();

        /// <summary>
        /// Parse the key:value pairs into usable data
        /// </summary>
        /// <param name="keyValues">An IEnumerable containing key:value tuple structures</param>
        public void Parse(IEnumerable<(string Key, string Value)> keyValues)
        {
            // Every raw pair is kept for enumeration, including pairs that fail to parse below.
            RawItems = keyValues.Select(kv => new Item { ReturnCodeInfo = kv.Key, ReturnCodeMessage = kv.Value }).ToArray();
            foreach (var item in RawItems)
            {
                // An entry that throws, such as a non-numeric code "abc" in Convert.ToInt32, is
                // logged and skipped, and the loop goes on to the next entry.
                try
                {
                    string[] rawKeyParts = item.ReturnCodeInfo.Split(':');
                    // "0:SUCCESS" splits into two parts and is skipped.
                    if (rawKeyParts.Length != 3)
                    {
                        Log.Warning($"Return Code entry {item.ReturnCodeInfo} is incomplete or doesn't match CVA spec syntax");
                        continue;
                    }

                    var returnCodeInfo = new ReturnCodeKeyInfo
                    {
                        ReturnCode = Convert.ToInt32(rawKeyParts[0]),
                        InstallationResult = GetResult(rawKeyParts[1]),
                        RebootRequirement = rawKeyParts[2].Equals(Reboot, StringComparison.OrdinalIgnoreCase),
                        ReturnCodeDescription = item.ReturnCodeMessage
                    };

                    // The first entry for a code wins, and entries from earlier Parse calls stay
                    // in Items.
                    if (!Items.ContainsKey(returnCodeInfo.ReturnCode))
                    {
                        Items[returnCodeInfo.ReturnCode] = returnCodeInfo;
                    }
                    else
                    {
                        Log.Warning($"Duplicate return code {returnCodeInfo.ReturnCode} found");
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Exception while parsing ReturnCode");
                }
            }
        }

        private Result GetResult(string split)
        {
            // Names match case-insensitively, so "success" gives Success; an unknown name such as
            // "WARN" becomes Invalid.
            if (!Enum.TryParse(split, ignoreCase: true, out Result result))
            {
                result = Result.Invalid;
            }

            return result;
        }

        /// <summary>
        /// With 3010 parsed from "3010:SUCCESS:REBOOT", this returns true with rebootRequired true;
        /// an unknown code or a non-Success result returns false with rebootRequired false.
        /// </summary>
        public bool IsSuccessful(int returnCode, out bool rebootRequired)
        {
            rebootRequired = false;
            if (Items.Keys.Contains(returnCode))
            {
                if (Items[returnCode].InstallationResult == Result.Success)
                {
                    rebootRequired = Items[returnCode].RebootRequirement;
                    return true;
                }
            }
            return false;
        }


        public enum Result
        {
            Success,
            Failure,
            Cancel,
            Invalid
        }
        public class Item
        {
            public string ReturnCodeInfo { get; set; }
            public string ReturnCodeMessage { get; set; }
        }

        public IEnumerator<Item> GetEnumerator()
        {
            // Before Parse runs, RawItems is null and enumeration yields nothing.
            return ((IEnumerable<Item>)(RawItems ?? new Item[0])).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
