/*
 * Reports this program's own version, held as a major.minor string plus a build number, and
 * compares it with a parsed version.
 */
using System;

namespace PeldeRen
{

    public class VersionInfo
    {
        private static string thisVersion = "2.7";
        private static int build = 164;

        public static int Major
        {
            get
            {
                return (int)Math.Floor(Version);
            }
        }

        public static int Minor
        {
            get
            {
                // The fraction keeps the decimal's written digits: "2.7" gives 0.7, text "0.7",
                // and Substring(2) leaves 7; "2.10" would give 10.
                return Int32.Parse((Version - Major).ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(2));
            }
        }

        private static int BuildSet
        {
            set
            {
                build = value;
            }
        }

        public static int Build
        {
            get
            {
                return build;
            }
        }

        public static string VersionString
        {
            get
            {
                // Yields "2.7.164" for the values above.
                return thisVersion + "." + Build.ToString();
            }
        }

        public static Decimal Version
        {
            get
            {
                return Decimal.Parse(thisVersion, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Compares major, then minor as a whole number (2.10 is above 2.9), then the build.
        /// </summary>
        public static int CompareTo(VersionParse version)
        {
            int iAns = Major != version.Major ? Major.CompareTo(version.Major) : Minor.CompareTo(version.Minor);
            if(iAns != 0)
            {
                return iAns;
            }

            // Reached only when major and minor match; the int builds are widened to decimal for
            // the comparison.
            return decimal.Compare(Build, version.Build);
        }
    }
}
