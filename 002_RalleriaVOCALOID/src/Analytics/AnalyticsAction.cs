/*
 * Lists the analytics actions that can be reported, and gives each one a string key through its
 * ItemName attribute. The key is written out by hand for each member, so renaming a member leaves
 * its key as it is.
 */
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.Analytics
{
    using static EnumExtension;

    public enum AnalyticsAction
    {
        /// <summary>
        /// Keys mix snake_case, such as close_project, with camelCase, so each new entry must spell
        /// its key exactly.
        /// </summary>
        [ItemName("initialization")] Initialization,
        [ItemName("termination")] Termination,
        [ItemName("close_project")] CloseProject,

        [ItemName("usedVoicebanks")] UsedVoicebanks,
        [ItemName("usedVoiceChangerTargets")] UsedVoiceChangerTargets,
        [ItemName("usedTakes")] UsedTakes,

        [ItemName("variousPartEffect")] VariousPartEffect,
        [ItemName("editedAir")] EditedAir,
        [ItemName("usedExtendedAir670")] UsedExtendedAir670,
        [ItemName("editedCharacter")] EditedCharacter,
        [ItemName("editedExpression")] EditedExpression,
        [ItemName("editedVowelTiming")] EditedVowelTiming,

        [ItemName("pasteMedia")] PasteMedia,
        [ItemName("executeCommand")] ExecuteCommand,
        [ItemName("changeStylePreset")] ChangeStylePreset,

        [ItemName("confirm_dialog")] ConfirmDialog,
        [ItemName("bugReport")] BugReport,
        [ItemName("test")] Test,
    }
}
