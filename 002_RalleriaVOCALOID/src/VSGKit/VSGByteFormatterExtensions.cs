/*
 * Turns a byte count into a short size string in powers of 1000. The unit is chosen from the
 * number of decimal digits that DecimalDigit counts.
 */
using System;
using System.Globalization;

namespace Ralleria.VOCALOID.VSGKit
{
    public static class VSGByteFormatterExtensions
    {
        /// <summary>
        /// For example, 999 gives "1 KB", and so does any negative count. 123456 gives "123 KB" and
        /// 12345678 gives "12 MB". 1234567890 gives "1.23 GB" and 12345678901 gives "12.3 GB".
        /// Counts of twelve or more digits print whole GB.
        /// </summary>
        public static string ByteCountRepresentation(this Int64 byteCount)
        {
            if (byteCount == 0)
            {
                return "0 B";
            }
            else if (byteCount < 1000)
            {
                return "1 KB";
            }
            Int64 digit = DecimalDigit(byteCount);
            // Only counts of 4 to 6 digits reach this branch, because smaller ones returned above.
            if (0 <= digit && digit <= 6)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} KB", (byteCount / 1000));
            }
            else if (7 <= digit && digit <= 9)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} MB", (byteCount / 1000000));
            }
            else if (digit == 10)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2} GB",
                    (byteCount / 1000000000), (byteCount % 1000000000 / 100000000), (byteCount % 100000000 / 10000000));
            }
            else if (digit == 11)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}.{2} GB",
                    (byteCount / 10000000000), (byteCount % 10000000000 / 1000000000), (byteCount % 1000000000 / 100000000));
            }
            return string.Format(CultureInfo.InvariantCulture, "{0} GB", byteCount / 1000000000);
        }

        /// <summary>
        /// Counts digits by dividing by 10 until zero, so 12345 gives 5. Zero is special-cased to
        /// 1, and truncating division counts a negative value's magnitude.
        /// </summary>
        public static Int64 DecimalDigit(Int64 value)
        {
            Int64 digit = 0;
            if (value == 0)
            {
                return 1;
            }
            for (Int64 v = value; v != 0; v /= 10)
            {
                digit++;
            }
            return digit;
        }
    }
}
