using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// Hash and encoding helpers for request signing. Text is taken as UTF-8 and digests are
    /// written as lowercase hex.
    /// </summary>
    public static class VCSCrypto
    {
        public static string sha256HexString(string text)
        {
            // A null text hashes like an empty string, so null and "" give the same digest.
            return HexString(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }

        public static string hmacsha256HexString(string text, string key)
        {
            return HexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty), Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }

        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        private static string HexString(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                // Two lowercase digits per byte, e.g. 0x0a gives "0a"; a SHA-256 digest becomes 64
                // characters.
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }
}
