using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// One language of LanguageManager: its ID, abbreviation ("jpn") and English name ("Japanese").
    /// </summary>
    public class LanguageInfo
    {
        public LanguageInfo(VSMLanguageID languageID, string abbreviation, string str)
        {
            LanguageID = languageID;
            Abbreviation = abbreviation;
            String = str;
        }

        public VSMLanguageID LanguageID { get; }

        public string Abbreviation { get; }

        public string String { get; }
    }
}
