using System.Collections.Generic;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// Rules for rebuilding a note's phonemes from its lyric, shared by the phoneme lock and the
    /// phonetic-symbol conversion, kept apart so they run without the model.
    /// </summary>
    public static class LyricRules
    {
        /// <summary>
        /// The lyric the phonemes are rebuilt from. For a chain note that is not a melisma, the
        /// last character of the lyric (the chain mark) is dropped: "ab-" gives "ab".
        /// </summary>
        public static string LyricToRebuild(string lyric, bool isMelismaNote, bool isChainNote)
        {
            if (string.IsNullOrEmpty(lyric))
            {
                return lyric ?? string.Empty;
            }
            return !isMelismaNote && isChainNote ? lyric[0..(lyric.Length - 1)] : lyric;
        }

        /// <summary>
        /// The language the conversion dialog starts on: the notes' current language when the
        /// voice bank offers it, else the first the voice bank offers, else -1 (none).
        /// </summary>
        public static int InitialLanguage(IReadOnlyList<int> langIDs, int currentLangID)
        {
            if (langIDs is null || langIDs.Count == 0)
            {
                return -1;
            }
            foreach (var id in langIDs)
            {
                if (id == currentLangID)
                {
                    return id;
                }
            }
            return langIDs[0];
        }

        /// <summary>
        /// One note as the lyric extraction reads it.
        /// </summary>
        public readonly record struct LyricNote(string Lyric, int LangID, bool IsMelismaNote, bool IsChainNote);

        /// <summary>
        /// The text Extract lyrics shows for the notes, in order: words are separated by spaces,
        /// a chain note joins the next without a space (its chain mark dropped), a melisma is "-",
        /// and each change of language starts a new line. The text is cut to maxLength.
        /// </summary>
        public static string ExtractLyricsText(IEnumerable<LyricNote> notes, int maxLength)
        {
            List<string> lyricsLines = new();
            string lyricsLine = string.Empty;
            // True while the previous note was a chain note. Its lyric then joins the next one
            // without a separating space.
            bool previousIsChain = false;
            int langId = -1;
            foreach (var note in notes)
            {
                // A change of language starts a new output line. The first note always counts as a
                // change because the initial value is -1.
                if (langId != note.LangID)
                {
                    if (!string.IsNullOrEmpty(lyricsLine))
                    {
                        lyricsLines.Add(lyricsLine);
                        lyricsLine = string.Empty;
                    }
                    previousIsChain = false;
                    langId = note.LangID;
                }

                string lyric = note.Lyric ?? string.Empty;
                if (note.IsMelismaNote)
                {
                    // A melisma with no current line text is added as a separate "-" line, not as
                    // the start of the pending line.
                    if (string.IsNullOrEmpty(lyricsLine))
                    {
                        lyricsLines.Add("-");
                    }
                    else if (!previousIsChain)
                    {
                        lyricsLine += " -";
                    }
                }
                else if (note.IsChainNote)
                {
                    if (!previousIsChain && !string.IsNullOrEmpty(lyricsLine))
                    {
                        lyricsLine += " ";
                    }
                    // The lyric's last character (the chain mark) is dropped before the note is
                    // joined.
                    lyricsLine += LyricToRebuild(lyric, false, true);
                    previousIsChain = true;
                }
                else
                {
                    if (!previousIsChain && !string.IsNullOrEmpty(lyricsLine))
                    {
                        lyricsLine += " ";
                    }
                    lyricsLine += lyric;
                    previousIsChain = false;
                }
            }
            if (!string.IsNullOrEmpty(lyricsLine))
            {
                lyricsLines.Add(lyricsLine);
            }

            // Lines are joined with "\n": two language runs "a b" and "c" become "a b\nc".
            string text = string.Join("\n", lyricsLines);
            // A longer text keeps only its leading characters.
            return maxLength >= 0 && maxLength < text.Length ? text.Substring(0, maxLength) : text;
        }
    }
}
