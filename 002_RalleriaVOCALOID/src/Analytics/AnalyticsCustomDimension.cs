/*
 * Pairs a Dimension member with a free string Value to form one custom dimension, and takes Name
 * from the chosen member.
 */
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.Analytics
{
    using static EnumExtension;

    public class AnalyticsCustomDimension : IAnalyticsCustomDimension
    {
        public Dimension CustomDimension { get; set; }
        /// <summary>
        /// Name is computed from CustomDimension on each read and is never stored, so it follows
        /// any later change to CustomDimension.
        /// </summary>
        public string Name => CustomDimension.GetItemName();
        public string Value { get; set; }

        public enum Dimension
        {
            /// <summary>
            /// Members up to AppMode use numbered keys cd1 to cd7 in declaration order, and the
            /// members after them use descriptive keys.
            /// </summary>
            [ItemName("cd1")] SystemVersion,
            [ItemName("cd2")] Host,
            [ItemName("cd3")] PluginExtension,
            [ItemName("cd4")] AppVersion,
            [ItemName("cd5")] Language,
            [ItemName("cd6")] Region,
            [ItemName("cd7")] AppMode,

            [ItemName("voice_bank_name")] VoiceBankName,
            [ItemName("style_preset_name")] StylePresetName,
            [ItemName("dialog_name")] DialogName,
            [ItemName("choice")] Choice,
            [ItemName("pref_style_preset_change_mode")] PreferenceStylePresetChangeMode,
        }
    }   
}
