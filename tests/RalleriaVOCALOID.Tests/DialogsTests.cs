/*
 * Checks the resource texts, file dialog filters, key names, language and default lyric tables,
 * and the saving and loading of the user settings. A module initializer points the settings folder
 * at a new temporary folder before any test runs. The two settings tests share one collection
 * because both use the single UserSettings instance.
 */
using System.Globalization;
using System.Reflection;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    internal static class DialogsTestsSettingsFolder
    {
        // The user settings are written under the application-data folder; the tests keep them in
        // a folder of their own.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Redirect()
        {
            // The folder must exist: for a missing one the system answers an empty path.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "RalleriaVOCALOID.Tests", Guid.NewGuid().ToString("N"))).FullName;
            // A module initializer runs when the test assembly loads, so the variable is set
            // before any settings are read. The Guid gives each run an empty folder, so files from
            // earlier runs are never read back.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }
    }

    // Both read the one UserSettings instance, which is made on first use by whichever test comes first.
    [Collection("UserSettings")]
    public class DialogsTests
    {
        [Fact]
        public void EveryResourceKeyHasText()
        {
            // Each public static string property of the resource class is one resource text.
            var keys = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).ToList();

            // The count is pinned, so adding or removing a resource means changing this number.
            Assert.Equal(731, keys.Count);
            // The property name is passed as the failure message, so a failure names the empty
            // key.
            Assert.All(keys, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
        }

        [Fact]
        public void FormattedResourcesTakeTheirArgument()
        {
            // string.Format throws when the text holds a placeholder beyond the arguments given,
            // and Contains checks that the argument actually shows up in the text.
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
                // A filter alternates description and pattern, so splitting on '|' must give an
                // even count; a filter with two descriptions and one pattern would split into
                // three.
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

            // Names longer than one character are stored with a lowercase first letter, while a
            // single letter such as "A" keeps its case.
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
            // A value outside the enum gives empty text rather than an exception.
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
            // -1 is never found in a list of language names.
            Assert.False(LanguageManager.Contains(new List<string> { "Japanese" }, -1));
        }

        [Fact]
        public void DefaultLyricTablesGivePhonemes()
        {
            Assert.Equal(12, DefaultLyricManager.GetLanguageDefaultLyricsListCount(VSMLanguageID.Japanese));
            // A value that is not a language gives -1, not zero.
            Assert.Equal(-1, DefaultLyricManager.GetLanguageDefaultLyricsListCount((VSMLanguageID)99));
            Assert.Equal("あ", DefaultLyricManager.GetInitialDefaultLyric(VSMLanguageID.Japanese));
            Assert.Equal("l y", DefaultLyricManager.GetDefaultPhoneme(VSMLanguageID.Chinese, "lv"));
            // The lookup is exact: another case finds nothing.
            Assert.Equal(string.Empty, DefaultLyricManager.GetDefaultPhoneme(VSMLanguageID.English, "OOH"));
        }

        [Fact]
        public void DefaultLyricByIndexStaysInTheTable()
        {
            Assert.True(DefaultLyricManager.GetDefaultLyricsByIndex(VSMLanguageID.Korean, 19, out string lyric, out string phoneme));
            Assert.Equal(("리", "l i"), (lyric, phoneme));
            // Index 19 is read but 20 is not, and on failure the out values are null.
            Assert.False(DefaultLyricManager.GetDefaultLyricsByIndex(VSMLanguageID.Korean, 20, out lyric, out phoneme));
            Assert.Null(lyric);
            Assert.False(DefaultLyricManager.GetDefaultLyricsByIndex(VSMLanguageID.Spanish, -1, out lyric, out phoneme));
        }

        [Fact]
        public void PaintToolGroupsKeepTheirLineToolForTheNextStart()
        {
            // These values stay in the shared instance and are not undone after the test.
            var settings = UserSettings.Instance;
            settings.RegisterMusicalPaintToolGroupForeground(EditModeME.Line);
            settings.RegisterTrackPaintToolGroupForeground(EditMode.Line);
            Assert.Equal((EditModeME.Line, EditMode.Line), (settings.MusicalPaintToolGroupForeground, settings.TrackPaintToolGroupForeground));
        }

        [Fact]
        public void SettingsSurviveSaveAndLoad()
        {
            var settings = UserSettings.Instance;
            settings.RegisterApiTimeout(9);
            // The reload below still reads 9, so registering -1 leaves the timeout unchanged.
            settings.RegisterApiTimeout(-1);
            settings.RegisterDefaultLyric(VSMLanguageID.Spanish, "lu", "l u");
            settings.RegisterLanguagePriorityList(new List<G2PALangParam> { new G2PALangParam(4, false), new G2PALangParam(1, true) });
            settings.Save();

            // A second instance reads the files the first one wrote.
            var reloaded = (UserSettings)Activator.CreateInstance(typeof(UserSettings), nonPublic: true);
            Assert.Equal(9, reloaded.ApiTimeout);
            Assert.Equal("lu", reloaded.DefaultLyricSpanish);
            // The list comes back in the order it was stored, not sorted by ID.
            Assert.Equal(new[] { new G2PALangParam(4, false), new G2PALangParam(1, true) }, reloaded.G2PALangPriorityList);
            // The stored lyric is the one the default lyric lookup gives for new notes.
            Assert.True(DefaultLyricManager.GetDefaultLyrics(VSMLanguageID.Spanish, "spa", out string lyric, out string phoneme));
            Assert.Equal(("lu", "l u"), (lyric, phoneme));
        }
    }
}
