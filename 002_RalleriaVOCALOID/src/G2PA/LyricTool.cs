using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.G2PA
{
    /// <summary>
    /// 発音記号から歌詞を作る規則です。
    /// </summary>
    public static class LyricTool
    {
        /// <summary>
        /// 日本語の規則
        /// </summary>
        public static class Japanese
        {
            /// <summary>
            /// 撥音の歌詞
            /// </summary>
            public const string LyricN = "ん";

            /// <summary>
            /// These three strings are parallel: the position of a phoneme's first character in
            /// VowelPhonemes picks the kana at the same position, so 'M' gives う or ウ.
            /// </summary>
            private const string HiraganaVowels = "あいうえお";
            private const string KatakanaVowels = "アイウエオ";
            private const string VowelPhonemes = "aiMeo";

            /// <summary>
            /// 母音の発音記号に当たる歌詞（あ・い・う・え・お）を返します。
            /// 元のノートの歌詞の最後の文字がカタカナならカタカナで返します。
            /// 母音の発音記号でなければ false で、歌詞は空文字です。
            /// </summary>
            public static bool GetVowelLyricIfValid(string phoneme, WIVSMNote baseNote, out string vowelLyric)
            {
                return GetVowelLyricIfValid(phoneme, baseNote?.Lyric, out vowelLyric);
            }

            /// <summary>
            /// 元の歌詞の文字種に合わせて、母音の発音記号に当たる歌詞を返します。
            /// </summary>
            public static bool GetVowelLyricIfValid(string phoneme, string baseLyric, out string vowelLyric)
            {
                vowelLyric = string.Empty;
                if (!PhonemeTool.Japanese.IsVowel(phoneme))
                {
                    return false;
                }
                int index = VowelPhonemes.IndexOf(phoneme[0]);
                // Only the last character of the base lyric decides the script. Base "カ" with
                // phoneme "a" gives "ア"; an empty or null base gives "あ".
                bool isKatakana = !string.IsNullOrEmpty(baseLyric) && baseLyric[^1] >= '\u30A1' && baseLyric[^1] <= '\u30FA';
                vowelLyric = (isKatakana ? KatakanaVowels : HiraganaVowels)[index].ToString();
                return true;
            }
        }
    }
}
