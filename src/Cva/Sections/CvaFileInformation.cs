/*
 * Holds the two cva file information values, filled by key name.
 */
namespace IXVEVO.Manageability.Core.Cva.Sections
{
    public class CvaFileInformation
    {
        public string CvaTimeStamp { get; set; }
        public string CvaSyntaxVersion { get; set; }
    }
}
