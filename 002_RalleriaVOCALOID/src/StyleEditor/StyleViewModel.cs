/*
 * Backs a WPF style-editing panel. It holds the style presets, the sub-genre and color tag lists,
 * the singing skills and the breath, take and robot-voice selections as bindable dependency
 * properties. It reaches the main window's view model, sequence and first selected MIDI part
 * through static getters that all use null propagation, so any missing link yields null.
 * ConnectUpdateViewModel hooks this instance to MainViewModel's update events, which reload
 * presets and skills and are passed on to views through UpdateViewEvent. Saving builds a mutable
 * style from a name, tags and the first selected part's MIDI and audio effects. It then stores the
 * result as a new style or over an existing user style, and renames the parts that use it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;
using Style = Ralleria.VOCALOID.VSStyle.Style;

namespace Ralleria.VOCALOID.StyleEditor
{
    /// <summary>
    /// Derives from DependencyObject so its properties can be registered as dependency properties
    /// and bound by views; as with any DependencyObject, GetValue and SetValue must run on the
    /// thread that created the instance.
    /// </summary>
    public class StyleViewModel : DependencyObject
    {
        /// <summary>
        /// Set from outside. The switch cases below use it to ask the audio-effect side to refresh
        /// its observer or its target effect manager; it is invoked with ?., so an unset callback
        /// is skipped.
        /// </summary>
        public AudioEffect.UpdateAudioEffectCallback UpdateAudioEffect { get; set; }
        /// <summary>
        /// Taken from the MainViewModel in ConnectUpdateViewModel, so it stays null until that
        /// call.
        /// </summary>
        public UpdateViewModelCallback UpdateViewModel { get; set; }


        #region 依存関係プロパティ

        /// <summary>
        /// Each property below is registered with a default value in its metadata. The setters are
        /// private, so views only read these values while this class replaces or edits the
        /// collections.
        /// </summary>
        private static readonly DependencyProperty StyleListProperty =
            DependencyProperty.Register(nameof(StyleList), typeof(ObservableCollection<Style>), typeof(StyleViewModel), new PropertyMetadata(new ObservableCollection<Style>()));

        private static readonly DependencyProperty SubGenreListProperty =
            DependencyProperty.Register(nameof(SubGenreList), typeof(ObservableCollection<string>), typeof(StyleViewModel), new PropertyMetadata(new ObservableCollection<string>()));

        private static readonly DependencyProperty ColorListProperty =
            DependencyProperty.Register(nameof(ColorList), typeof(ObservableCollection<string>), typeof(StyleViewModel), new PropertyMetadata(new ObservableCollection<string>()));

        private static readonly DependencyProperty SingingSkillListProperty =
            DependencyProperty.Register(nameof(SingingSkillList), typeof(List<SingingSkill>), typeof(StyleViewModel), new PropertyMetadata(new List<SingingSkill>()));

        private static readonly DependencyProperty SelectedRobotVoiceProperty =
            DependencyProperty.Register(nameof(SelectedRobotVoice), typeof(Ralleria.VOCALOID.VSM.VSMRobotVoiceMode), typeof(StyleViewModel), new PropertyMetadata(Ralleria.VOCALOID.VSM.VSMRobotVoiceMode.Normal));

        private static readonly DependencyProperty BreathsProperty =
            DependencyProperty.Register(nameof(Breaths), typeof(ObservableCollection<BreathComboBoxItem>), typeof(StyleViewModel), new PropertyMetadata(new ObservableCollection<BreathComboBoxItem>()));

        /// <summary>
        /// Registered without metadata, so SelectedBreath is null until UpdateSelectedBreath finds
        /// a matching item.
        /// </summary>
        private static readonly DependencyProperty SelectedBreathProperty =
            DependencyProperty.Register(nameof(SelectedBreath), typeof(BreathComboBoxItem), typeof(StyleViewModel));

        private static readonly DependencyProperty BreathExhalationProperty =
            DependencyProperty.Register(nameof(BreathExhalation), typeof(int), typeof(StyleViewModel), new PropertyMetadata(0));

        private static readonly DependencyProperty TakesProperty =
            DependencyProperty.Register(nameof(Takes), typeof(ObservableCollection<TakeComboBoxItem>), typeof(StyleViewModel), new PropertyMetadata(new ObservableCollection<TakeComboBoxItem>()));

        /// <summary>
        /// Registered without metadata like SelectedBreath, so SelectedTake is null until
        /// UpdateSelectedTake finds a matching lane.
        /// </summary>
        private static readonly DependencyProperty SelectedTakeProperty =
            DependencyProperty.Register(nameof(SelectedTake), typeof(TakeComboBoxItem), typeof(StyleViewModel));


        #region クロスウィンドウバインド用の静的プロパティ

        // WIApplication、WISequence、WIMidiPart、WIEffectManagerの静的プロパティです。
        private static MainWindow MainWindow
        {
            // Each getter in this chain uses ?. and as-casts. A missing application, a main window
            // of another type or a DataContext that is not a MainViewModel gives null instead of
            // throwing, so callers must check for null.
            get => Application.Current?.MainWindow as MainWindow;
        }
        private static MainViewModel MainVM
        {
            get => MainWindow?.DataContext as MainViewModel;
        }
        public static Sequence Sequence
        {
            get => MainVM?.Sequence;
        }
        public static WIVSMSequence VSMSequence
        {
            get => MainVM?.VSMSequence;
        }
        /// <summary>
        /// Effects, breath, take and robot-voice state are read from this part only, even when
        /// several parts are selected.
        /// </summary>
        public static WIVSMMidiPart FirstSelectedMidiPart
        {
            get => VSMSequence?.FirstSelectedMidiPart;
        }
        public static WIVSMEffectManager EffectManagerInActivePart
        {
            get => FirstSelectedMidiPart?.EffectManager;
        }

        // WIStyleの静的プロパティです。
        private static StyleDivision StyleDivision
        {
            // Walks named controls of the main window's right-zone inspector and is null if any of
            // them does not exist yet.
            get => MainWindow?.xRightZone?.xMidiPartInspector?.xStyleDiv;
        }
        public UserStyle EditTargetStyle { get; set; }
        public ObservableCollection<Style> StyleList
        {
            get => (ObservableCollection<Style>)GetValue(StyleListProperty);
            private set => SetValue(StyleListProperty, value);
        }
        public ObservableCollection<string> SubGenreList
        {
            get => (ObservableCollection<string>)GetValue(SubGenreListProperty);
            private set => SetValue(SubGenreListProperty, value);
        }
        public ObservableCollection<string> ColorList
        {
            get => (ObservableCollection<string>)GetValue(ColorListProperty);
            private set => SetValue(ColorListProperty, value);
        }
        /// <summary>
        /// A plain list rather than a dependency property. It holds the full unfiltered preset set
        /// that ReloadStyleListWithFilter filters into StyleList and that GetStyle searches by id.
        /// </summary>
        public List<Style> AllStylePresetList { get; private set; } = new List<Style>();
        public List<SingingSkill> SingingSkillList
        {
            get => (List<SingingSkill>)GetValue(SingingSkillListProperty);
            private set => SetValue(SingingSkillListProperty, value);
        }
        /// <summary>
        /// Set in this class only by UpdateSelectedRobotVoice.
        /// </summary>
        public VSM.VSMRobotVoiceMode SelectedRobotVoice
        {
            get => (VSM.VSMRobotVoiceMode)GetValue(SelectedRobotVoiceProperty);
            private set => SetValue(SelectedRobotVoiceProperty, value);
        }
        public ObservableCollection<BreathComboBoxItem> Breaths
        {
            get => (ObservableCollection<BreathComboBoxItem>)GetValue(BreathsProperty);
            private set => SetValue(BreathsProperty, value);
        }
        public BreathComboBoxItem SelectedBreath
        {
            get => (BreathComboBoxItem)GetValue(SelectedBreathProperty);
            private set => SetValue(SelectedBreathProperty, value);
        }
        public int BreathExhalation
        {
            get => (int)GetValue(BreathExhalationProperty);
            private set => SetValue(BreathExhalationProperty, value);
        }
        public ObservableCollection<TakeComboBoxItem> Takes
        {
            get => (ObservableCollection<TakeComboBoxItem>)GetValue(TakesProperty);
            private set => SetValue(TakesProperty, value);
        }
        public TakeComboBoxItem SelectedTake
        {
            get => (TakeComboBoxItem)GetValue(SelectedTakeProperty);
            private set => SetValue(SelectedTakeProperty, value);
        }

        #endregion


        // VSMStyleViewWindowの他コントロールとのデータバインド用の静的プロパティです。
        public static UserStyle SelectedUserStyle
        {
            get
            {
                StyleDivision division = StyleDivision;
                // Returns null unless the style division is shown. The search-panel test rejects
                // only a panel that exists and is hidden; a missing panel passes it and then gives
                // null at the list-box check below.
                if (division == null || !division.IsVisible || division.xStyleSearch?.IsVisible == false)
                    return null;
                VisibleControllableListBox listBox = division.xStyleSearch?.xStyleListBox;
                // Requires exactly one selected item, so a multi-selection gives null; a single
                // selected item that is not a UserStyle also gives null through the as-cast.
                if (listBox == null || listBox.SelectedItems == null || listBox.SelectedItems.Count != 1)
                    return null;
                return listBox.SelectedItem as UserStyle;
            }
        }

        /// <summary>
        /// Each flag picks descending (true) or ascending (false) order for the matching Sort
        /// method. Changing a flag does not re-sort anything; the Sort method must be called
        /// afterwards.
        /// </summary>
        public bool IsCheckedSubGenreToggleButton { get; set; } = false;
        public bool IsCheckedColorToggleButton { get; set; } = false;
        public bool IsCheckedStyleToggleButton { get; set; } = false;

        #endregion


        #region クロスウィンドウバインド用のメンバ変数

        /// <summary>
        /// Static, so every StyleViewModel and every window that binds to these commands shares the
        /// same instances.
        /// </summary>
        public static DelegateCommand EditStylePresetCommand { get; private set; }
            = new EditStylePresetCommand();
        public static DelegateCommand DeleteStylePresetCommand { get; private set; }
            = new DeleteStylePresetCommand();
        public static DelegateCommand SaveStylePresetCommand { get; private set; }
            = new SaveStylePresetCommand();

        #endregion


        #region public なメソッド

        /// <summary>
        /// Raised for selection changes, style and skill changes, observer notifications and
        /// DoUpdateView calls; views subscribe to it to refresh themselves.
        /// </summary>
        public event UpdateViewCallback UpdateViewEvent;

        public StyleViewModel()
        {
        }

        /// <summary>
        /// Must be called once a MainViewModel exists; until then no update kinds reach this
        /// instance and nothing is loaded. A null argument is ignored.
        /// </summary>
        public void ConnectUpdateViewModel(MainViewModel mainvm)
        {
            if (mainvm is null)
                return;
            // MainViewModelからUpdateViewModelを取り出して、StyleViewModelに渡す
            UpdateViewModel = mainvm.UpdateViewModel;

            // mainvmにイベントを登録
            mainvm.UpdateViewModelEvent += UpdateViewModelChanged;
        }

        /// <summary>
        /// Dispatches MainViewModel's update kinds and ignores kinds not listed. No case reads the
        /// addition argument.
        /// </summary>
        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            switch (kind)
            {
                case UpdateViewModelKind.InitializeViewModel:
                    ReloadStyleAndSingingSkill();
                    break;

                case UpdateViewModelKind.UpdateObserverChanged:
                    // Observerを再設定する
                    WIVSMUpdateObserver observer = App.Shared?.Document?.Sequence?.UpdateObserver;
                    if (observer == null)
                        break;
                    observer.Notified += OnUpdateObserverNotified;
                    UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UpdateObserver, null);
                    break;

                case UpdateViewModelKind.ClosingSequence:
                    // Clears the tag filters selected in the style search panel while the sequence
                    // closes.
                    StyleDivision?.xStyleSearch?.ClearSelectedTags();

                    // AudioEffectControllerで一番アクティブなエフェクトを取得する
                    UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UITargetEffectManager, null);
                    break;

                case UpdateViewModelKind.SelectionStateChanged:
                    // The audio-effect target is refreshed only when the selection contains a
                    // part; the view notification below fires in either case.
                    if (Sequence?.SelectionState?.HasPart == true)
                    {
                        // AudioEffectControllerで一番アクティブなエフェクトを取得する
                        UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UITargetEffectManager, FirstSelectedMidiPart?.EffectManager);
                    }
                    // The views show the first selected part, so they follow every selection change.
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SelectionChanged, null, null);
                    break;

                case UpdateViewModelKind.StyleAndSingingSkillChanged:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.StyleAndSingingSkillChanged, null, null);
                    break;
            }
        }

        /// <summary>
        /// Passes the sequence observer's notifications on to views with the ModelChanged flag and
        /// the original event arguments.
        /// </summary>
        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs e)
        {
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, e, null);
        }

        /// <summary>
        /// Presets and tags are loaded first, then singing skills; the skill reload still runs when
        /// the preset reload returns early.
        /// </summary>
        public void ReloadStyleAndSingingSkill()
        {
            ReloadAllStyleListAndTagList();
            ReloadSingingSkillList();
        }

        private void ReloadAllStyleListAndTagList()
        {
            // With no style manager or no styles, it returns before touching any list, so the
            // previous presets and tags stay as they were.
            StyleManager styleManager = App.StyleManager;
            if (styleManager == null)
                return;
            List<Style> allStyleList = styleManager.AllStyles;
            if (allStyleList.Count == 0)
                return;
            // SortAllStylePresetList re-orders this by Name right after. OrderBy is stable, so the
            // order from SortStyle survives only among presets with equal names.
            allStyleList = StyleManager.SortStyle(allStyleList, true);

            AllStylePresetList.Clear();
            AllStylePresetList.AddRange(allStyleList);

            SortAllStylePresetList();

            // The tag lists are built from the presets just loaded, so this must come after
            // AllStylePresetList is filled.
            List<string> subGenreList = GetSortedAllSubGenreTagList();
            if (subGenreList == null)
                return;
            SubGenreList.Clear();
            for (int index = 0; index < subGenreList.Count; index++)
                SubGenreList.Add(subGenreList[index]);
            // Replaces the helper's ordinal, case-insensitive order with the default culture-aware
            // order in the toggle's direction. The new collection is assigned, so bound views see
            // a property change rather than only the edits above.
            SortSubGenreList();

            List<string> colorList = GetSortedAllColorTagList();
            if (colorList == null)
                return;
            ColorList.Clear();
            for (int index = 0; index < colorList.Count; index++)
                ColorList.Add(colorList[index]);
            SortColorList();
        }

        public void SortSubGenreList()
        {
            // Builds and assigns a new collection. For example, with the toggle off, rock, Pop,
            // jazz becomes jazz, Pop, rock under the default culture-aware string comparer.
            SubGenreList = IsCheckedSubGenreToggleButton
                ? new ObservableCollection<string>(SubGenreList.OrderByDescending(n => n))
                : new ObservableCollection<string>(SubGenreList.OrderBy(n => n));
        }

        public void SortColorList()
        {
            ColorList = IsCheckedColorToggleButton
                ? new ObservableCollection<string>(ColorList.OrderByDescending(n => n))
                : new ObservableCollection<string>(ColorList.OrderBy(n => n));
        }

        public void SortAllStylePresetList()
        {
            // Orders by Name only. The sorted list replaces the old object, so code holding the
            // earlier list reference keeps the old order.
            AllStylePresetList = IsCheckedStyleToggleButton
                ? new List<Style>(AllStylePresetList.OrderByDescending(n => n.Name))
                : new List<Style>(AllStylePresetList.OrderBy(n => n.Name));
        }

        public void SortStyleList()
        {
            // Sorts the list currently shown by name, in the toggle's direction; this list may be
            // filtered and may hold inserted dirty entries. The result is then published as a new
            // collection.
            var sortedStyleList = IsCheckedStyleToggleButton
                ? new List<Style>(StyleList.OrderByDescending(style => style is DirtyStyle ds ? ds.Name : style.Name))
                : new List<Style>(StyleList.OrderBy(style => style is DirtyStyle ds ? ds.Name : style.Name));
            StyleList = new ObservableCollection<Style>(sortedStyleList);
        }

        /// <summary>
        /// Lets other code raise UpdateViewEvent with its own sender and flags; nothing happens
        /// when no view is subscribed.
        /// </summary>
        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);
        }

        public void ReloadStyleListWithFilter(string searchWord, List<string> subGenreTags, List<string> colorTags)
        {
            // Filtering always starts from the full preset list, so a reload drops any dirty
            // entries added to StyleList. The cleared collection is then replaced by a new one
            // that holds the filter result.
            StyleList.Clear();
            List<Style> searchedStyleList = StyleManager.FilteredStyleList(AllStylePresetList, searchWord, subGenreTags, colorTags);
            StyleList = new ObservableCollection<Style>(searchedStyleList);
        }

        /// <summary>
        /// Shows an unsaved copy of style, named with the dirty suffix, next to its source entry,
        /// and returns that copy; a null style gives null.
        /// </summary>
        public Style AddDirtyStyle(Style style, bool isAscendingSort)
        {
            if (style == null)
                return null;
            List<Style> styleList = StyleList.ToList();
            if (styleList == null)
                return null;
            DirtyStyle dirtyStyle = new DirtyStyle(style)
                { Name = style.Name + Design.UI.Style.dirtyStyleNameSuffix };
            // Example: for a shown list A, B, C and style B at index 1, index is 2 and the list
            // becomes A, B, B+suffix, C. For C at index 2, index 3 equals Count and the copy is
            // appended. With no match, index is -1, so the copy is appended and the whole list is
            // re-sorted with SortStyle.
            int foundIndex = styleList.FindIndex(x => x.Id == style.Id);
            int index = foundIndex < 0 ? -1 : foundIndex + 1;
            if (0 <= index && index < styleList.Count)
            {
                styleList.Insert(index, dirtyStyle);
            }
            else if (index == styleList.Count)
            {
                styleList.Add(dirtyStyle);
            }
            else
            {
                styleList.Add(dirtyStyle);
                styleList = StyleManager.SortStyle(styleList, isAscendingSort);
            }
            // The returned DirtyStyle is the same object that now sits in StyleList, so views can
            // select it by reference.
            StyleList = new ObservableCollection<Style>(styleList);
            return dirtyStyle;
        }

        /// <summary>
        /// Builds a dirty entry from a bare name when there is no source style, and returns null
        /// for a null or empty name. The entry is appended and the list re-sorted by SortStyle, so
        /// its position follows that sort rather than a neighbour.
        /// </summary>
        public Style AddDirtyStyle(string styleName, bool isAscendingSort)
        {
            if (string.IsNullOrEmpty(styleName))
                return null;
            DirtyStyle dirtyStyle = new DirtyStyle(styleName + Design.UI.Style.dirtyStyleNameSuffix);
            StyleList.Add(dirtyStyle);
            StyleList = StyleManager.SortStyle(StyleList, isAscendingSort);
            return dirtyStyle;
        }

        /// <summary>
        /// Searches the full preset list, not the filtered one, for an exact Id match and returns
        /// the first hit. An empty id or no match gives null, and null entries are passed over
        /// through ?.
        /// </summary>
        private Style GetStyle(string id)
        {
            if (AllStylePresetList == null || String.IsNullOrEmpty(id))
                return null;
            Style style = null;
            for (int index = 0; index < AllStylePresetList.Count; index++)
            {
                if (id == AllStylePresetList[index]?.Id)
                {
                    style = AllStylePresetList[index];
                    break;
                }
            }
            return style;
        }

        /// <summary>
        /// Chooses between storing a new user style and replacing the style whose id is passed to
        /// SaveStyle.
        /// </summary>
        public enum SaveType
        {
            SaveAs,
            OverWrite
        }

        /// <summary>
        /// Returns true only when every field and every effect was copied and the store reported
        /// no error (None). Empty tag lists are allowed; null lists and an empty name are not.
        /// </summary>
        public bool SaveStyle(SaveType saveType, string id, string styleName, List<string> subGenres, List<string> colors)
        {
            if (subGenres == null || colors == null)
                return false;
            if (string.IsNullOrEmpty(styleName))
                return false;
            // The style is fully assembled before anything is saved. If a step fails, the partly
            // filled mutable style is dropped and nothing reaches the store.
            MutableStyle newMutableStyle = App.StyleManager?.CreateMutableStyle();
            if (newMutableStyle == null)
                return false;
            if (!SetMutableStyle(newMutableStyle, styleName, subGenres, colors))
                return false;
            // Starts as a failure value so that success depends on Save or Overwrite actually
            // setting None.
            VSStyleError error = VSStyleError.Unknown;
            UserStyle savedStyle;
            switch (saveType)
            {
                case SaveType.SaveAs:
                    // SaveAs ignores the id argument.
                    savedStyle = newMutableStyle.Save(true, ref error);
                    break;

                case SaveType.OverWrite:
                    // Only an existing preset of type User can be overwritten; an id missing from
                    // AllStylePresetList or a style of another type fails before anything is
                    // written.
                    Style editingStyle = GetStyle(id);
                    if (editingStyle == null || editingStyle.Type != VSStyleType.User)
                        return false;
                    savedStyle = newMutableStyle.Overwrite(editingStyle.Id, true, ref error);
                    // Parts that reference the overwritten style still carry its old name, so they
                    // are renamed to the saved name. This runs whenever Overwrite returns a style,
                    // even if error is not None.
                    if (savedStyle != null)
                        UpdateOnlyStyleNameOfPart(savedStyle.Id, savedStyle.Name);
                    break;

                default:
                    return false;
            }
            if (savedStyle == null || error != VSStyleError.None)
                return false;
            return true;
        }

        public void SortStylePresetListReverse()
        {
            // Reverses the full preset list and the shown list without comparing names, so the
            // result is descending only if both were ascending before. The toggle flags are left
            // unchanged.
            AllStylePresetList.Reverse();

            // スタイルの検索結果を逆順にする
            List<Style> reversedList = StyleList.ToList();
            if (reversedList != null)
            {
                reversedList.Reverse();
                StyleList = new ObservableCollection<Style>(reversedList);
            }
        }

        /// <summary>
        /// Collects each distinct non-empty sub-genre across all presets, then sorts them ordinally
        /// ignoring case. Duplicates are found with case-sensitive Contains, so "Rock" and "rock"
        /// are both kept.
        /// </summary>
        private List<string> GetSortedAllSubGenreTagList()
        {
            List<string> subGenreList = new List<string>();
            foreach (Style preset in AllStylePresetList)
            {
                for (UInt64 index = 0; index < preset.NumSubGenre; ++index)
                {
                    string subGenre = preset.SubGenre(index);
                    if (string.IsNullOrEmpty(subGenre))
                        continue;
                    if (subGenreList.Contains(subGenre))
                        continue;
                    subGenreList.Add(subGenre);
                }
            }
            subGenreList.Sort(StringComparer.OrdinalIgnoreCase);
            return subGenreList;
        }

        /// <summary>
        /// Works the same way as the sub-genre collection, but over each preset's color tags.
        /// </summary>
        private List<string> GetSortedAllColorTagList()
        {
            List<string> colorList = new List<string>();
            foreach (Style preset in AllStylePresetList)
            {
                for (UInt64 index = 0; index < preset.NumColor; ++index)
                {
                    string color = preset.Color(index);
                    if (string.IsNullOrEmpty(color))
                        continue;
                    if (colorList.Contains(color))
                        continue;
                    colorList.Add(color);
                }
            }
            colorList.Sort(StringComparer.OrdinalIgnoreCase);
            return colorList;
        }

        /// <summary>
        /// Fills a fresh mutable style in a fixed order: name, sub-genre tags, color tags, then
        /// effects. The first step that fails ends the chain with false.
        /// </summary>
        private static bool SetMutableStyle(MutableStyle mutableStyle, string styleName, List<string> subGenres, List<string> colors)
        {
            if (mutableStyle == null)
                return false;
            if (subGenres == null || colors == null)
                return false;
            if (string.IsNullOrEmpty(styleName))
                return false;
            if (!SetMutableStyleStyleName(mutableStyle, styleName))
                return false;
            if (!SetMutableStyleSubGenreTagByStringList(mutableStyle, subGenres))
                return false;
            if (!SetMutableStyleColorTagByStringList(mutableStyle, colors))
                return false;
            if (!SetMutableStyleEffects(mutableStyle))
                return false;
            return true;
        }

        private static bool SetMutableStyleStyleName(MutableStyle mutableStyle, string name)
        {
            if (mutableStyle == null)
                return false;
            if (string.IsNullOrEmpty(name))
                return false;
            mutableStyle.Name = name;
            return true;
        }

        private static bool SetMutableStyleSubGenreTagByStringList(MutableStyle mutableStyle, List<string> subGenreList)
        {
            if (mutableStyle == null || subGenreList == null)
                return false;
            // Refuses a style that already has sub-genres, so tags are written only into an empty
            // style and never merged. An empty input list succeeds without adding anything; a null
            // or empty entry fails.
            if (0 < mutableStyle.NumSubGenre)
                return false;
            for (int index = 0; index < subGenreList.Count; index++)
            {
                if (string.IsNullOrEmpty(subGenreList[index]))
                    return false;
                // A false from AddSubGenre fails the whole save; tags added before it stay in the
                // mutable style, which is then discarded.
                if (!mutableStyle.AddSubGenre(subGenreList[index]))
                    return false;
            }
            return true;
        }

        private static bool SetMutableStyleColorTagByStringList(MutableStyle mutableStyle, List<string> colorTagList)
        {
            if (mutableStyle == null || colorTagList == null)
                return false;
            // Follows the sub-genre rules: the style must have no colors yet, and every entry must
            // be non-empty and accepted by AddColor.
            if (0 < mutableStyle.NumColor)
                return false;
            for (int index = 0; index < colorTagList.Count; index++)
            {
                if (string.IsNullOrEmpty(colorTagList[index]))
                    return false;
                if (!mutableStyle.AddColor(colorTagList[index]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// MIDI effects are copied before audio effects. Both read the first selected part's effect
        /// manager, so saving fails when no part is selected.
        /// </summary>
        private static bool SetMutableStyleEffects(MutableStyle mutableStyle)
        {
            if (!SetMutableStyleMidiEffect(mutableStyle))
                return false;
            if (!SetMutableStyleAudioEffect(mutableStyle))
                return false;
            return true;
        }

        private static bool SetMutableStyleMidiEffect(MutableStyle mutableStyle)
        {
            if (mutableStyle == null)
                return false;
            // Writes only into a style that has no MIDI effects yet.
            if (0 < mutableStyle.NumMidiEffect)
                return false;
            WIVSMEffectManager effectManager = EffectManagerInActivePart;
            if (effectManager == null)
                return false;
            var numEffect = effectManager.NumMidiEffect;
            // Each effect is inserted at the index it has in the part, so the chain order is kept;
            // an effect without an Id fails the save.
            for (UInt64 index = 0; index < numEffect; ++index)
            {
                WIVSMMidiEffect midiEffect = effectManager.GetMidiEffectByIndex(index);
                if (string.IsNullOrEmpty(midiEffect?.Id))
                    return false;
                MutableMidiEffect mutableMidiEffect = mutableStyle.InsertMidiEffect(index, midiEffect.Id);
                if (mutableMidiEffect == null)
                    return false;
                // The Bypass parameter is added before the effect's own values.
                if (!SetBypassToMutableEffect(midiEffect, mutableMidiEffect))
                    return false;
                var numValue = midiEffect.NumValue;
                for (UInt64 i = 0; i < numValue; ++i)
                {
                    WIVSMEffectValue effectValue = midiEffect.GetValueByIndex(i);
                    if (effectValue == null)
                        return false;
                    MutableParameter mutableParameter = mutableMidiEffect.AddParameter(effectValue.Name);
                    if (mutableParameter == null)
                        return false;
                    // Each value is copied as its own type; a type other than Int, Float or String
                    // fails the save.
                    switch (effectValue.Type)
                    {
                        case VSMEffectValueType.Int:
                            mutableParameter.ValueInt = effectValue.RawInt;
                            break;
                        case VSMEffectValueType.Float:
                            mutableParameter.ValueFloat = effectValue.RawFloat;
                            break;
                        case VSMEffectValueType.String:
                            mutableParameter.ValueString = effectValue.RawString;
                            break;
                        default:
                            return false;
                    }
                }
            }
            return true;
        }

        private static bool SetMutableStyleAudioEffect(MutableStyle mutableStyle)
        {
            if (mutableStyle == null)
                return false;
            // Writes only into a style that has no audio effects yet.
            if (0 < mutableStyle.NumAudioEffect)
                return false;
            WIVSMEffectManager effectManager = EffectManagerInActivePart;
            if (effectManager == null)
                return false;
            var numEffect = effectManager.NumAudioEffect;
            // Audio effects are copied in part order like MIDI effects, but their values are
            // converted by SetParameterToMutableAudioEffect instead of copied by type.
            for (UInt64 index = 0; index < numEffect; ++index)
            {
                WIVSMAudioEffect audioEffect = effectManager.GetAudioEffect(index);
                if (string.IsNullOrEmpty(audioEffect?.Id))
                    return false;
                MutableAudioEffect mutableAudioEffect = mutableStyle.InsertAudioEffect(index, audioEffect.Id);
                if (mutableAudioEffect == null)
                    return false;
                if (!SetBypassToMutableEffect(audioEffect, mutableAudioEffect))
                    return false;
                if (!SetParameterToMutableAudioEffect(effectManager, audioEffect, audioEffect.Id, mutableAudioEffect))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Used for both MIDI and audio effects. Stores the bypass state as an integer parameter
        /// named Bypass: 1 when bypassed, 0 otherwise.
        /// </summary>
        private static bool SetBypassToMutableEffect(WIVSMEffect effect, MutableEffect mutableEffect)
        {
            if (effect == null || mutableEffect == null)
                return false;
            MutableParameter bypassParameter = mutableEffect.AddParameter("Bypass");
            if (bypassParameter == null)
                return false;
            if (effect.IsBypassed)
                bypassParameter.ValueInt = 1;
            else
                bypassParameter.ValueInt = 0;
            return true;
        }

        /// <summary>
        /// Converts each audio-effect value from the project's float form to an integer through the
        /// effect block of the part that owns the manager. The conversion is keyed by the effect
        /// guid and the value name, and the result is stored as ValueInt under that name. Each
        /// value must be a named Float, or the save fails.
        /// </summary>
        private static bool SetParameterToMutableAudioEffect(WIVSMEffectManager effectManager, WIVSMAudioEffect audioEffect, string guid, MutableAudioEffect mutableAudioEffect)
        {
            if (effectManager == null || audioEffect == null || mutableAudioEffect == null)
                return false;
            if (string.IsNullOrEmpty(guid))
                return false;
            var numEffect = audioEffect.NumValue;
            for (UInt64 index = 0; index < numEffect; ++index)
            {
                WIVSMEffectValue effectValue = audioEffect.GetValueByIndex(index);
                if (effectValue == null)
                    return false;
                if (effectValue.Type != VSMEffectValueType.Float)
                    return false;
                string nameProject = effectValue.Name;
                if (string.IsNullOrEmpty(nameProject))
                    return false;
                float valueProject = effectValue.RawFloat;
                // The block is looked up again for every value; if the effect engine gives no part
                // block for the manager's parent, the save fails.
                WPartEffectBlock block = App.EffectEngine?.EffectBlockOf(effectManager.Parent) as WPartEffectBlock;
                if (block == null)
                    return false;
                int valuePlain = block.ToPlain(guid, nameProject, valueProject);
                MutableParameter mutableParameter = mutableAudioEffect.AddParameter(nameProject);
                if (mutableParameter == null)
                    return false;
                mutableParameter.ValueInt = valuePlain;
            }
            return true;
        }

        /// <summary>
        /// A missing Lua manager or skill list leaves the current list unchanged. Otherwise the
        /// list is refilled and sorted by Name with ordinal comparison, so "Z" comes before "a".
        /// </summary>
        public void ReloadSingingSkillList()
        {
            List<SingingSkill> skillList = App.LuaManager?.SingingSkillList;
            if (skillList == null)
                return;
            SingingSkillList.Clear();
            SingingSkillList.AddRange(skillList);
            SingingSkillList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));
        }

        public void UpdateSelectedRobotVoice()
        {
            // With no selected part or no robot-voice effect, the previous selection stays.
            WIVSMRobotVoiceEffect robotVoiceEffect = FirstSelectedMidiPart?.RobotVoiceEffect;
            if (robotVoiceEffect == null)
                return;
            SelectedRobotVoice = robotVoiceEffect.RobotVoiceMode;
        }

        public void UpdateSelectedBreath()
        {
            WIVSMMidiPart midiPart = FirstSelectedMidiPart;
            if (midiPart == null)
                return;
            WIVSMBreathEffect breathEffect = midiPart.BreathEffect;
            if (breathEffect == null)
                return;
            // AI parts are matched on breath mode alone, other parts on mode and type together.
            // The first matching item in Breaths wins; with no match, SelectedBreath keeps its
            // previous value.
            BreathComboBoxItem breathComboBoxItem = midiPart.IsAi
                ? Breaths.FirstOrDefault(item => item.Mode == breathEffect.BreathMode)
                : Breaths.FirstOrDefault(item => item.Mode == breathEffect.BreathMode && item.Type == breathEffect.BreathType);
            if (breathComboBoxItem != null)
                SelectedBreath = breathComboBoxItem;
        }

        public void UpdateSelectedTake()
        {
            WIVSMTakeEffect takeEffect = FirstSelectedMidiPart?.TakeEffect;
            if (takeEffect == null)
                return;
            // Matches a take item by lane; with no match, or with no part or take effect, the
            // previous selection stays.
            TakeComboBoxItem takeComboBoxItem = Takes.FirstOrDefault(item => item.Lane == takeEffect.Lane);
            if (takeComboBoxItem != null)
                SelectedTake = takeComboBoxItem;
        }

        /// <summary>
        /// Renames every MIDI part whose StylePresetID equals the given id and skips parts that
        /// already carry the name; an empty id or name, or no sequence, does nothing.
        /// </summary>
        public static void UpdateOnlyStyleNameOfPart(string stylePresetId, string styleName)
        {
            if (String.IsNullOrEmpty(stylePresetId) || String.IsNullOrEmpty(styleName))
                return;
            WIVSMSequence sequence = VSMSequence;
            if (sequence == null)
                return;
            var parts = sequence.MidiParts;
            foreach (var part in parts)
            {
                if (part.StylePresetID != stylePresetId)
                    continue;
                if (part.StyleName == styleName)
                    continue;
                part.SetStyleName(styleName);
            }
            // Commit runs only when the sequence reports staged edits, so an overwrite that
            // renamed no part leaves the sequence untouched.
            if (sequence.IsStaged)
                sequence.Commit(false);
        }

        #endregion
    }
}
