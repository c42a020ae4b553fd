/*
 * Static helpers that turn byte arrays into Base64 text and byte counts into short readable sizes
 * in 1024-based units.
 */
using System;

namespace PeldeRen {
    public class Convert {
        private static readonly long kilobyte = 1024;
        private static readonly long megabyte = 1024*kilobyte;
        private static readonly long gigabyte = 1024*megabyte;
        private static readonly long terabyte = 1024*gigabyte;

        public static string toBase64(byte [] data) {
            // Base64 needs 4 characters per started group of 3 bytes. For example, 5 bytes gives
            // ceil(5/3)*4 = 8 characters, padding included, so the array is filled exactly.
            char[] base64CharArray = new Char[(int)(Math.Ceiling(data.Length / 3d) * 4d)];
            System.Convert.ToBase64CharArray(data, 0, data.Length, base64CharArray, 0);
            return new string(base64CharArray);
        }

        public static string toByteString(long bytes) {
            // The comparisons are strictly greater, so exactly 1024 prints "1024 Bytes" while 1536
            // prints "1.5 KB". The decimal separator follows the current culture.
            if (bytes > terabyte)
                return ((double)bytes/terabyte).ToString("0.0 TB");
            if (bytes > gigabyte)
                return ((double)bytes/gigabyte).ToString("0.0 GB");
            if (bytes > megabyte)
                return ((double)bytes/megabyte).ToString("0.0 MB");
            if (bytes > kilobyte)
                return ((double)bytes/kilobyte).ToString("0.0 KB");

            return bytes + " Bytes";
        }
    }
}
