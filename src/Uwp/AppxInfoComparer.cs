using System.Collections.Generic;

namespace IXVEVO.Manageability.Core.Uwp
{
    /// <summary>
    /// This class is used to detect appx info equality.
    /// </summary>
    public class AppxInfoComparer: IEqualityComparer<AppxInfo>
    {
        /// <summary>
        /// Equality comparer implementation.
        /// </summary>
        /// <param name="x">appx to compare.</param>
        /// <param name="y">appx to compare.</param>
        /// <returns>return true if objects are logically same.</returns>
        public bool Equals(AppxInfo x, AppxInfo y)
        {
            // Null checks.
            if (x == null && y == null)
            {
                // Two nulls count as equal.
                return true;
            }

            // if one of the appx is null.
            if (x == null || y == null)
            {
                // A null never equals a non-null item.
                return false;
            }

            // Here x and y will not be null, so compare the package full names.
            return (x.FullName == y.FullName);
        }

        /// <summary>
        /// If two objects are same, they should return same hash code.
        /// </summary>
        /// <param name="x">Appx to get hash code of.</param>
        /// <returns>Hash code of the appx full name.</returns>
        public int GetHashCode(AppxInfo x)
        {
            // This uses the same FullName that Equals compares with case-sensitive ordinal ==, so
            // equal items always get equal hash codes. A null or empty name hashes to 0.
            if (!string.IsNullOrEmpty(x.FullName))
            {
                return x.FullName.GetHashCode();
            }

            return 0;
        }
    }
}
