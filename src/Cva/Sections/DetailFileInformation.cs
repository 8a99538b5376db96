/*
 * Parses the detail file information section into raw key/value items. It then sorts each
 * comma-separated value into either a BIOS record with a date or a relative file path with a
 * dotted version. Parse must run before GetBiosFamilies or enumeration, because it is the only
 * place these arrays are assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Manageability.Core.Cva.Sections
{
    public class RelativePathInformation
    {
        public string RelativePath { get; set; }
        public string FileVersion { get; set; }
        public string OsData { get; set; }
    }

    public class BiosInformation
    {
        public string BiosFamily { get; set; }
        public DateTime Date { get; set; }
    }

    public class DetailFileInformation : IEnumerable<DetailFileInformation.Item>
    {
        public BiosInformation[] Bios { get; set; }
        public RelativePathInformation[] File { get; set; }
        public Item[] DetailFileInfoItems { get; set; }

        /// <summary>
        /// This method parses the DetailFileInformation section of the CVA.INI file and updates the Bios and File lists.
        /// </summary>
        /// <param name="keyValues"></param>
        public void Parse(IEnumerable<(string, string)> keyValues)
        {
            // Keys become FileName and values become SourcePath, in input order; this array backs
            // the enumerator.
            DetailFileInfoItems = keyValues.Select(kv => new DetailFileInformation.Item
            {
                FileName = kv.Item1,
                SourcePath = kv.Item2
            }).ToArray();
            var listBios = new List<BiosInformation>();
            var listFile = new List<RelativePathInformation>();

            foreach (var item in DetailFileInfoItems)
            {
                try
                {
                    // value: ROM, M09_16_03, H09_16_00, F09_16_03, 0008_09_16_02, Teton
                    // or: INF, version, a, b, c, d, OS1, OS2, ..
                    string[] values = item.SourcePath.Split(',');
                    // Entries with fewer than six comma-separated fields are skipped, so they stay
                    // in DetailFileInfoItems but appear in neither list.
                    if (values.Length < 6)
                    {
                        continue;
                    }

                    // The ROM check ignores case; any other first field is treated as a relative
                    // file path.
                    if (values[0].Equals("ROM", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The date string is year/month/day, with the year made by joining fields
                        // 4 and 5, so "ROM,F01,12,31,20,24" gives family "F01" and the string
                        // "2024/12/31".
                        listBios.Add(new BiosInformation
                        {
                            BiosFamily = values[1],
                            Date = Convert.ToDateTime($"{values[4]}{values[5]}/{values[2]}/{values[3]}")
                        });
                    }
                    else
                    {
                        listFile.Add(new RelativePathInformation()
                        {
                            RelativePath = values[0],
                            FileVersion = string.Join(".", values.Skip(1).Take(4).Select(a => Convert.ToInt32(a, 16))),
                            OsData = string.Join(",", values.Skip(5))
                        });
                    }
                }
                catch (Exception)
                {
                    // ignore any corrupted files
                }
            }

            Bios = listBios.ToArray();
            File = listFile.ToArray();
        }

        /// <summary>
        /// This method returns all the bios families from the bios family array.
        /// </summary>
        /// <returns>string array</returns>
        public string[] GetBiosFamilies()
        {
            // Needs Parse to have set Bios; families come out in the order the ROM entries
            // appeared.
            var list = new List<string>();
            foreach (var bios in Bios)
            {
                list.Add(bios.BiosFamily);
            }
            return list.ToArray();
        }

        public class Item
        {
            public string FileName { get; set; }
            public string SourcePath { get; set; }
        }

        public IEnumerator<Item> GetEnumerator()
        {
            return ((IEnumerable<Item>)DetailFileInfoItems).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
