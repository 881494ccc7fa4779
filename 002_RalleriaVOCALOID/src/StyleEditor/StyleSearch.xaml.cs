/*
 * Filters a list of style presets by search text and by the sub-genre and color tags selected in
 * two list boxes, keeps the list's selection matched to the style of the first selected MIDI part,
 * and applies a picked style to all selected MIDI parts. Filter edits and sort toggles go through
 * ReloadAndUpdateStyleList, which collects the tags, has the view model rebuild its filtered list,
 * and then reselects the current part's style through UpdateStyleListBox.
 * UpdateStyleListBoxSelectedItem raises a flag while it writes the selection, so restoring the
 * selection never applies a style back to the parts. The view model's UpdateViewEvent, subscribed
 * on first load, refreshes the list after undo, redo, selection changes and relevant model
 * changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class StyleSearch : UserControl
    {
        /// <summary>
        /// Null when there is no current application or its main window is not a MainWindow;
        /// UpdateViews then does nothing.
        /// </summary>
        private static MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;
        /// <summary>
        /// Null until DataContext holds a StyleViewModel, which is why most handlers return early
        /// on a null VM.
        /// </summary>
        private StyleViewModel VM => DataContext as StyleViewModel;
        /// <summary>
        /// Null when nothing is selected or the selected item is not a Style, and SetStyleToPart
        /// then stops.
        /// </summary>
        private VSStyle.Style SelectedStyle => xStyleListBox.SelectedItem as VSStyle.Style;

        // アイテム選択イベントバッファ
        // MouseDown で Select すると、ドラッグ操作時には Selection が変化するが
        // MouseUp しなかった場合にも常に MouseUp のイベントが来るので、Style への適用がされなくなるのを防ぐ
        // ダブルクリックの内容に従って、クリックイベントを制御する
        private readonly ClickEventController styleClickEventController = new ClickEventController();

        private bool isTagListBoxSelectionProgramaticallyChanging = false;   // プログラマティックに変更する時にイベント内の処理をスキップするフラグ
        private bool isSearchTextBoxProgramaticallyChanging = false;         // プログラマティックに変更する時にイベント内の処理をスキップするフラグ
        /// <summary>
        /// Set only inside UpdateStyleListBoxSelectedItem, so selection changes made by code skip
        /// both the click bookkeeping and SetStyleToPart.
        /// </summary>
        private bool isStyleListBoxSelectionProgramaticallyChanging = false; // プログラマティックに変更する時にイベント内の処理をスキップするフラグ

        public StyleSearch()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (VM != null)
            {
                // Subscribed only if the DataContext is already a view model at first load; a view
                // model assigned later gets no subscription from here.
                VM.UpdateViewEvent += UpdateView;
            }
            // Detaching after the first run keeps a reloaded control from subscribing UpdateView a
            // second time.
            Loaded -= OnLoaded;
        }

        private void OnCheckedSubGenreToggleButton(object sender, RoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            // The new toggle state is stored before the sort is called; unlike the style toggle,
            // no reload of the style list follows.
            VM.IsCheckedSubGenreToggleButton = true;
            VM.SortSubGenreList();
        }

        private void OnUncheckedSubGenreToggleButton(object sender, RoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            VM.IsCheckedSubGenreToggleButton = false;
            VM.SortSubGenreList();
        }

        private void OnCheckedColorToggleButton(object sender, RoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            VM.IsCheckedColorToggleButton = true;
            VM.SortColorList();
        }

        private void OnUncheckedColorToggleButton(object sender, RoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            VM.IsCheckedColorToggleButton = false;
            VM.SortColorList();
        }

        private void OnCheckedStyleToggleButton(object sender, RoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            // The style toggle re-sorts both preset lists and then reloads, because the filtered
            // list and its selection must be rebuilt from the new order; the toggle state also
            // feeds AddDirtyStyle in UpdateStyleListBox.
            VM.IsCheckedStyleToggleButton = true;
            VM.SortAllStylePresetList();
            VM.SortStyleList();
            ReloadAndUpdateStyleList();
        }

        private void OnUncheckedStyleToggleButton(object sender, RoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            VM.IsCheckedStyleToggleButton = false;
            VM.SortAllStylePresetList();
            VM.SortStyleList();
            ReloadAndUpdateStyleList();
        }

        private void OnSearchTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (isSearchTextBoxProgramaticallyChanging)
                return;

            // Every text change, including each keystroke, rebuilds the filtered list and restores
            // the selection.
            ReloadAndUpdateStyleList();
        }

        private void OnTagListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isTagListBoxSelectionProgramaticallyChanging)
                return;

            ReloadAndUpdateStyleList();
        }

        private void OnStyleListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isStyleListBoxSelectionProgramaticallyChanging)
                return;

            // The index is recorded so that the mouse-up that follows can be checked by the
            // controller before it applies the style again.
            styleClickEventController.AppendSelectEvent(xStyleListBox.SelectedIndex);

            SetStyleToPart();
        }

        private void OnStyleListBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click on the item that is already selected raises no SelectionChanged, so this is
            // the path that applies it again, subject to the controller's check for the current
            // index.
            if (styleClickEventController.ValidClickEvent(xStyleListBox.SelectedIndex))
            {
                SetStyleToPart();
            }
        }

        private void OnStyleListBoxPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            // Preview events tunnel from the list box down to the item, so this clear runs first
            // and the item handler can then set a new target.
            VM.EditTargetStyle = null;
        }

        private void OnStyleListBoxItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (VM != null)
            {
                VM.EditTargetStyle = null;

                var lbi = sender as ListBoxItem;
                if (lbi != null)
                {
                    if (lbi.Content is VSStyle.UserStyle userStyle)
                    {
                        // Only a UserStyle becomes the edit target; a right-click on any other
                        // style leaves the target null.
                        VM.EditTargetStyle = userStyle;
                    }
                }
            }
            // Marking the preview handled keeps the press from reaching the item's own
            // right-button handling, so a right-click does not change the selection and does not
            // apply a style.
            e.Handled = true;
        }

        private void ReloadAndUpdateStyleList()
        {
            if (VM == null)
            {
                return;
            }

            // Empty lists mean no tag filter for that group.
            GetSelectedTagLists(out var selectedSubGenreTags, out var selectedColorTags);

            VM.ReloadStyleListWithFilter(xSearchTextBox.Text, selectedSubGenreTags, selectedColorTags);

            // Reloading replaces the items, so the part's current style has to be selected again
            // afterwards.
            UpdateStyleListBox();
        }

        private void SetStyleToPart()
        {
            var sequence = StyleViewModel.Sequence;
            var vsmSequence = StyleViewModel.VSMSequence;
            var style = SelectedStyle;
            // All three must exist; with no selected style or sequence nothing is applied and the
            // popup stays as it is.
            if (sequence == null || vsmSequence == null || style == null)
            {
                return;
            }

            // ダーティスタイルは Commit を取る必要がなく、Undo/Redo のラインを積まないように処理をスキップする
            if (SelectedStyle is VSStyle.DirtyStyle)
            {
                return;
            }

            using (new Analytics.ScopedEventTrackerGuard(Analytics.ScopedEventTracker.Instance, [Analytics.TrackedEventKind.ChangeStylePreset]))
            {
                using (var transaction = new Transaction(vsmSequence))
                {
                    // The return of SetStyleToSelectedMidiParts is stored as the transaction's
                    // result before the using block disposes it.
                    transaction.Result = sequence.SetStyleToSelectedMidiParts(style);
                }
            }
            // Analytics are sent only when the tracker recorded a ChangeStylePreset event during
            // the guarded block.
            if (Analytics.ScopedEventTracker.Instance.Events(Analytics.TrackedEventKind.ChangeStylePreset).Count > 0)
            {
                // One event per distinct voicebank name: three selected parts on two voicebanks
                // send two events, and parts with no voicebank name are skipped.
                var voicebankNames = vsmSequence.SelectedMidiPartsEnumerator
                    .Select((part) => part.VoiceBank()?.Name)
                    .OfType<string>().ToHashSet();
                foreach (var voicebankName in voicebankNames)
                {
                    Analytics.AnalyticsController.Instance.SendChangeStylePreset(Analytics.AnalyticsEventLocation.PartInspector, voicebankName, style.Name);
                }
            }

            // Reached only after an apply attempt, never on the early returns above.
            xStyleInfoPopup.IsOpen = false;
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, VSM.UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {

            if (typeFlags == UpdateViewTypeFlag.None)
            {
                return;
            }

            // The switch compares the whole flag value, so a combination such as Undone together
            // with SelectionChanged matches no case and falls to the default return.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.Undone:
                case UpdateViewTypeFlag.Redone:
                case UpdateViewTypeFlag.SelectionChanged:
                case UpdateViewTypeFlag.StyleAndSingingSkillChanged:
                case UpdateViewTypeFlag.RefreshMidiPartInspector:
                    UpdateViews();
                    break;

                case UpdateViewTypeFlag.ModelChanged:
                    if (observer != null)
                    {
                        var observerType = observer.ObjectsType;
                        if (observerType == typeof(VSM.WIVSMMidiPart))
                        {
                            var switch_on_type = observer.NotifyType;
                            switch (switch_on_type)
                            {
                                // MIDI part notifications refresh only for preset ID or style name
                                // changes on the first selected part; changes to other parts are
                                // ignored.
                                case VSM.VSMNotifyType.DidUpdateStylePresetID:
                                case VSM.VSMNotifyType.DidUpdateStyleName:
                                    var targetPart = StyleViewModel.FirstSelectedMidiPart;
                                    if (targetPart != null && observer.Objects.Any(obj => (obj is VSM.WIVSMMidiPart part) && part.Equals(targetPart)))
                                    {
                                        UpdateViews();
                                        return;
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }
                        else if (observer.IsMidiEffectType || observerType == typeof(VSM.WIVSMAudioEffect) || observerType == typeof(VSM.WIVSMEffectValue))
                        {
                            // Any notification about MIDI effects, audio effects or effect values
                            // refreshes, whatever its notify type.
                            UpdateViews();
                        }
                    }
                    break;

                default:
                    return;
            }
        }

        public void UpdateViews()
        {
            var mainWindow = MainWindow;
            // The list is reloaded only while the inspector is shown as the MIDI part inspector,
            // so a hidden control does no work.
            if (mainWindow != null && mainWindow.IsInspectorShown && mainWindow.InspectorType == InspectorTypeEnum.MidiPart)
            {
                ReloadAndUpdateStyleList();
            }
        }

        /// <summary>
        /// 現在の StyleId から、StyleListBox のスタイルを選択状態にする
        /// </summary>
        private void UpdateStyleListBox()
        {
            var styleManager = App.StyleManager;
            if (styleManager == null)
            {
                return;
            }

            var part = StyleViewModel.FirstSelectedMidiPart;
            if (part == null)
            {
                return;
            }

            // 合成音源(vsqx)の鳴らない文字をプリセットに設定していた場合、保存して開き直した時にプリセットが未登録状態になる
            // そのため、プリセットリストに無い場合でも現在のプリセットが表示できるようにダーティスタイルを追加する

            var allStyleList = styleManager.AllStyles;
            // With no styles loaded the current selection is left untouched rather than cleared.
            if (allStyleList.Count == 0)
            {
                return;
            }

            VSStyle.Style style = null;
            if (VM != null)
            {
                // A part whose preset ID matches a known style keeps that style unless the part
                // reports a dirty style, in which case a dirty copy is added and selected instead.
                style = allStyleList.FirstOrDefault(style => style.Id == part.StylePresetID);
                if (style != null)
                {
                    if (part.IsDirtyStyle())
                    {
                        style = VM.AddDirtyStyle(style, !VM.IsCheckedStyleToggleButton);
                    }
                }
                else
                {
                    // A preset ID not found in the list yields a dirty style built from the part's
                    // style name, so the name can still be shown selected.
                    style = VM.AddDirtyStyle(part.StyleName, !VM.IsCheckedStyleToggleButton);
                }
            }

            // A null VM leaves style null, and a null ID clears the selection.
            UpdateStyleListBoxSelectedItem(style?.Id);
        }

        private void UpdateStyleListBoxSelectedItem(string styleId)
        {
            isStyleListBoxSelectionProgramaticallyChanging = true;
            // Clearing first means that a style absent from the filtered list ends up with nothing
            // selected; the loop keeps going after a match, so the last matching item wins.
            xStyleListBox.SelectedItem = null;

            foreach (object item in xStyleListBox.Items)
            {
                if (item is VSStyle.Style style && style.Id == styleId)
                {
                    xStyleListBox.SelectedItem = style;
                    xStyleListBox.ScrollToSelectedItem();
                }
            }
            isStyleListBoxSelectionProgramaticallyChanging = false;
        }

        /// <summary>
        /// スタイルリストタグ検索 で選択されたタグリストを取得する
        /// </summary>
        /// <returns>選択しているタグをリストで返す 未選択は空リストを返す</returns>
        private void GetSelectedTagLists(out List<string> selectedSubGenreTags, out List<string> selectedColorTags)
        {
            // Both outs are assigned at once, as C# requires of out parameters before any return.
            selectedSubGenreTags = new List<string>();
            selectedColorTags = new List<string>();

            List<string> _selectedSubGenreTags = new List<string>();
            if (xSubGenreListBox.SelectedItems != null)
            {
                foreach (string tag in xSubGenreListBox.SelectedItems)
                {
                    // Null or empty tags are dropped, so a selection of only such entries acts
                    // like no filter.
                    if (!string.IsNullOrEmpty(tag))
                    {
                        _selectedSubGenreTags.Add(tag);
                    }
                }
            }

            List<string> _selectedColorTags = new List<string>();
            if (xColorListBox.SelectedItems != null)
            {
                foreach (string tag in xColorListBox.SelectedItems)
                {
                    if (!string.IsNullOrEmpty(tag))
                    {
                        _selectedColorTags.Add(tag);
                    }
                }
            }

            selectedSubGenreTags = _selectedSubGenreTags;
            selectedColorTags = _selectedColorTags;
        }

        private void OnStyleInfoButtonClick(object sender, RoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            if (!(sender is Button button)) return;
            if (!(button.DataContext is VSStyle.Style style)) return;

            var index = VM.StyleList.IndexOf(style);
            // The index from VM.StyleList is used to pick the list box item, which relies on both
            // collections having the same order.
            var targetStyle = xStyleListBox.Items[index] as VSStyle.Style;
            var popupStyle = xStyleInfoPopup.style;

            // Pressing the info button of the style already shown closes the popup, so the button
            // toggles it.
            if (targetStyle != null && popupStyle != targetStyle)
            {
                xStyleInfoPopup.style = targetStyle;
                // Closed first, so that a popup already open for another style opens again and
                // Opened reads the new style (setting IsOpen to true again raises nothing).
                xStyleInfoPopup.IsOpen = false;
                xStyleInfoPopup.IsOpen = true;
            }
            else
            {
                xStyleInfoPopup.style = null;
                xStyleInfoPopup.IsOpen = false;
            }

            // Marks the Click routed event handled so it does not bubble further.
            e.Handled = true;
        }

        private void OnStyleListBoxScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Any scroll, including one raised by ScrollToSelectedItem, closes the info popup.
            CloseStyleInfoPopup();
        }

        public void CloseStyleInfoPopup()
        {
            if (xStyleInfoPopup.IsOpen)
            {
                xStyleInfoPopup.IsOpen = false;
            }
        }

        public void ClearSelectedTags()
        {
            // Each assignment that clears an actual selection raises OnTagListBoxSelectionChanged,
            // so this can reload the style list up to twice.
            xSubGenreListBox.SelectedItem = null;
            xColorListBox.SelectedItem = null;
        }
    }
}
