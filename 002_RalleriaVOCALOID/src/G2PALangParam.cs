using System.Text.Json.Serialization;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// One entry of the language priority list: a G2PA language ID and whether its extension
    /// dictionary is used. Two entries are equal when both values are equal, so the preferences
    /// dialog can find stored entries in its own lists.
    /// </summary>
    public class G2PALangParam
    {
        [JsonConstructor]
        public G2PALangParam(int langID, bool useExtensionDictionary)
        {
            LangID = langID;
            UseExtensionDictionary = useExtensionDictionary;
        }

        /// <summary>G2PA.G2PAManagerLangID の値</summary>
        [JsonPropertyName("langID")]
        public int LangID { get; }

        /// <summary>拡張辞書を使うか</summary>
        [JsonPropertyName("useExtensionDictionary")]
        public bool UseExtensionDictionary { get; }

        public override bool Equals(object obj)
        {
            return obj is G2PALangParam other && other.LangID == LangID && other.UseExtensionDictionary == UseExtensionDictionary;
        }

        public override int GetHashCode()
        {
            return (LangID << 1) | (UseExtensionDictionary ? 1 : 0);
        }
    }
}
