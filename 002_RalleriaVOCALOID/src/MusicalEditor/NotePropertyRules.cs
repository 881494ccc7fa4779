namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// The rules of the paste-note-property dialog (<see cref="NotePropertyDlg"/>) that need no
    /// window: how a leaf checkbox starts, how a group follows its children, and which bits are
    /// remembered in the user settings.
    /// </summary>
    public static class NotePropertyRules
    {
        /// <summary>
        /// The starting state of a leaf: the remembered setting is applied only to options the
        /// clipboard can copy onto the target notes; the others start unchecked and disabled.
        /// </summary>
        public static (bool IsChecked, bool IsEnabled) LeafState(NoteProperty property, bool canCopy, NoteProperty remembered)
        {
            return canCopy ? ((remembered & property) != 0, true) : (false, false);
        }

        /// <summary>
        /// The state of a group from its children's: checked when at least one child is checked
        /// (not only when all are), enabled when any child is enabled, and expanded when a
        /// descendant group is expanded or only some of the children are checked, so a partial
        /// selection is visible without opening the node.
        /// </summary>
        public static (bool IsChecked, bool IsEnabled, bool IsExpanded) GroupState(int childCount, int checkedCount, bool anyEnabled, bool anyExpanded)
        {
            var isChecked = checkedCount > 0;
            var isExpanded = anyExpanded || (checkedCount != childCount && checkedCount != 0);
            return (isChecked, anyEnabled, isExpanded);
        }

        /// <summary>
        /// The bit a leaf contributes to the saved setting. An enabled leaf saves its checkbox; a
        /// disabled leaf keeps whatever bit was already stored, so pasting a clipboard that cannot
        /// carry this property does not erase the user's earlier choice for it.
        /// </summary>
        public static int RememberedValue(NoteProperty property, bool isEnabled, bool isChecked, NoteProperty remembered)
        {
            if (isEnabled)
            {
                return isChecked ? (int)property : 0;
            }
            return (remembered & property) != 0 ? (int)property : 0;
        }
    }
}
