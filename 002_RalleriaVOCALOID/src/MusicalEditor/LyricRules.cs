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
    }
}
