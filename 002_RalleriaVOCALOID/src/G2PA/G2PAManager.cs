using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.G2PA
{
    /// <summary>
    /// ひとつの言語の歌詞を音節に分け、歌詞から発音記号を作る（G2PA）管理クラスです。
    /// 発音記号への変換はエンジン側の G2PA が行い、パートは直近に処理したノートを
    /// G2paManagerTargetNote として覚えます。
    /// </summary>
    public class G2PAManager
    {
        #region P/Invoke

        /// <summary>
        /// Entry point in the native vsm library, searched for only in user-added directories; the
        /// bool comes back as a single byte.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMNote_resetPhonemes(
            IntPtr cppobjptr,
            IntPtr endNote);

        #endregion

        /// <summary>
        /// この管理クラスが扱う言語
        /// </summary>
        public G2PAManagerLangID LangID { get; }

        public G2PAManager(G2PAManagerLangID langID)
        {
            this.LangID = langID;
        }

        /// <summary>
        /// 歌詞をノートごとの音節に分けます。
        /// </summary>
        public List<string> Split(string lyrics)
        {
            return Syllables.Split(lyrics, this.LangID);
        }

        /// <summary>
        /// note から endNote の手前までのノートの発音記号を、それぞれのノートの歌詞と言語から作り直します。
        /// endNote が null のときはパートの最後のノートまでです。発音記号がロックされたノートは変わりません。
        /// 変換したノートはパートの G2paManagerTargetNote に残ります。
        /// </summary>
        public static bool ResetPhonemes(WIVSMNote note, WIVSMNote endNote)
        {
            // A note that belongs to no part is refused before the native call.
            if (note?.Parent is null)
            {
                return false;
            }
            return VIS_VSM_WIVSMNote_resetPhonemes((IntPtr)note, (IntPtr)endNote);
        }
    }

    /// <summary>
    /// 言語ごとの G2PAManager を持ち、ノートの言語に合ったものに処理を渡します。
    /// </summary>
    public static class G2PAMultiLingualManager
    {
        /// <summary>
        /// One manager per language, created on first use and kept for the process. GetManager
        /// locks it because the cache is static and shared.
        /// </summary>
        private static readonly Dictionary<G2PAManagerLangID, G2PAManager> managers = new Dictionary<G2PAManagerLangID, G2PAManager>();

        /// <summary>
        /// 言語の G2PAManager を返します。扱えない言語では null です。
        /// </summary>
        private static G2PAManager GetManager(int langID)
        {
            // Enum.IsDefined rejects numbers that are not a declared language, so an unknown ID
            // gets null rather than a manager.
            if (!Enum.IsDefined(typeof(G2PAManagerLangID), langID))
            {
                return null;
            }
            var id = (G2PAManagerLangID)langID;
            lock (managers)
            {
                if (!managers.TryGetValue(id, out G2PAManager manager))
                {
                    manager = new G2PAManager(id);
                    managers.Add(id, manager);
                }
                return manager;
            }
        }

        /// <summary>
        /// 歌詞を音節に分けて、note から順にノートへ1音節ずつ入れます（ノートの言語は langID にします）。
        /// 音節がノートより多いときは、残りは入れません。発音記号は変えません。
        /// 戻り値は成否と、歌詞を入れた最後のノートの次のノートです。
        /// </summary>
        public static (bool, WIVSMNote) SetLyrics(WIVSMNote note, string lyrics, int langID)
        {
            // A null note, a note outside a part, null lyrics or an unknown language all fail
            // without touching any note.
            if (note?.Parent is null || lyrics is null || GetManager(langID) is not G2PAManager manager)
            {
                return (false, null);
            }
            List<string> syllables = manager.Split(lyrics);
            // Whitespace-only lyrics give no syllables and count as failure.
            if (syllables.Count == 0)
            {
                return (false, null);
            }
            WIVSMNote target = note;
            WIVSMNote last = null;
            foreach (string syllable in syllables)
            {
                if (target is null)
                {
                    break;
                }
                // The language is changed only when it differs. If the change fails, notes already
                // filled keep their new lyrics and the failing note is returned.
                if (target.LangID != langID && !target.SetLangID(langID))
                {
                    return (false, target);
                }
                target.Lyric = syllable;
                last = target;
                target = target.Next;
            }
            // last is the final note filled; its Next is null when the lyrics reached the end of
            // the part.
            return (true, last?.Next);
        }

        /// <summary>
        /// ノートの今の言語で歌詞を入れます。
        /// </summary>
        public static (bool, WIVSMNote) SetLyrics(WIVSMNote note, string lyrics)
        {
            if (note is null)
            {
                return (false, null);
            }
            // The lyrics are split with the first note's language, and every later note filled is
            // switched to it.
            return SetLyrics(note, lyrics, note.LangID);
        }

        /// <summary>
        /// 入力された発音記号を、記号を半角空白ひとつで区切った形にそろえてノートに入れます。ロックは呼び出し側が IsProtected で行います。
        /// </summary>
        public static bool SetPhonemes(WIVSMNote note, string phonemes)
        {
            if (note is null || phonemes is null)
            {
                return false;
            }
            string normalized = Syllables.NormalizePhonemes(phonemes);
            // Input of only whitespace normalizes to empty and is refused.
            if (normalized.Length == 0)
            {
                return false;
            }
            return note.SetPhonemes(normalized, true, note.LangID);
        }

        /// <summary>
        /// note から endNote の手前までの発音記号を、それぞれのノートの言語で作り直します。
        /// </summary>
        public static bool ResetPhonemes(WIVSMNote note, WIVSMNote endNote)
        {
            if (note is null)
            {
                return false;
            }
            return G2PAManager.ResetPhonemes(note, endNote);
        }

        /// <summary>
        /// 音節ごとの歌詞と発音記号を、note から順に syllablesSize 個のノートへ入れます。
        /// 戻り値は成否と、最後に入れたノートの次のノートです。
        /// </summary>
        public static (bool, WIVSMNote) SetSyllables(WIVSMNote note, SyllablesData syllables, int syllablesSize, int langID)
        {
            // syllablesSize may not exceed either array. A size of 0 or less fills nothing and
            // returns (true, null).
            if (note is null || syllables.Lyrics is null || syllables.Phonemes is null ||
                syllablesSize > syllables.Lyrics.Length || syllablesSize > syllables.Phonemes.Length)
            {
                return (false, null);
            }
            WIVSMNote target = note;
            WIVSMNote last = null;
            for (int i = 0; i < syllablesSize && target is not null; i++)
            {
                if (target.LangID != langID && !target.SetLangID(langID))
                {
                    return (false, target);
                }
                target.Lyric = syllables.Lyrics[i];
                // Phonemes are normalized as in SetPhonemes. On failure the lyric of this note has
                // already been replaced.
                if (!target.SetPhonemes(Syllables.NormalizePhonemes(syllables.Phonemes[i]), true, langID))
                {
                    return (false, target);
                }
                last = target;
                target = target.Next;
            }
            return (true, last?.Next);
        }

        /// <summary>
        /// 歌詞をノートの言語で音節に分け、音節ごとに既定の歌詞表にある発音記号を候補として返します。
        /// 表に無い音節の候補は空文字です。
        /// </summary>
        public static List<Syllables> CandidatePhonemes(WIVSMNote note, string lyrics)
        {
            var result = new List<Syllables>();
            if (note is null || GetManager(note.LangID) is not G2PAManager manager)
            {
                return result;
            }
            foreach (string syllable in manager.Split(lyrics))
            {
                // The note's language number is reused as a VSMLanguageID.
                result.Add(new Syllables(syllable, DefaultLyricManager.GetDefaultPhoneme((VSMLanguageID)note.LangID, syllable)));
            }
            return result;
        }

        /// <summary>
        /// ノートを削除し、前後のノートの発音記号を作り直します（単語の途中のノートが消えると前後の読みが変わるため）。
        /// </summary>
        public static bool DeleteNote(WIVSMNote note)
        {
            if (note?.Parent is not WIVSMMidiPart part)
            {
                return false;
            }
            // Neighbours are read before RemoveNote.
            WIVSMNote prev = note.Prev;
            WIVSMNote next = note.Next;
            if (!part.RemoveNote(note))
            {
                return false;
            }
            WIVSMNote begin = prev ?? next;
            if (begin is null)
            {
                return true;
            }
            // The redone range runs from the previous note through the next one; endNote is
            // exclusive, hence next.Next. With no previous note only next is redone, with no
            // neighbours nothing is.
            return ResetPhonemes(begin, next?.Next);
        }
    }
}

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// パート単位の発音記号の作り直しです（パートを扱うどの名前空間からも使えるよう、上位の名前空間に置きます）。
    /// </summary>
    public static class WIVSMMidiPartG2PAExtension
    {
        /// <summary>
        /// パートのすべてのノートの発音記号を、歌詞から作り直します。ノートが無いパートでは何もせず成功です。
        /// </summary>
        public static bool ResetPhonemes(this VSM.WIVSMMidiPart part)
        {
            if (part is null)
            {
                return false;
            }
            // A part with no notes, or whose first note cannot be read, counts as success. A null
            // end note carries the reset to the last note.
            if (part.NumNotes == 0 || part.GetNote(0UL) is not VSM.WIVSMNote first)
            {
                return true;
            }
            return G2PA.G2PAManager.ResetPhonemes(first, null);
        }
    }
}
