/*
 * Maps each supported singing language to a fixed table of lyric and phoneme pairs and to the
 * user's saved default lyric for that language. Japanese, English, Korean, Spanish and Chinese
 * each have a table. Any other VSMLanguageID gets -1, false, null or an empty string, depending on
 * the method. The lyric-based lookups read the saved lyric from UserSettings.Instance through
 * GetDefaultLyric and resolve its phoneme by an exact match in that language's table through
 * GetDefaultPhoneme, so a saved lyric absent from the table yields no phoneme. The index-based
 * lookups and GetInitialDefaultLyric read the tables directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 言語別のデフォルトリリック情報を管理するクラス
    /// </summary>
    public static class DefaultLyricManager
    {
        #region プロパティ

        /// <summary>
        /// 日本語のデフォルトリリック
        /// </summary>
        static ReadOnlyCollection<DefaultLyrics> JapaneseDefaultLyrics
        {
            // Every read builds a fresh array wrapped read-only, so callers cannot alter the
            // table; entry order is the index order used by GetDefaultLyricsByIndex, and entry 0
            // is what GetInitialDefaultLyric returns.
            get
            {
                return Array.AsReadOnly(new DefaultLyrics[]
                {
                    new DefaultLyrics("あ","a"),
                    new DefaultLyrics("い","i"),
                    new DefaultLyrics("う","M"),
                    new DefaultLyrics("え","e"),
                    new DefaultLyrics("お","o"),
                    new DefaultLyrics("た","t a"),
                    new DefaultLyrics("な","n a"),
                    new DefaultLyrics("ら","4 a"),
                    new DefaultLyrics("り","4' i"),
                    new DefaultLyrics("る","4 M"),
                    new DefaultLyrics("れ","4 e"),
                    new DefaultLyrics("ろ","4 o")
                });
            }
        }

        /// <summary>
        /// 英語のデフォルトリリック
        /// </summary>
        static ReadOnlyCollection<DefaultLyrics> EnglishDefaultLyrics
        {
            get
            {
                // Lyric matching in GetDefaultPhoneme is exact and case-sensitive, so a saved
                // lyric "ooh" would not find the phoneme "u:" of the first entry here.
                return Array.AsReadOnly(new DefaultLyrics[]
                {
                    new DefaultLyrics("Ooh","u:"),
                    new DefaultLyrics("a","V"),
                    new DefaultLyrics("e","i:"),
                    new DefaultLyrics("ru","r u:"),
                    new DefaultLyrics("ra","r Q"),
                    new DefaultLyrics("la","l0 Q"),
                    new DefaultLyrics("li","l0 i:"),
                    new DefaultLyrics("lu","l0 u:"),
                    new DefaultLyrics("le","l0 V")
                });
            }
        }

        /// <summary>
        /// 韓国語のデフォルトリリック
        /// </summary>
        static ReadOnlyCollection<DefaultLyrics> KoreanDefaultLyrics
        {
            get
            {
                // With 20 entries this is the largest table, so valid indexes for Korean run from
                // 0 to 19.
                return Array.AsReadOnly(new DefaultLyrics[]
                {
                    new DefaultLyrics("아","a"),
                    new DefaultLyrics("야","ja"),
                    new DefaultLyrics("어","7"),
                    new DefaultLyrics("여","j7"),
                    new DefaultLyrics("오","o"),
                    new DefaultLyrics("요","jo"),
                    new DefaultLyrics("우","u"),
                    new DefaultLyrics("유","ju"),
                    new DefaultLyrics("으","M"),
                    new DefaultLyrics("이","i"),
                    new DefaultLyrics("라","l a"),
                    new DefaultLyrics("랴","l ja"),
                    new DefaultLyrics("러","l 7"),
                    new DefaultLyrics("려","l j7"),
                    new DefaultLyrics("로","l o"),
                    new DefaultLyrics("료","l jo"),
                    new DefaultLyrics("루","l u"),
                    new DefaultLyrics("류","l ju"),
                    new DefaultLyrics("르","l M"),
                    new DefaultLyrics("리","l i")
                });
            }
        }

        /// <summary>
        /// スペイン語のデフォルトリリック
        /// </summary>
        static ReadOnlyCollection<DefaultLyrics> SpanishDefaultLyrics
        {
            get
            {
                // The same lyric can map differently per language: "a" gives "a" here but "V" in
                // the English table, because the language ID alone selects which table is
                // searched.
                return Array.AsReadOnly(new DefaultLyrics[]
                {
                    new DefaultLyrics("a","a"),
                    new DefaultLyrics("e","e"),
                    new DefaultLyrics("i","i"),
                    new DefaultLyrics("o","o"),
                    new DefaultLyrics("u","u"),
                    new DefaultLyrics("la","l a"),
                    new DefaultLyrics("le","l e"),
                    new DefaultLyrics("li","l i"),
                    new DefaultLyrics("lo","l o"),
                    new DefaultLyrics("lu","l u"),
                    new DefaultLyrics("ra","rr a"),
                    new DefaultLyrics("re","rr e"),
                    new DefaultLyrics("ri","rr i"),
                    new DefaultLyrics("ro","rr o"),
                    new DefaultLyrics("ru","rr u")
                });
            }
        }

        /// <summary>
        /// 中国語のデフォルトリリック
        /// </summary>
        static ReadOnlyCollection<DefaultLyrics> ChineseDefaultLyrics
        {
            get
            {
                // Chinese "e" maps to "7" here while Spanish "e" maps to "e"; the table sizes are
                // 12, 9, 20, 15 and 13 for Japanese, English, Korean, Spanish and Chinese.
                return Array.AsReadOnly(new DefaultLyrics[]
                {
                    new DefaultLyrics("a","a"),
                    new DefaultLyrics("o","o"),
                    new DefaultLyrics("e","7"),
                    new DefaultLyrics("i","i"),
                    new DefaultLyrics("u","u"),
                    new DefaultLyrics("yu","y"),
                    new DefaultLyrics("er","@`"),
                    new DefaultLyrics("la","l a"),
                    new DefaultLyrics("lo","l o"),
                    new DefaultLyrics("le","l 7"),
                    new DefaultLyrics("li","l i"),
                    new DefaultLyrics("lu","l u"),
                    new DefaultLyrics("lv","l y")
                });
            }
        }
        #endregion

        #region パブリックメソッド

        /// <summary>
        /// 言語のデフォルトリストの数取得メソッド
        /// </summary>
        /// <param name="langID"></param>
        /// <returns></returns>
        public static int GetLanguageDefaultLyricsListCount(VSMLanguageID langID)
        {
            // Returns the table size, for example 12 for Japanese or 13 for Chinese; -1 marks an
            // unsupported language, so callers must check for it before using the value as a
            // bound.
            switch (langID)
            {
                case VSMLanguageID.Japanese: return JapaneseDefaultLyrics.Count;
                case VSMLanguageID.English: return EnglishDefaultLyrics.Count;
                case VSMLanguageID.Korean: return KoreanDefaultLyrics.Count;
                case VSMLanguageID.Spanish: return SpanishDefaultLyrics.Count;
                case VSMLanguageID.Chinese: return ChineseDefaultLyrics.Count;
                default: break;
            }

            return -1;
        }

        /// <summary>
        /// 指定した言語のデフォルト発音記号文字列を取得する
        /// </summary>
        /// <param name="langID">対象の言語ID</param>
        /// <param name="langAbb">言語略称</param>
        /// <param name="lyric">デフォルトで設定する歌詞文字列 [out]</param>
        /// <param name="phoneme">デフォルトで設定する発音記号文字列 [out]</param>
        /// <returns>true: デフォルト発音記号文字列を取得できました</returns>
        public static bool GetDefaultLyrics(VSMLanguageID langID, string langAbb, out string lyric, out string phoneme)
        {
            // Both outs start as null so every early false return leaves them null, except when
            // only the phoneme step fails, where lyric keeps the saved value and phoneme is an
            // empty string.
            lyric = null;
            phoneme = null;
            
            // 言語略称が不正な場合には処理を抜ける 
            if (string.IsNullOrEmpty(langAbb))
            {
                return false;
            }


            // ユーザー設定コンテキストに言語ごとのデフォルト歌詞がある
            // それを読む
            lyric = GetDefaultLyric(langID, langAbb);
            // For Japanese with saved lyric "ら", this step gives "ら" and the next one gives
            // phoneme "4 a"; a blank or missing setting ends here with false.
            if (string.IsNullOrEmpty(lyric))
            {
                return false;
            }


            // A saved lyric that is not in the language's table gives an empty phoneme and a false
            // result while lyric stays set.
            phoneme = GetDefaultPhoneme(langID, lyric);
            if (string.IsNullOrEmpty(phoneme))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a table entry by position, ignoring user settings; for Korean, index 2 gives lyric
        /// "어" and phoneme "7", while index 20 or -1 returns false with both outs null.
        /// </summary>
        public static bool GetDefaultLyricsByIndex(VSMLanguageID langID, int index, out string lyric, out string phoneme)
        {
            lyric = null;
            phoneme = null;
            switch (langID)
            {
                case VSMLanguageID.Japanese:
                    if ((index < 0) || (JapaneseDefaultLyrics.Count <= index))
                    {
                        return false;
                    }
                    lyric = JapaneseDefaultLyrics[index].Lyric;
                    phoneme = JapaneseDefaultLyrics[index].Phoneme;
                    break;
                case VSMLanguageID.English:
                    if ((index < 0) || (EnglishDefaultLyrics.Count <= index))
                    {
                        return false;
                    }
                    lyric = EnglishDefaultLyrics[index].Lyric;
                    phoneme = EnglishDefaultLyrics[index].Phoneme;
                    break;
                case VSMLanguageID.Korean:
                    if ((index < 0) || (KoreanDefaultLyrics.Count <= index))
                    {
                        return false;
                    }
                    lyric = KoreanDefaultLyrics[index].Lyric;
                    phoneme = KoreanDefaultLyrics[index].Phoneme;
                    break;
                case VSMLanguageID.Spanish:
                    if ((index < 0) || (SpanishDefaultLyrics.Count <= index))
                    {
                        return false;
                    }
                    lyric = SpanishDefaultLyrics[index].Lyric;
                    phoneme = SpanishDefaultLyrics[index].Phoneme;
                    break;
                case VSMLanguageID.Chinese:
                    if ((index < 0) || (ChineseDefaultLyrics.Count <= index))
                    {
                        return false;
                    }
                    lyric = ChineseDefaultLyrics[index].Lyric;
                    phoneme = ChineseDefaultLyrics[index].Phoneme;
                    break;
                // Unsupported languages return false with both outs left null.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 指定した言語のデフォルト発音記号文字列を取得する
        /// 
        /// </summary>
        /// <param name="langID"></param>
        /// <param name="langAbb"></param>
        /// <param name="lyric"></param>
        /// <param name="phoneme"></param>
        /// <returns></returns>
        public static bool GetDefaultLyricsForNote(VSMLanguageID langID, string langAbb, out string lyric, out string phoneme)
        {
            // Runs the same steps with the same results as GetDefaultLyrics: outs reset to null,
            // langAbb must be non-empty, the lyric comes from user settings and the phoneme from
            // the language table.
            lyric = null;
            phoneme = null;
            
            // 言語略称が不正な場合には処理を抜ける 
            if (string.IsNullOrEmpty(langAbb))
            {
                return false;
            }

            // ユーザー設定ドキュメントコンテキストに言語ごとのデフォルト歌詞がある
            // それを読む
            lyric = GetDefaultLyric(langID, langAbb);
            if (string.IsNullOrEmpty(lyric))
            {
                return false;
            }
            
            phoneme = GetDefaultPhoneme(langID, lyric);
            if (string.IsNullOrEmpty(phoneme))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 指定した言語の初期状態デフォルト値を取得する
        /// </summary>
        /// <param name="langID"></param>
        /// <returns></returns>
        public static string GetInitialDefaultLyric(VSMLanguageID langID)
        {
            // Returns table entry 0 regardless of user settings, for example "あ" for Japanese and
            // "Ooh" for English; unsupported languages fall through to an empty string rather than
            // null.
            switch (langID)
            {
                case VSMLanguageID.Japanese:
                    return JapaneseDefaultLyrics[0].Lyric;
                case VSMLanguageID.English:
                    return EnglishDefaultLyrics[0].Lyric;
                case VSMLanguageID.Korean:
                    return KoreanDefaultLyrics[0].Lyric;
                case VSMLanguageID.Spanish:
                    return SpanishDefaultLyrics[0].Lyric;
                case VSMLanguageID.Chinese:
                    return ChineseDefaultLyrics[0].Lyric;
            }

            return string.Empty;
        }

        /// <summary>
        /// 指定した言語のデフォルトリリック文字列を取得する
        /// ユーザー設定から指定されている言語ID、言語略称に該当する
        /// デフォルトリリック文字列を取得する。
        /// </summary>
        /// <param name="langID">対象の言語ID</param>
        /// <param name="langAbb">対象の言語の短縮名</param>
        /// <returns>取得したデフォルトリリック文字列。取得できない場合はnull</returns>
        public static string GetDefaultLyric(VSMLanguageID langID, string langAbb)
        {
            if (string.IsNullOrEmpty(langAbb))
            {
                return null;
            }
            
            
            // ユーザー設定に記述がある言語だったらそっちを使う
            string lyric = GetDefaultLyric(langID);
            // A saved empty string is turned into null here, so callers see null for both a blank
            // setting and an unsupported language.
            if (!string.IsNullOrEmpty(lyric))
            {
                return lyric;
            }


            // 取得できないまたはユーザー設定に記述がない言語だった
            return null;
        }

        /// <summary>
        /// 指定した言語のデフォルトリリック文字列を取得する
        /// </summary>
        /// <param name="langID">対象言語ID</param>
        /// <returns>取得したデフォルトリリック文字列。取得できない場合はnull</returns>
        public static string GetDefaultLyric(VSMLanguageID langID)
        {
            // Reads the per-language property of the shared UserSettings.Instance at call time, so
            // a changed setting takes effect on the next lookup; unsupported languages give null.
            switch (langID)
            {
                case VSMLanguageID.Japanese:
                    return UserSettings.Instance.DefaultLyricJapanese;
                case VSMLanguageID.English:
                    return UserSettings.Instance.DefaultLyricEnglish;
                case VSMLanguageID.Korean:
                    return UserSettings.Instance.DefaultLyricKorean;
                case VSMLanguageID.Spanish:
                    return UserSettings.Instance.DefaultLyricSpanish;
                case VSMLanguageID.Chinese:
                    return UserSettings.Instance.DefaultLyricChinese;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// 指定した言語のデフォルトリリック文字列から、
        /// 対応しているデフォルト発音記号文字列を取得する。
        /// </summary>
        /// <param name="langID">対象言語ID</param>
        /// <param name="lyric">デフォルトリリック文字列</param>
        /// <returns>取得したデフォルト発音記号文字列。取得できない場合は空文字</returns>
        public static string GetDefaultPhoneme(VSMLanguageID langID, string lyric)
        {
            // An empty string is the not-found value on every path of this method, which never
            // returns null, so callers test with IsNullOrEmpty.
            if (string.IsNullOrEmpty(lyric))
            {
                return string.Empty;
            }

            switch (langID)
            {
                case VSMLanguageID.Japanese:
                    // Linear search for the first exact ordinal match; Japanese lyric "り" returns
                    // "4' i", while a lyric not in the table falls through to the empty result.
                    for (int i = 0; i < JapaneseDefaultLyrics.Count; i++)
                    {
                        if (lyric == JapaneseDefaultLyrics[i].Lyric)
                        {
                            return JapaneseDefaultLyrics[i].Phoneme;
                        }
                    }
                    break;
                case VSMLanguageID.English:
                    // English matching is case-sensitive, so "Ooh" returns "u:" but "OOH" returns
                    // an empty string.
                    for (int i = 0; i < EnglishDefaultLyrics.Count; i++)
                    {
                        if (lyric == EnglishDefaultLyrics[i].Lyric)
                        {
                            return EnglishDefaultLyrics[i].Phoneme;
                        }
                    }
                    break;
                case VSMLanguageID.Korean:
                    // Korean entries are matched as whole strings, so "라" returns "l a" but a
                    // lyric of two syllables matches nothing.
                    for (int i = 0; i < KoreanDefaultLyrics.Count; i++)
                    {
                        if (lyric == KoreanDefaultLyrics[i].Lyric)
                        {
                            return KoreanDefaultLyrics[i].Phoneme;
                        }
                    }
                    break;
                case VSMLanguageID.Spanish:
                    // Spanish "ra" returns "rr a" through this loop.
                    for (int i = 0; i < SpanishDefaultLyrics.Count; i++)
                    {
                        if (lyric == SpanishDefaultLyrics[i].Lyric)
                        {
                            return SpanishDefaultLyrics[i].Phoneme;
                        }
                    }
                    break;
                case VSMLanguageID.Chinese:
                    // Chinese "lv" returns "l y" through this loop.
                    for (int i = 0; i < ChineseDefaultLyrics.Count; i++)
                    {
                        if (lyric == ChineseDefaultLyrics[i].Lyric)
                        {
                            return ChineseDefaultLyrics[i].Phoneme;
                        }
                    }
                    break;
                default:
                    return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// 指定した言語の、ユーザー設定に保存されているリリックと発音記号を取得する。
        /// </summary>
        /// <param name="langID">対象言語ID</param>
        /// <param name="lyric">ユーザー設定に保存されているリリック [out]</param>
        /// <param name="phoneme">ユーザー設定に保存されている発音記号 [out]</param>
        /// <returns>true: 取得できました</returns>
        public static bool GetUserSettingDefaultLyric(VSMLanguageID langID, out string lyric, out string phoneme)
        {
            // Unlike GetDefaultLyrics, this returns true for any supported language even when the
            // saved lyric is empty or not in the table; phoneme is then an empty string, so
            // callers must check the outs themselves.
            switch (langID)
            {
                case VSMLanguageID.Japanese:
                    lyric = UserSettings.Instance.DefaultLyricJapanese;
                    phoneme = GetDefaultPhoneme(langID, lyric);
                    break;
                case VSMLanguageID.English:
                    lyric = UserSettings.Instance.DefaultLyricEnglish;
                    phoneme = GetDefaultPhoneme(langID, lyric);
                    break;
                case VSMLanguageID.Korean:
                    lyric = UserSettings.Instance.DefaultLyricKorean;
                    phoneme = GetDefaultPhoneme(langID, lyric);
                    break;
                case VSMLanguageID.Spanish:
                    lyric = UserSettings.Instance.DefaultLyricSpanish;
                    phoneme = GetDefaultPhoneme(langID, lyric);
                    break;
                case VSMLanguageID.Chinese:
                    lyric = UserSettings.Instance.DefaultLyricChinese;
                    phoneme = GetDefaultPhoneme(langID, lyric);
                    break;
                default:
                    // Unsupported languages give empty strings rather than null, together with a
                    // false result.
                    lyric = string.Empty;
                    phoneme = string.Empty;
                    return false;
            }

            return true;
        }
        #endregion
    }
}
