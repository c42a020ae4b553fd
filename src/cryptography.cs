/*
 * Computes SHA-256 of a string's UTF-8 bytes. GetHashString formats the 32-byte digest as 64
 * uppercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace PeldeRen
{
    public class Cryptography
    {
        public static class SHA256
        {
            public static string GetHashString(string InputString)
            {
                var Hash = GetHash(InputString);

                var sb = new StringBuilder();

                foreach (byte b in Hash)
                {
                    // "X2" pads each byte to two uppercase digits, so byte 10 becomes "0A".
                    sb.AppendFormat("{0:X2}", b);
                }

                return sb.ToString();
            }

            public static byte[] GetHash(string InputString)
            {
                var Bytes = Encoding.UTF8.GetBytes(InputString);

                // A fresh algorithm instance is created and disposed on every call.
                using (HashAlgorithm Algorithm = new SHA256Managed())
                {
                    return Algorithm.ComputeHash(Bytes);
                }
            }
        }
    }
}
