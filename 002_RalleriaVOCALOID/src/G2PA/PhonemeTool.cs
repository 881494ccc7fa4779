using System.Collections.Generic;

namespace Ralleria.VOCALOID.G2PA
{
    /// <summary>
    /// 発音記号の種類を調べる規則です。
    /// </summary>
    public static class PhonemeTool
    {
        /// <summary>
        /// 日本語の発音記号の規則
        /// </summary>
        public static class Japanese
        {
            /// <summary>
            /// 撥音「ん」の発音記号。後ろの音によって変わる形をすべて含みます
            /// （語末・母音の前 N\、両唇音の前 m、軟口蓋音の前 N、硬口蓋音の前 J、歯茎音の前 n、
            /// 口蓋化した m' と N'）。
            /// </summary>
            private static readonly HashSet<string> kindOfN = new HashSet<string> { "N\\", "N", "N'", "m", "m'", "J", "n" };

            /// <summary>
            /// 日本語の母音の発音記号（あ・い・う・え・お）
            /// </summary>
            private static readonly HashSet<string> vowels = new HashSet<string> { "a", "i", "M", "e", "o" };

            /// <summary>
            /// ノートの最後の発音記号として、撥音「ん」の一種か。
            /// </summary>
            public static bool IsKindOfN(string phoneme)
            {
                return phoneme is not null && kindOfN.Contains(phoneme);
            }

            /// <summary>
            /// 日本語の母音の発音記号か。
            /// </summary>
            public static bool IsVowel(string phoneme)
            {
                return phoneme is not null && vowels.Contains(phoneme);
            }
        }
    }
}
