using System;
using System.Globalization;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// Date forms used by the service: ISO 8601 extended with the local offset for signing and
    /// printing, Unix seconds for the content signature, and the full date-time for queries.
    /// </summary>
    public static class VCSDateTimeExtension
    {
        public static string ISO8601ExtendedRepresentation(this DateTime date)
        {
            return new DateTimeOffset(date).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        public static string unixTimeStampRepresentation(this DateTime date)
        {
            return new DateTimeOffset(date).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        }

        public static string FullRepresentation(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing, null or empty value gives null; otherwise the value is read as a date.
        /// </summary>
        public static DateTime? CreateDateTimeFromJson(dynamic json, string key)
        {
            if (json == null || json.ContainsKey(key) == false)
            {
                return null;
            }
            var value = json[key];
            if (value == null)
            {
                return null;
            }
            string text = (string)value;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            return (DateTime)value;
        }
    }
}
