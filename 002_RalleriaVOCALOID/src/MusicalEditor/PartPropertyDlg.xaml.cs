/*
 * Lets the user choose which properties of the given parts to take when pasting. It shows one
 * checkbox per property in a tree, with the style properties grouped under a single node. On
 * construction each checkbox gets its enabled and checked state from two sources: whether the
 * clipboard can copy that property for the target parts, and the paste-property bits stored in the
 * user setting. Each checkbox click updates the matching item's selection and re-evaluates the OK
 * button. On OK, the selected values are summed into PartProperty for the caller, and a separate
 * sum is written back to the user setting.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class PartPropertyDlg : ModalDialogBase
    {
        /// <summary>
        /// Parts handed in by the caller; the clipboard is asked, property by property, whether it
        /// can copy that property for these parts.
        /// </summary>
        private readonly List<WIVSMPart> targetParts;

        /// <summary>
        /// Registered without metadata, so it stays false until UpdateOKButton first runs; as a
        /// dependency property its changes reach bindings.
        /// </summary>
        public static readonly DependencyProperty OkButtonEnabledProperty = DependencyProperty.Register(
            nameof(OkButtonEnabled),
            typeof(Boolean),
            typeof(PartPropertyDlg)
            );
        public Boolean OkButtonEnabled
        {
            get { return (Boolean)GetValue(OkButtonEnabledProperty); }
            set { SetValue(OkButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Result for the caller; it is assigned only when OK is clicked and otherwise keeps its
        /// default of zero.
        /// </summary>
        public PartProperty PartProperty { get; private set; }

        /// <summary>
        /// Holds top-level items only; the style group keeps its own child items, so loops over
        /// this list reach the style properties only through that group.
        /// </summary>
        private List<PropertyItem<PartProperty>> propertyItems = new List<PropertyItem<PartProperty>>();

        public PartPropertyDlg(List<WIVSMPart> parts)
        {
            // Must run first because InitializePropertyItems wires items to the named checkboxes.
            // targetParts must also be set before that call, since the checkbox update queries the
            // clipboard with it.
            this.InitializeComponent();

            this.targetParts = parts;

            this.InitializePropertyItems();

            this.UpdateOKButton();
        }

        /// <summary>
        /// Setting DialogResult closes the dialog, but the rest of this handler still runs, so
        /// PartProperty and the stored setting are still written.
        /// </summary>
        private void OnOkButtonClick(Object sender, RoutedEventArgs e)
        {
            // 再生開始位置を再計算させないようにするため、
            // 選択状態をユーザー設定に登録する前にダイアログを終了する
            DialogResult = true;

            this.PartProperty = 0;
            foreach (PropertyItem<PartProperty> item in propertyItems)
            {
                this.PartProperty += item.Value();
            }

            // Built separately from PartProperty because disabled checkboxes keep the bit already
            // stored in the user setting. A property the clipboard can't copy right now therefore
            // doesn't lose the user's earlier choice.
            PartProperty userProperties = 0;
            foreach (PropertyItem<PartProperty> item in propertyItems)
            {
                userProperties += UserSettingValue(item);
            }
            UserSettings.Instance.RegisterPastePartProperty(userProperties);
        }

        private void OnCancelButtonClick(Object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnClickCheckbox(Object sender, RoutedEventArgs e)
        {
            foreach (PropertyItem<PartProperty> item in this.propertyItems)
            {
                // Find matches sender against this item; the loop stops at the first non-null
                // match that has a checkbox.
                PropertyItem<PartProperty> foundItem = item.Find(sender);
                if (foundItem != null)
                {
                    CheckBox checkbox = foundItem.Checkbox;
                    if (checkbox is not null)
                    {
                        // An indeterminate (null) IsChecked counts as unchecked.
                        foundItem.IsSelected = checkbox.IsChecked.GetValueOrDefault();
                        break;
                    }
                }
            }

            // Runs even when no item matched, so the OK state reflects the selection after every
            // click.
            this.UpdateOKButton();
        }

        // TreeViewItem下部をクリックしたときに、スクロールしないようにするためのマジックコード
        private void OnSelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Handles only the property tree's own selection changes; the new item is deselected
            // at once, so no item stays selected.
            if (this.xPartPropertyTreeView.Equals(sender))
            {
                TreeViewItem item = e.NewValue as TreeViewItem;
                if (item is not null)
                {
                    item.IsSelected = false;
                }
            }
        }

        private void InitializePropertyItems()
        {
            // Children of the style group; UpdatePropertyCheckbox recurses into them and derives
            // the group checkbox from their states.
            var styleChildren = new List<PropertyItem<PartProperty>>()
            {
                new PropertyItem<PartProperty>(this.xStylePresetCheck, PartProperty.Style),
                new PropertyItem<PartProperty>(this.xRobotVoiceCheck, PartProperty.RobotVoice),
                new PropertyItem<PartProperty>(this.xBreathCheck, PartProperty.Breath),
                new PropertyItem<PartProperty>(this.xTakeCheck, PartProperty.Take),
                new PropertyItem<PartProperty>(this.xSingingSkillCheck, PartProperty.SingingSkill),
                new PropertyItem<PartProperty>(this.xVoiceColorCheck ,PartProperty.VoiceColor),
                new PropertyItem<PartProperty>(this.xAudioEffectCheck, PartProperty.AudioEffect),
            };

            this.propertyItems = new List<PropertyItem<PartProperty>>()
            {
                new PropertyItem<PartProperty>(this.xNoteCheck, PartProperty.Note),
                new PropertyItem<PartProperty>(this.xVoiceBankCheck, PartProperty.VoiceBank),
                new PropertyItem<PartProperty>(this.xStyleCheck, this.xStyleNode, styleChildren),
                new PropertyItem<PartProperty>(this.xVoiceChangerCheck ,PartProperty.VoiceChanger),
                new PropertyItem<PartProperty>(this.xPitchShiftCheck, PartProperty.PitchShift),
                new PropertyItem<PartProperty>(this.xReverseCheck, PartProperty.Reverse),
            };

            // Sets each checkbox's enabled and checked state from the clipboard and the stored
            // setting; the returned tuple is ignored at this level.
            foreach (PropertyItem<PartProperty> item in this.propertyItems)
            {
                this.UpdatePropertyCheckbox(item);
            }
            // Expands the style group regardless of what the recursive update decided for it.
            this.xStyleNode.IsExpanded = true;
        }

        // 戻り値：
        // - チェック状態
        // - 押下可能かどうか
        // - 子アイテムでチェック状態が真偽値混在しているかどうか
        private (Boolean, Boolean, Boolean) UpdatePropertyCheckbox(PropertyItem<PartProperty> item)
        {
            CheckBox checkbox = item.Checkbox;
            // Without a checkbox or a WIVSMClipboard, the item reports unchecked, disabled and not
            // mixed, and the control is left untouched.
            if ((checkbox is null) || (App.Shared?.Document?.Sequence?.Clipboard is not WIVSMClipboard clipboard))
            {
                return (false, false, false);
            }
            // Stored paste-property bits; a copyable leaf is checked when its bit is set here.
            PartProperty userProperties = (PartProperty)UserSettings.Instance.PastePartProperty;

            // Group item: its state comes from its children rather than from the clipboard.
            if (item.Children is List<PropertyItem<PartProperty>> children)
            {
                TreeViewItem? node = item.TreeViewItem;
                if (node is null)
                {
                    return (false, false, false);
                }

                Boolean isChecked = false;
                Boolean isEnabled = false;
                Boolean isMixed = false;
                Int32 checkedCount = 0;
                foreach (PropertyItem<PartProperty> child in children)
                {
                    (Boolean childIsChecked, Boolean childIsEnabled, Boolean childIsMixed) = this.UpdatePropertyCheckbox(child);
                    // The parent becomes checked if any child is checked, and enabled if any child
                    // is enabled.
                    if (childIsChecked)
                    {
                        isChecked = childIsChecked;
                        checkedCount++;
                    }
                    if (childIsEnabled)
                    {
                        isEnabled = childIsEnabled;
                    }
                    if (childIsMixed)
                    {
                        isMixed = childIsMixed;
                    }
                }
                checkbox.IsChecked = isChecked;
                checkbox.IsEnabled = isEnabled;
                // && binds tighter than ||, so the node expands when a child reports mixed or when
                // only some children are checked. Example: 3 of 7 style children checked gives
                // checkedCount 3, which is neither 0 nor 7, so the node expands.
                if (isMixed || (checkedCount != children.Count) && (checkedCount != 0))
                {
                    node.IsExpanded = true;
                }
                // The third value is the node's expansion state, so a group that was already
                // expanded also reports itself as mixed to its caller.
                return (isChecked, isEnabled, node.IsExpanded);
            }

            if (clipboard.CanCopyPartProperty(this.targetParts, item.Property))
            {
                // 子コントロールがない場合のみ判定する。
                // 子コントロールがある場合、それぞれパラメータに対してSet/Unsetをするため、
                // それぞれの項目がクリップボードに保存できる状態か判定して、実行可能を判定する
                checkbox.IsChecked = (userProperties & item.Property) != 0;
                checkbox.IsEnabled = true;
            }
            else
            {
                // クリップボードに無ければ無効化
                checkbox.IsChecked = false;
                checkbox.IsEnabled = false;
            }

            // Reports the state just set; for a leaf the mixed flag is false.
            return (checkbox.IsChecked.GetValueOrDefault(), checkbox.IsEnabled, false);
        }

        private void UpdateOKButton()
        {
            // OK is enabled as soon as one top-level item has a non-zero Value(); with every item
            // at zero it is disabled.
            Boolean hasFlag = false;
            foreach (PropertyItem<PartProperty> item in this.propertyItems)
            {
                if (item.Value() != 0)
                {
                    hasFlag = true;
                    break;
                }
            }
            this.OkButtonEnabled = hasFlag;
        }

        /// <summary>
        /// Returns the bits to store in the user setting for item. Group items sum their children
        /// recursively, and an item without a checkbox gives 0.
        /// </summary>
        private static Int32 UserSettingValue(PropertyItem<PartProperty> item)
        {
            Int32 value = 0;

            if (item.Children is List<PropertyItem<PartProperty>> children)
            {
                foreach (PropertyItem<PartProperty> child in children)
                {
                    value += UserSettingValue(child);
                }
                return value;
            }

            if (item.Checkbox is CheckBox checkbox)
            {
                PartProperty userProperties = (PartProperty)UserSettings.Instance.PastePartProperty;
                if (checkbox.IsEnabled)
                {
                    // Enabled: the user's current choice wins.
                    value = item.Value();
                }
                else
                {
                    // Disabled: keep the stored bit. Example: if Breath was stored as on but the
                    // clipboard cannot copy Breath for these parts, the unchecked, disabled box
                    // still writes Breath back.
                    value = ((userProperties & item.Property) != 0) ? (Int32)item.Property : 0;
                }
            }
            return value;
        }
    }
}
