using System.Globalization;
using System.Reflection;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.Properties;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class DialogsTests
    {
        [Fact]
        public void EveryResourceKeyHasText()
        {
            var keys = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).ToList();

            Assert.Equal(731, keys.Count);
            Assert.All(keys, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
        }

        [Fact]
        public void FormattedResourcesTakeTheirArgument()
        {
            Assert.Contains("Lead", string.Format(CultureInfo.InvariantCulture, Resources.MsgBox_Style_DeleteInfo, "Lead"));
            Assert.Contains("1000", string.Format(CultureInfo.InvariantCulture, Resources.MsgBox_TooManyCharacters_Warning, 1000));
            // Formatted with no argument: must hold no placeholder.
            Assert.Equal(Resources.MsgBox_Open_Sequence_InvalidDataException_Error,
                string.Format(CultureInfo.InvariantCulture, Resources.MsgBox_Open_Sequence_InvalidDataException_Error));
        }

        [Fact]
        public void FileDialogFiltersArePairs()
        {
            foreach (var filter in new[] { Resources.FileDlg_ShortcutKey_Filter, Resources.FileDlg_SMF_Filter, Resources.FileDlg_Openable_Filter })
            {
                Assert.Equal(0, filter.Split('|').Length % 2);
            }
            Assert.EndsWith("*.vkeys", Resources.FileDlg_ShortcutKey_Filter);
        }

        [Fact]
        public void ShortcutKeyNamesOfPresetFiles()
        {
            // The .vkeys JSON writes key names starting lowercase; "enter" is read as "Return".
            var key = new ShortcutKeyJsonParser.ShortcutKeyData.KeyData { Key = "enter" };
            Assert.Equal("Return", key.DeserializeKey());
            key.Key = "s";
            Assert.Equal("s", key.DeserializeKey());

            key.SerializeKey("PageUp");
            Assert.Equal("pageUp", key.Key);
            Assert.Equal("PageUp", key.DeserializeKey());
            key.SerializeKey("A");
            Assert.Equal("A", key.Key);
        }

        [Fact]
        public void BitDepthTextOfMixdown()
        {
            Assert.Equal("16 bit", MixdownBitDepth.BD16.GetText());
            Assert.Equal("24 bit", MixdownBitDepth.BD24.GetText());
            Assert.Equal(string.Empty, ((MixdownBitDepth)9).GetText());
        }

        [Fact]
        public void LanguageTablesShareTheirIds()
        {
            // Both tables are indexed by the same language ID.
            Assert.Equal("kor", LanguageManager.GetLanguageAbbreviation(LanguageCodeManager.GetLanguageID("ko")));
            Assert.True(LanguageManager.Compare("Chinese", LanguageCodeManager.GetLanguageID("zh")));
            // Codes match exactly: region or case variants are unknown.
            Assert.Equal(-1, LanguageCodeManager.GetLanguageID("ja-JP"));
            Assert.Equal(string.Empty, LanguageManager.GetLanguageString(5));
            Assert.False(LanguageManager.Contains(new List<string> { "Japanese" }, -1));
        }
    }
}
