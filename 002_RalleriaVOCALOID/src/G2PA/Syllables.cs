using System;
using System.Collections.Generic;
using System.Text;

namespace Ralleria.VOCALOID.G2PA
{
    /// <summary>
    /// 1ノート分の歌詞（音節）と、その発音記号の候補です。
    /// </summary>
    public class Syllables
    {
        /// <summary>
        /// 音節の歌詞
        /// </summary>
        public string Lyric { get; }

        /// <summary>
        /// 発音記号の候補。候補が無いときは空文字。
        /// </summary>
        public string Phonemes { get; }

        public Syllables(string lyric, string phonemes)
        {
            this.Lyric = lyric ?? string.Empty;
            this.Phonemes = phonemes ?? string.Empty;
        }

        /// <summary>
        /// メリスマ（前の音節を伸ばす）を表す歌詞
        /// </summary>
        public const string Melisma = "-";

        /// <summary>
        /// 歌詞の文字列をノートごとの音節に分けます。
        /// 空白（全角空白を含む）で区切った語を、言語ごとの規則でさらに分けます。
        /// ・日本語: かなは1モーラずつ。小書きのかな（ゃ・ぁ など）は前のかなに付く。長音記号は1音節。
        /// ・韓国語: ハングルは1字ずつ。
        /// ・中国語: 漢字は1字ずつ。
        /// ・英語・スペイン語など: ハイフンでつないだ語は、ハイフンの前までを末尾に "-" を付けた音節にする
        ///   （"beau-ti-ful" → "beau-", "ti-", "ful"）。
        /// どの言語でも、ひとつだけの "-" はメリスマの音節です。かな・ハングル・漢字以外の続いた文字は1音節です。
        /// </summary>
        public static List<string> Split(string lyrics, G2PAManagerLangID langID)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(lyrics))
            {
                return result;
            }

            // A null separator splits on every char.IsWhiteSpace character, ideographic space
            // included; repeated spaces leave no empty entries.
            string[] words = lyrics.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            foreach (string word in words)
            {
                // A lone "-" stays a melisma syllable before any language rule sees it.
                if (word == Melisma)
                {
                    result.Add(word);
                    continue;
                }
                switch (langID)
                {
                    case G2PAManagerLangID.JPN:
                    case G2PAManagerLangID.KOR:
                    case G2PAManagerLangID.CHS:
                        SplitByCharacter(word, langID, result);
                        break;
                    default:
                        SplitByHyphen(word, result);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// 発音記号の文字列を、記号ひとつずつを半角空白ひとつで区切った形にそろえます。
        /// 前後の空白は除き、続いた空白・タブ・改行は半角空白ひとつにします。
        /// </summary>
        public static string NormalizePhonemes(string phonemes)
        {
            if (string.IsNullOrEmpty(phonemes))
            {
                return string.Empty;
            }
            // Example: "  a\tb\n  c " becomes "a b c".
            return string.Join(" ", phonemes.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        private static void SplitByHyphen(string word, List<string> result)
        {
            int start = 0;
            for (int i = 0; i < word.Length; i++)
            {
                // A hyphen ends a chain syllable, which keeps the hyphen as its last character.
                // A hyphen at the start of a word belongs to the syllable that follows it.
                if (word[i] == '-' && i > start)
                {
                    // Example: "beau-ti-ful" gives "beau-", "ti-", "ful"; "-ab" stays whole;
                    // "a--b" gives "a-" then "-b".
                    result.Add(word.Substring(start, i - start + 1));
                    start = i + 1;
                }
            }
            // Text after the last hyphen, or a word without one, is the final syllable.
            if (start < word.Length)
            {
                result.Add(word.Substring(start));
            }
        }

        private static void SplitByCharacter(string word, G2PAManagerLangID langID, List<string> result)
        {
            var run = new StringBuilder();
            // Small kana may join only syllables of this word, never the last syllable of the
            // previous word.
            int wordStart = result.Count;
            void FlushRun()
            {
                if (run.Length > 0)
                {
                    result.Add(run.ToString());
                    run.Clear();
                }
            }

            foreach (char c in word)
            {
                // Small kana are tested before IsSingleCharacterSyllable because they also lie in
                // the kana ranges and would otherwise stand alone.
                if (langID == G2PAManagerLangID.JPN && IsSmallKana(c))
                {
                    // A small kana joins the mora before it; at the start of a word it stands
                    // alone.
                    if (run.Length == 0 && result.Count > wordStart && IsKana(result[^1][^1]))
                    {
                        // Example: "きゃ" gives one syllable "きゃ". After "ー" or a Latin run the
                        // small kana stands alone, since the last character must be kana and no
                        // run may be pending.
                        result[^1] += c;
                    }
                    else
                    {
                        FlushRun();
                        result.Add(c.ToString());
                    }
                }
                else if (IsSingleCharacterSyllable(c, langID))
                {
                    // The pending run goes out first so syllables keep their order: "abか" gives
                    // "ab", "か".
                    FlushRun();
                    result.Add(c.ToString());
                }
                else
                {
                    run.Append(c);
                }
            }
            FlushRun();
        }

        private static bool IsSingleCharacterSyllable(char c, G2PAManagerLangID langID)
        {
            switch (langID)
            {
                case G2PAManagerLangID.JPN:
                    // 'ー' is its own syllable but is not kana, so a small kana after it does not
                    // join it.
                    return IsKana(c) || c == 'ー';
                case G2PAManagerLangID.KOR:
                    return '\uAC00' <= c && c <= '\uD7A3';
                case G2PAManagerLangID.CHS:
                    return '\u4E00' <= c && c <= '\u9FFF';
                default:
                    return false;
            }
        }

        private static bool IsKana(char c)
        {
            return ('\u3041' <= c && c <= '\u3096') || ('\u30A1' <= c && c <= '\u30FA');
        }

        private static bool IsSmallKana(char c)
        {
            return "ぁぃぅぇぉゃゅょゎァィゥェォャュョヮヵヶ".IndexOf(c) >= 0;
        }
    }

    /// <summary>
    /// 複数の音節の歌詞と発音記号を、ノートに順に入れるためにまとめたものです。
    /// Lyrics と Phonemes は同じ数で、i 番目が i 番目のノートに入ります。
    /// </summary>
    public struct SyllablesData
    {
        public string[] Lyrics;
        public string[] Phonemes;
    }
}
