namespace Ralleria.VOCALOID
{
    /// <summary>
    /// One entry of DefaultLyricManager's tables: a lyric and its phonetic symbols.
    /// </summary>
    public class DefaultLyrics
    {
        public DefaultLyrics(string lyric, string phoneme)
        {
            Lyric = lyric;
            Phoneme = phoneme;
        }

        public string Lyric { get; }

        public string Phoneme { get; }
    }
}
