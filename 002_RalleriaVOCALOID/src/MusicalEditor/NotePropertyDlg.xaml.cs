/*
 * Lets the user choose which note properties to paste onto a given list of notes, using a tree of
 * checkboxes wrapped in PropertyItem objects. InitializePropertyItems builds that tree and calls
 * UpdatePropertyCheckbox recursively. That call enables each leaf only when the sequence clipboard
 * can copy its property to the target notes, and seeds its check from the saved PasteNoteProperty
 * setting. Checkbox clicks update the item selection and recompute OkButtonEnabled. OK sums the
 * item values into NoteProperty and saves a merged value back to UserSettings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TW = Ralleria.VOCALOID;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class NotePropertyDlg : ModalDialogBase
    {
        /// <summary>
        /// Registered without metadata, so the value starts as false until UpdateOKButton runs in
        /// the constructor.
        /// </summary>
        public static readonly DependencyProperty OkButtonEnabledProperty =
            DependencyProperty.Register("OkButtonEnabled", typeof(bool), typeof(NotePropertyDlg));

        public bool OkButtonEnabled
        {
            get { return (bool)GetValue(OkButtonEnabledProperty); }
            set { SetValue(OkButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Set only by the OK handler; callers should read it after the dialog returns true.
        /// </summary>
        public NoteProperty NoteProperty { get; private set; }

        private readonly List<WIVSMNote> targetNotes;

        private List<Controls.PropertyItem<NoteProperty>> propertyItems = [];

        public NotePropertyDlg(List<WIVSMNote> notes)
        {
            // Must run before InitializePropertyItems, because the x-prefixed checkboxes and tree
            // nodes it references are created here.
            InitializeComponent();
            targetNotes = notes;
            InitializePropertyItems();
            this.UpdateOKButton();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // Reset before summing so a value from an earlier OK press is not added twice.
            this.NoteProperty = (NoteProperty)0;
            foreach (var item in propertyItems)
            {
                this.NoteProperty += item.Value();
            }

            // Second pass: disabled leaves keep their saved bit here, so a paste onto notes that
            // cannot take a property does not clear the stored preference for it.
            var userSettingValue = (NoteProperty)0;
            foreach (var item in propertyItems)
            {
                userSettingValue += NotePropertyDlg.UserSettingValue(item);
            }
            UserSettings.Instance.RegisterPasteNoteProperty(userSettingValue);
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnClickCheckbox(object sender, RoutedEventArgs e)
        {
            foreach (var item in propertyItems)
            {
                // The first item whose Find matches the sender takes the checkbox state; the loop
                // stops there, and a null IsChecked counts as unchecked.
                var foundTarget = item.Find(sender);
                if (foundTarget is not null)
                {
                    var checkbox = foundTarget.Checkbox;
                    if (checkbox is not null)
                    {
                        foundTarget.IsSelected = checkbox.IsChecked ?? false;
                        break;
                    }
                }
            }

            this.UpdateOKButton();
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Any tree node that becomes selected is deselected at once, so the tree shows no
            // selection highlight.
            if (xNotePropertyTreeView.Equals(sender))
            {
                if (e.NewValue is TreeViewItem item)
                {
                    item.IsSelected = false;
                }
            }
        }

        private void InitializePropertyItems()
        {
            List<Controls.PropertyItem<NoteProperty>> pitch =
            [
                new(xPitchTransitionStartCheck, NoteProperty.PitchTransitionStart),
                new(xPitchFineCheck, NoteProperty.PitchFine),
                new(xPitchTransitionEndCheck, NoteProperty.PitchTransitionEnd),
                new(xPitchDriftStartCheck, NoteProperty.PitchDriftStart),
                new(xPitchScalingOriginCheck, NoteProperty.PitchScalingOrigin),
                new(xPitchDriftEndCheck, NoteProperty.PitchDriftEnd)
            ];

            List<Controls.PropertyItem<NoteProperty>> vibrato =
            [
                new(xAiVibratoAssistCheck, NoteProperty.AiVibratoAssist),
                new(xVibratoRateCheck, NoteProperty.VibratoRate),
                new(xVibratoDepthCheck, NoteProperty.VibratoDepth),
                new(xVibratoDurationCheck, NoteProperty.VibratoDuration),
                new(xVibratoLeadingDepthCheck, NoteProperty.VibratoLeadingDepth),
                new(xVibratoFollowingDepthCheck, NoteProperty.VibratoFollowingDepth)
            ];

            List<Controls.PropertyItem<NoteProperty>> expression =
            [
                new(xExpressionStartCheck, NoteProperty.AmplitudeStart),
                new(xExpressionWholeCheck, NoteProperty.AmplitudeWhole),
                new(xExpressionEndCheck, NoteProperty.AmplitudeEnd)
            ];

            List<Controls.PropertyItem<NoteProperty>> aiParameter =
            [
                new(xPitchCheck, xPitchNode, pitch),
                new(xVibratoCheck, xVibratoNode, vibrato),
                new(xExpressionCheck, xExpressionNode, expression)
            ];

            List<Controls.PropertyItem<NoteProperty>> parameter =
            [
                new(xAttackCheck, NoteProperty.Attack),
                new(xReleaseCheck, NoteProperty.Release)
            ];

            // Top-level items: two leaves plus two group nodes. The AI parameter group nests the
            // pitch, vibrato and expression groups, so the tree is three levels deep.
            propertyItems = [
                new(xLyricsAndPhonemesCheck, NoteProperty.LyricsAndPhonemes),
                new(xAIParameterCheck, xAIParameterNode, aiParameter),
                new(xParameterCheck, xParameterNode, parameter),
                new(xDirectPitchCheck, NoteProperty.DirectPitch)
            ];

            foreach (var item in propertyItems)
            {
                this.UpdatePropertyCheckbox(item);
            }

            // These two groups always open expanded; inner groups open only when
            // UpdatePropertyCheckbox asks for it.
            xAIParameterNode.IsExpanded = true;
            xParameterNode.IsExpanded = true;
        }

        /// <summary>
        /// Returns (checked, enabled, expanded). A group node is checked or enabled when any child
        /// is, and expanded when any child is expanded or its children are partly checked. A
        /// missing checkbox, tree node or clipboard yields (false, false, false) and leaves that
        /// checkbox untouched.
        /// </summary>
        private (bool, bool, bool) UpdatePropertyCheckbox(Controls.PropertyItem<NoteProperty> item)
        {
            var checkbox = item.Checkbox;
            if (checkbox is null) return (false, false, false);

            // Read once per call and used only by the leaf branch.
            var userSetting = (NoteProperty)UserSettings.Instance.PasteNoteProperty;

            var children = item.Children;
            if (children is not null)
            {
                var node = item.TreeViewItem;
                if (node is null) return (false, false, false);

                var isChecked = false;
                var isEnabled = false;
                var isExpanded = false;
                int checkedCount = 0;
                foreach (var child in children)
                {
                    var (childChecked, childEnabled, hasChildDifferenceValue) = this.UpdatePropertyCheckbox(child);
                    if (childChecked)
                    {
                        isChecked = childChecked;
                        checkedCount += 1;
                    }
                    if (childEnabled) isEnabled = childEnabled;
                    if (hasChildDifferenceValue) isExpanded = hasChildDifferenceValue;
                }
                checkbox.IsChecked = isChecked;
                checkbox.IsEnabled = isEnabled;

                // Example: with 1 of 3 expression children checked, checkedCount is 1, which is
                // neither 0 nor 3, so the node opens. It also opens when a nested group reported
                // itself expanded.
                if (isExpanded || (checkedCount != children.Count && checkedCount != 0))
                {
                    node.IsExpanded = true;
                }

                // The node's actual state is returned, so a node already expanded earlier also
                // counts as expanded for its parent.
                return (isChecked, isEnabled, node.IsExpanded);
            }
            else
            {
                var clipboard = App.Shared?.Document?.Sequence?.Clipboard;
                if (clipboard is null) return (false, false, false);

                // A leaf is usable only if the clipboard can copy this property to every note
                // passed in. Its initial check is the matching bit of the saved setting.
                if (clipboard.CanCopyNotePropertyTo(targetNotes, item.Property))
                {
                    checkbox.IsChecked = (userSetting & item.Property) != 0;
                    checkbox.IsEnabled = true;
                }
                else
                {
                    checkbox.IsChecked = false;
                    checkbox.IsEnabled = false;
                }

                // Leaves never ask their parent to expand; expansion starts only from partial
                // checking inside a group.
                return (checkbox.IsChecked ?? false, checkbox.IsEnabled, false);
            }
        }

        private void UpdateOKButton()
        {
            var hasPasteTarget = false;
            foreach (var item in propertyItems)
            {
                // Stops at the first top-level item with a nonzero value; the OK button stays
                // disabled when every value is 0.
                if (item.Value() != 0)
                {
                    hasPasteTarget = true;
                    break;
                }
            }
            OkButtonEnabled = hasPasteTarget;
        }

        /// <summary>
        /// Recurses through groups and adds up the leaf contributions. An enabled leaf contributes
        /// its current Value, while a disabled leaf contributes its saved bit.
        /// </summary>
        private static int UserSettingValue(Controls.PropertyItem<NoteProperty> item)
        {
            var value = 0;
            var children = item.Children;
            if (children is not null)
            {
                foreach (var child in children)
                {
                    value += UserSettingValue(child);
                }
            }
            else
            {
                var checkbox = item.Checkbox;
                if (checkbox is not null)
                {
                    var userSetting = (NoteProperty)UserSettings.Instance.PasteNoteProperty;
                    if (checkbox.IsEnabled)
                    {
                        value = item.Value();
                    }
                    else
                    {
                        // Example: if the saved setting includes VibratoRate but the leaf is
                        // disabled, VibratoRate is still added, so it survives the save.
                        value = (userSetting & item.Property) != 0 ? (int)item.Property : 0;
                    }
                }
            }
            return value;
        }
    }
}
