/*
 * Maps a zero-based language ID, which is the position in languageCodeList, to a two-letter code
 * and back, using -1 or an empty string for anything unknown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID
{
    public static class LanguageCodeManager
    {
        private static readonly ReadOnlyCollection<string> languageCodeList
            = Array.AsReadOnly<string>(new string[] { "ja", "en", "ko", "es", "zh" });

        public static bool IsValid(int langID)
        {
            return 0 <= langID && langID < languageCodeList.Count;
        }

        public static string GetLanguageCode(int langID)
        {
            if (!IsValid(langID))
            {
                return string.Empty;
            }

            return languageCodeList[langID];
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive, so "JA" or null returns -1, the same as an
        /// unknown code.
        /// </summary>
        public static int GetLanguageID(string code)
        {
            for (int index = 0; index < languageCodeList.Count; index++)
            {
                if (languageCodeList[index].Equals(code, StringComparison.Ordinal))
                {
                    return index;
                }
            }

            return -1;
        }
    }
}
