/*
 * Holds a version as three integers that are parsed from and printed as "major.minor.patch".
 * Versions are compared part by part. FromString gives null for any text that is not exactly three
 * numbers.
 */
using System;

namespace Welberel.Util
{
    /// <summary>
    /// A three-part application version, written and read as "major.minor.patch".
    /// </summary>
    public class Version
    {
        private readonly int major;
        private readonly int minor;
        private readonly int patch;

        public Version(int major, int minor, int patch)
        {
            this.major = major;
            this.minor = minor;
            this.patch = patch;
        }

        /// <summary>
        /// Gives null for a text that is not three dot-separated numbers.
        /// </summary>
        public static Version FromString(string s)
        {
            string[] parts = s.Split('.');
            int major, minor, patch;
            if (parts.Length != 3
                || !int.TryParse(parts[0], out major)
                || !int.TryParse(parts[1], out minor)
                || !int.TryParse(parts[2], out patch))
            {
                return null;
            }
            return new Version(major, minor, patch);
        }

        /// <summary>
        /// The first part that differs decides the order, and numbers are compared rather than
        /// text. For 2.10.0 against 2.9.5, the majors are equal and minor 10 &gt; 9, so 2.10.0 is
        /// greater.
        /// </summary>
        private static int Compare(Version a, Version b)
        {
            if (a.major != b.major)
            {
                return a.major.CompareTo(b.major);
            }
            if (a.minor != b.minor)
            {
                return a.minor.CompareTo(b.minor);
            }
            return a.patch.CompareTo(b.patch);
        }

        /// <summary>
        /// There is no equality operator here, and for two equal versions both &gt; and &lt; are
        /// false.
        /// </summary>
        public static bool operator >(Version a, Version b)
        {
            return Compare(a, b) > 0;
        }

        public static bool operator <(Version a, Version b)
        {
            return Compare(a, b) < 0;
        }

        public override string ToString()
        {
            return major + "." + minor + "." + patch;
        }
    }
}
