/*
 * Parses a dotted version string into major, minor and build, with the same accessors and
 * comparison as VersionInfo. Major and minor are stored back as normalized text and read again
 * through a decimal, so both classes derive Major and Minor in the same way.
 */
using System;

namespace PeldeRen
{
    public class VersionParse
    {
        private int build = 0;
        string thisVersion = "0.0";

        public VersionParse(string version)
        {
            int iMajor = 0;
            int iMinor = 0;
            int iBuild = 0;

            // Up to three parts are read; missing ones stay 0, so "3" becomes 3.0.0, and more than
            // three parts throws. An empty or non-numeric part, as in "1..2", makes Int32.Parse
            // throw.
            string[] eParts = version.Split('.');
            if(eParts.Length > 3)
            {
                throw new Exception("Invalid version");
            }

            for(int i = 0; i < eParts.Length; i++)
            {
                switch(i)
                {
                    case 0:
                        iMajor = Int32.Parse(eParts[i]);
                        break;
                    case 1:
                        iMinor = Int32.Parse(eParts[i]);
                        break;
                    case 2:
                        iBuild = Int32.Parse(eParts[i]);
                        break;
                }
            }

            this.BuildSet = iBuild;
            // Rebuilding the text from ints drops leading zeros, so "1.05" and "1.5" compare as
            // equal.
            this.thisVersion = iMajor.ToString() + "." + iMinor.ToString();
        }

        public int Major
        {
            get
            {
                return (int)Math.Floor(Version);
            }
        }

        public int Minor
        {
            get
            {
                // The stored text always has a minor part, so the fraction prints as at least
                // "0.0" and Substring(2) always has digits to read; "1.0" gives 0.
                return Int32.Parse((Version - Major).ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(2));
            }
        }

        private int BuildSet
        {
            set
            {
                build = value;
            }
        }

        public int Build
        {
            get
            {
                return build;
            }
        }

        public string VersionString
        {
            get
            {
                return thisVersion + "." + Build.ToString();
            }
        }

        public Decimal Version
        {
            get
            {
                return Decimal.Parse(thisVersion, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Compares major, then minor as a whole number (1.10 is above 1.9), then the build.
        /// </summary>
        public int CompareTo(VersionParse version)
        {
            int iAns = Major != version.Major ? Major.CompareTo(version.Major) : Minor.CompareTo(version.Minor);
            if (iAns != 0)
            {
                return iAns;
            }

            return decimal.Compare(Build, version.Build);
        }
    }
}
