/*
 * Maps a zero-based language ID, which is the position in languageList, to that language's
 * abbreviation or String name, and checks names against an ID. The positions run Japanese,
 * English, Korean, Spanish, Chinese, the same order as the codes in LanguageCodeManager, so a
 * given ID picks the matching entry in both.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public static class LanguageManager
    {
        /// <summary>
        /// The ID the methods take is the position here, not the VSMLanguageID stored in each
        /// entry, so reordering changes what every ID means.
        /// </summary>
        private static readonly ReadOnlyCollection<LanguageInfo> languageList = new ReadOnlyCollection<LanguageInfo>(new[]
        {
            new LanguageInfo(VSMLanguageID.Japanese, "jpn", "Japanese"),
            new LanguageInfo(VSMLanguageID.English,  "eng", "English"),
            new LanguageInfo(VSMLanguageID.Korean,   "kor", "Korean"),
            new LanguageInfo(VSMLanguageID.Spanish,  "spa", "Spanish"),
            new LanguageInfo(VSMLanguageID.Chinese,  "zho", "Chinese"),
        });

        public static bool IsValid(int langID)
        {
            return 0 <= langID && langID < languageList.Count;
        }

        public static string GetLanguageAbbreviation(int langID)
        {
            if (!IsValid(langID))
            {
                return string.Empty;
            }

            return languageList[langID].Abbreviation;
        }

        public static string GetLanguageString(int langID)
        {
            if (!IsValid(langID))
            {
                return string.Empty;
            }

            return languageList[langID].String;
        }

        /// <summary>
        /// An invalid ID yields false before the case-sensitive comparison.
        /// </summary>
        public static bool Compare(string language, int langID)
        {
            string langStr = LanguageManager.GetLanguageString(langID);
            if (string.IsNullOrEmpty(langStr))
            {
                return false;
            }

            return langStr == language;
        }

        public static bool Contains(List<string> languages, int langID)
        {
            // A null or empty list is reported as not containing the language.
            if (languages == null || languages.Count == 0)
            {
                return false;
            }

            string langStr = LanguageManager.GetLanguageString(langID);
            if (string.IsNullOrEmpty(langStr))
            {
                return false;
            }

            return languages.Contains(langStr);
        }
    }
}
