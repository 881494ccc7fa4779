/*
 * Implements a WPF dialog that names a media clip and tags it by type and genre, and for MIDI
 * parts also sets a key and a tempo. It also holds a small modal dialog for typing a new tag name,
 * and a static helper that builds a key insertion list. The constructor wires the events. OnLoaded
 * fills the key combo from MediaBrowser.PopupParameterList, and each time the dialog becomes
 * visible it rebuilds both tag lists from every clip that App.MediaManager returns. On OK the
 * dialog either just closes (EditClip) or saves the part through the MediaViewModel in DataContext
 * (AddFromPart). The shared isShowingDialog flag keeps the deactivation caused by a child dialog
 * or a save from closing this dialog.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSM;
using System.Windows.Input;
using Key = Ralleria.VOCALOID.VMM.Key;

namespace Ralleria.VOCALOID.Media
{
    /// <summary>
    /// [概要] VOCALOIDメディアの編集ダイアログです。
    /// </summary>
    public partial class MediaEditDlg : DialogBase
    {
        /// <summary>
        /// [種別] `MediaEditDlg`のダイアログの種別です。
        /// </summary>
        public enum DialogType
        {
            /// <summary>
            /// [名称] 編集
            /// </summary>
            EditClip,
            /// <summary>
            /// [名称] パートから追加
            /// </summary>
            AddFromPart,
        }

        /// <summary>
        /// [プロパティ] クリップの名前
        /// </summary>
        public string ClipName { get => (string)GetValue(ClipNameProperty); set => SetValue(ClipNameProperty, value); }
        /// <summary>
        /// [プロパティ] テンポ
        /// </summary>
        public int Tempo { get => (int)GetValue(TempoProperty); set => SetValue(TempoProperty, value); }
        /// <summary>
        /// [プロパティ] テンポテキストボックスの可視性
        /// </summary>
        public Visibility TempoVisibility { get => (Visibility)GetValue(TempoVisibilityProperty); set => SetValue(TempoVisibilityProperty, value); }
        /// <summary>
        /// [プロパティ] キー
        /// </summary>
        public Key Key => ((KeyValuePair<Key, string>)xKey.SelectedItem).Key;
        /// <summary>
        /// [プロパティ] キー設定のコンボボックスの可視性
        /// </summary>
        public Visibility KeyVisibility { get => (Visibility)GetValue(KeyVisibilityProperty); set => SetValue(KeyVisibilityProperty, value); }
        /// <summary>
        /// [プロパティ] タイプタグのリスト
        /// </summary>
        private List<string> typeTagList { get; set; } = new List<string>();
        /// <summary>
        /// [プロパティ] ジャンルタグのリスト
        /// </summary>
        private List<string> genreTagList { get; set; } = new List<string>();
        /// <summary>
        /// [プロパティ] サンプルキー
        /// </summary>
        public Key InitKey { get; set; }

        /// <summary>
        /// These are registered without metadata, so their defaults are the type defaults: null for
        /// ClipName, 0 for Tempo, and Visible (the enum's zero value) for both visibility
        /// properties.
        /// </summary>
        private static readonly DependencyProperty ClipNameProperty = DependencyProperty.Register(nameof(ClipName), typeof(string), typeof(MediaEditDlg));
        private static readonly DependencyProperty KeyVisibilityProperty = DependencyProperty.Register(nameof(KeyVisibility), typeof(Visibility), typeof(MediaEditDlg));
        private static readonly DependencyProperty TempoProperty = DependencyProperty.Register(nameof(Tempo), typeof(int), typeof(MediaEditDlg));
        private static readonly DependencyProperty TempoVisibilityProperty = DependencyProperty.Register(nameof(TempoVisibility), typeof(Visibility), typeof(MediaEditDlg));

        /// <summary>
        /// Set once Closing has started, so OnDeactivated does not call Close again on a window
        /// that is already closing.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// True while a child dialog or a part save is running, so the deactivation this causes
        /// does not close the dialog.
        /// </summary>
        private bool isShowingDialog;
        /// <summary>
        /// May be null. OnLoaded then preselects InitKey instead of reading the tempo from the
        /// part.
        /// </summary>
        private WIVSMPart part { get; set; }
        /// <summary>
        /// partType decides which key and tempo controls are visible and which save method runs.
        /// dialogType decides what OK does.
        /// </summary>
        private readonly VMMPartType partType;
        private readonly DialogType dialogType;

        /// <summary>
        /// These accessors read the shared application state on every access. Any link in the chain
        /// can be null, so callers check the result before use.
        /// </summary>
        private static Sequence Sequence => App.Shared?.Document?.Sequence;
        private static WIVSMSequence VSMSequence => Sequence?.VSMSequence;
        /// <summary>
        /// Used only in OnTextBoxLostFocus to look up the element that has focus in the main
        /// window's focus scope.
        /// </summary>
        private static MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;

        /// <summary>
        /// [コンストラクタ] 初期化を行わない新しいインスタンスを初期化します。
        /// </summary>
        private MediaEditDlg()
        {
        }

        /// <summary>
        /// [コンストラクタ] 新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="dataContext">データコンテキスト</param>
        /// <param name="owner">ダイアログが所属しているウィンドウ</param>
        /// <param name="title">ダイアログのキャプション</param>
        /// <param name="part">パート</param>
        /// <param name="partType">パートの種別</param>
        /// <param name="clipName">クリップ名</param>
        /// <param name="dialogType">ダイアログの種別</param>
        public MediaEditDlg(object dataContext, Window owner, string title, WIVSMPart part, VMMPartType partType, string clipName, DialogType dialogType)
        {
            // Must run first so the named controls configured below exist.
            InitializeComponent();

            Icon = Assets.Icon;

            DataContext = dataContext;
            Owner = owner;

            Title = title;
            ClipName = clipName;
            this.part = part;
            this.partType = partType;
            this.dialogType = dialogType;

            // Closing on Deactivated makes the dialog dismiss itself when the user switches to
            // another window, unless a child dialog is open.
            Deactivated += OnDeactivated;
            Closing += OnClosing;

            // These limits only constrain typing. The tempo text becomes a number only when focus
            // leaves the box, in OnTextBoxLostKeyboardFocus.
            xClipNameTextBox.MaxLength = Design.Sequence.maxMediaNameLength;
            xClipTempo.Regex = new Regex(Design.Sequence.tempoTextRegexPattern);
            xClipTempo.MaxLength = Design.Sequence.maxTempoTextLength;
			// These RegexTextBox callbacks pass only the sender. The handlers below check that it
			// is xClipTempo before committing its text to Tempo.
			xClipTempo.LostKeyboardFocusHandler += OnTextBoxLostKeyboardFocus;
			xClipTempo.LostFocusHandler += OnTextBoxLostFocus;
        }

        /// <summary>
        /// [処理] ダイアログがロードされた時の処理を実行します。
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // With no loaded sequence, loading stops here. The key combo then gets no items and
            // the visibility properties keep their defaults.
            if (VSMSequence == null || Sequence == null)
            { return; }

            xClipNameTextBox.Focus();

            // Each popup parameter whose key has a display name in PartKeyDictionary becomes a
            // combo item, and None shows a localized label instead. After None and sCNT an extra
            // Key.None item with the text "Separator" is added. For example, keys None, sCNT, X
            // give the items None, Separator, sCNT, Separator, X.
            var tps = new List<KeyValuePair<Key, string>>();
            var popupParam = MediaBrowser.PopupParameterList;

            foreach(var param in popupParam)
            {
                if(!MediaBrowser.PartKeyDictionary.ContainsKey(param.Key)) { continue; }
                var key = MediaBrowser.PartKeyDictionary[param.Key];
                if(param.Key == Key.None) { key = Properties.Resources.Media_PartKey_None; }
                var kv = new KeyValuePair<Key, string>(param.Key, key);
                tps.Add(kv);

                var k = param.Key;
                if(k == Key.None || k == Key.sCNT)
                { tps.Add(new KeyValuePair<Key, string>(Key.None, "Separator")); }
            }

            xKey.ItemsSource = tps;
            // Index 0 gives Key a value even when InitKey matches no entry below.
            xKey.SelectedIndex = 0;

            // Selecting the whole name lets the first keystroke replace it.
            xClipNameTextBox.Select(0, xClipNameTextBox.Text.Length);

            // With no part, the entry matching InitKey is preselected. The loop stops at the first
            // match, so for Key.None the real None entry wins over the separator that follows it.
            if (part == null)
            {
                foreach(var item in tps)
                {
                    if(item.Key.Equals(InitKey))
                    {
                        xKey.SelectedItem = item;
                        break;
                    }
                }
            }
            else if (VSMSequence != null)
            {
                // With a part, Tempo is the sequence's global tempo when VST global tempo is
                // enabled. Otherwise it is the tempo in effect at the part's start tick, or
                // WIVSMTempo.DefaultValue when none is found.
                Tempo = Sequence.IsVSTGlobalTempoEnabled ? VSMSequence.GlobalTempo : VSMSequence.GetTempo(part.AbsBeginTick, true, false)?.Value ?? WIVSMTempo.DefaultValue;
            }

            // MIDI shows key and tempo. Audio hides them with Hidden, which keeps their layout
            // space. Any other part type leaves both properties unchanged.
            if (partType == VMMPartType.Midi)
            {
                KeyVisibility = Visibility.Visible;
                TempoVisibility = Visibility.Visible;
            }
            else if (partType == VMMPartType.Audio)
            {
                KeyVisibility = Visibility.Hidden;
                TempoVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// [処理] ダイアログが非アクティブ時の処理を実行します。
        /// </summary>
        private void OnDeactivated(object sender, EventArgs e)
        {
            // Closes only when not already closing and no child dialog is open, per the two flags
            // above.
            if (!isClosed && !isShowingDialog)
            {
                Close();
            }
        }

        /// <summary>
        /// [処理] ダイアログがクローズした時の処理を実行します。
        /// </summary>
        private void OnClosing(object? sender, CancelEventArgs _e)
        {
            isClosed = true;
        }

        /// <summary>
        /// ダイアログの可視性が処理された時の処理を実行します。
        /// </summary>
        private void IsVisibleChangedDialog(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every visibility change but acts only when the dialog becomes visible, so
            // the tag lists are rebuilt each time it is shown.
            if (!IsVisible)
            { return; }

            // If the media manager or its clip enumeration is null, the tag lists keep their
            // current contents.
            var mediaList = App.MediaManager?.AllClipEnumerator()?.ToList();
            if (mediaList == null)
            { return; }

            InitializeTagListType(mediaList);
            InitializeTagListGenre(mediaList);
        }

        /// <summary>
        /// [処理] ダイアログのOKボタンがクリックされた時の処理を実行します。
        /// </summary>
        private void OnClickedOK(object sender, RoutedEventArgs e)
        {
            // This covers the case the OK button's enable state does not, such as a click before
            // any text change. An empty name shows a message and leaves the dialog open.
            var clipName = xClipNameTextBox.Text;
            if (string.IsNullOrEmpty(clipName))
            {
                MessageBoxDeliverer.GeneralInformation(this, Properties.Resources.MsgBox_Name_Null);
                return;
            }

            // EditClip only closes with true, and the caller reads the edited values from the
            // dialog. AddFromPart saves first: Success closes, Cancel leaves the dialog open
            // silently, and Error shows a message and stays open.
            switch (dialogType)
            {
                case DialogType.EditClip:
                    {
                        DialogResult = true;
                        break;
                    }
                case DialogType.AddFromPart:
                    {
                        switch (SaveFromPart(clipName))
                        {
                            case CreationResult.Success:
                                {
                                DialogResult = true;
                                break;
                                }
                            case CreationResult.Cancel:
                                {
                                    break;
                                }
                            case CreationResult.Error:
                                {
                                    MessageBoxDeliverer.GeneralError(this, Properties.Resources.MsgBox_Save_Media_Error);
                                    break;
                                }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// [処理] メディアにパートを保存する処理を実行します。
        /// </summary>
        private CreationResult SaveFromPart(string clipName)
        {
            // Without a MediaViewModel as DataContext nothing is saved, and Error is returned.
            if (DataContext is not MediaViewModel mediaViewModel || string.IsNullOrEmpty(clipName))
            { return CreationResult.Error; }

            // The flag stays set for the whole save, so any deactivation during it does not close
            // the dialog. Result starts as Error, so a part whose runtime type does not match
            // partType, or an unsupported part type, ends as Error.
            isShowingDialog = true;
            CreationResult result = CreationResult.Error;

            switch (partType)
            {
                case VMMPartType.Audio:
                    {
                        if (part is not WIVSMAudioPart audioPart)
                        { break; }
                        result = mediaViewModel.SaveAudioPartToMedia(audioPart, clipName, GetSelectedTypeTags(), GetSelectedGenreTags());
                        break;
                    }
                case VMMPartType.Midi:
                    {
                        if (part is not WIVSMMidiPart midiPart)
                        { break; }
                        // Only the MIDI save also receives the selected Key and the Tempo. The
                        // audio save takes only the name and tags.
                        result = mediaViewModel.SaveMidiPartToMedia(midiPart, clipName, GetSelectedTypeTags(), GetSelectedGenreTags(), Key, Tempo);
                        break;
                    }
                default:
                    { break; }
            }
            isShowingDialog = false;
            return result;
        }

        /// <summary>
        /// [処理] 新しいタイプの追加ボタンを押下された時の処理を実行します。
        /// </summary>
        private void OnClickAddTypeTagButton(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the child closes, and the flag spans that time. Only a true
            // result adds the typed tag and selects it.
            var mediaNewTagDlg = new MediaNewTagDlg();
            mediaNewTagDlg.Owner = this;

            isShowingDialog = true;
            var result = mediaNewTagDlg.ShowDialog();
            isShowingDialog = false;

            if(result is true)
            {
                SetNewTagToList(typeTagList, mediaNewTagDlg.NewTagName, TypeTagListBox);
            }
        }

        /// <summary>
        /// [処理] 新しいジャンルの追加ボタンを押下された時の処理を実行します。
        /// </summary>
        private void OnClickAddGenreTagButton(object sender, RoutedEventArgs e)
        {
            // Works the same as the type button, but targets the genre list.
            var mediaNewTagDlg = new MediaNewTagDlg();
            mediaNewTagDlg.Owner = this;

            isShowingDialog = true;
            var result = mediaNewTagDlg.ShowDialog();
            isShowingDialog = false;

            if(result is true)
            {
                SetNewTagToList(genreTagList, mediaNewTagDlg.NewTagName, GenreTagListBox);
            }
        }

        /// <summary>
        /// [処理] リストボックスに対して、タグリストを元にした選択状態にします。
        /// </summary>
        public void SelectTypes(List<string> types)
        {
            // Null does nothing. Each name goes through SetNewTagToList, which adds it and selects
            // it in the type list box.
            if (types == null)
            {  return; }

            foreach (var type in types)
            {
                SetNewTagToList(typeTagList, type, TypeTagListBox);
            }
        }

        /// <summary>
        /// [処理] リストボックスに対して、タグリストを元にした選択状態にします。
        /// </summary>
        public void SelectGenres(List<string> genres)
        {
            // Works the same as SelectTypes, for the genre list and list box.
            if (genres == null)
            {  return; }

            foreach (var genre in genres)
            {
                SetNewTagToList(genreTagList, genre, GenreTagListBox);
            }
        }

        /// <summary>
        /// [処理] 選択状態のタイプタグのリストを取得します。
        /// </summary>
        /// <returns>選択状態のタイプタグのリスト</returns>
        public List<string> GetSelectedTypeTags()
        {
            // A missing list box gives an empty list. If any selected item is null or empty, the
            // whole selection is dropped and an empty list is returned, not a partial one.
            if (TypeTagListBox?.SelectedItems == null)
            { return new(); }

            var selectedTypeTags = new List<string>();
            foreach (string? type in TypeTagListBox.SelectedItems)
            {
                if (string.IsNullOrEmpty(type))
                { return new(); }

                selectedTypeTags.Add(type);
            }
            return selectedTypeTags;
        }

        /// <summary>
        /// [処理] 選択状態のジャンルタグのリストを取得します。
        /// </summary>
        /// <returns>選択状態のジャンルタグのリスト</returns>
        public List<string> GetSelectedGenreTags()
        {
            // Works the same as GetSelectedTypeTags, for genres.
            if (GenreTagListBox?.SelectedItems == null)
            { return new(); }

            var selectedGenreTags = new List<string>();
            foreach (string? genre in GenreTagListBox.SelectedItems)
            {
                if (string.IsNullOrEmpty(genre))
                { return new(); }

                selectedGenreTags.Add(genre);
            }
            return selectedGenreTags;
        }

        /// <summary>
        /// [処理] タイプタグのリストを初期化します。
        /// </summary>
        private void InitializeTagListType(List<Clip> clipList)
        {
            // A null result from the builder leaves the previous list and list box untouched.
            var types = CreateTypeTagList(clipList);
            if (types == null)
            { return; }

            // The same list instance is refilled, so the list box and SetNewTagToList keep sharing
            // it. Refresh is needed because List<string> raises no change notifications.
            typeTagList.Clear();
            typeTagList.AddRange(types);

            TypeTagListBox.ItemsSource = typeTagList;
            TypeTagListBox.Items.Refresh();
        }

        /// <summary>
        /// [処理] ジャンルタグのリストを初期化します。
        /// </summary>
        private void InitializeTagListGenre(List<Clip> clipList)
        {
            // Same as the type list: a null result keeps the old contents, and the shared instance
            // is refilled and refreshed.
            var genres = CreateGenreTagList(clipList);
            if (genres == null)
            { return; }

            genreTagList.Clear();
            genreTagList.AddRange(genres);

            GenreTagListBox.ItemsSource = genreTagList;
            GenreTagListBox.Items.Refresh();
        }

        /// <summary>
        /// [処理] タイプタグのリストを作成します。
        /// </summary>
        private static List<string>? CreateTypeTagList(List<Clip> clipList)
        {
            // Collects distinct type tags across all clips. Any null clip, null filter or empty
            // tag aborts the whole build with null. The duplicate check is case-sensitive, and the
            // sort ignores case. For example, clips with types ["b","A"] and ["A"] give ["A","b"].
            if (clipList == null)
            { return default; }

            var tagList = new List<string>();
            foreach (Clip clip in clipList)
            {
                if (clip?.Filter == null)
                { return default; }

                // Tags are read by index, from 0 up to the filter's reported count.
                for (ulong i = 0; i < clip.Filter.NumTypes; ++i)
                {
                    var type = clip.Filter.Type(i);
                    if (string.IsNullOrEmpty(type))
                    { return default!; }

                    if (!tagList.Contains(type))
                    {
                        tagList.Add(type);
                    }
                }
            }
            tagList.Sort(StringComparer.OrdinalIgnoreCase);
            return tagList;
        }

        /// <summary>
        /// [処理] ジャンルタタグのリストを作成します。
        /// </summary>
        private static List<string>? CreateGenreTagList(List<Clip> clipList)
        {
            // Same rules as CreateTypeTagList, but over each clip filter's genres.
            if (clipList == null)
            { return default; }

            var tagList = new List<string>();
            foreach (Clip clip in clipList)
            {
                if (clip?.Filter == null)
                { return default; }

                for (ulong i = 0; i < clip.Filter.NumGenres; ++i)
                {
                    var genre = clip.Filter.Genre(i);
                    if (string.IsNullOrEmpty(genre))
                    { return default!; }

                    if (!tagList.Contains(genre))
                    {
                        tagList.Add(genre);
                    }
                }
            }
            tagList.Sort(StringComparer.OrdinalIgnoreCase);
            return tagList;
        }

        /// <summary>
        /// [処理] 新しいタグをリストボックスに登録します。
        /// </summary>
        private static void SetNewTagToList(List<string> tagList, string newTagName, ListBox listBox)
        {
            // Null lists or boxes and empty names are ignored. An exact, case-sensitive duplicate
            // changes nothing. Otherwise the name is inserted in case-insensitive order and
            // selected. For example, ["a","c"] plus "B" gives ["a","B","c"] with "B" selected.
            if(tagList == null || listBox == null || string.IsNullOrEmpty(newTagName))
            { return; }

            if(SearchTagInTagList(tagList, newTagName))
            { return; }

            tagList.Add(newTagName);
            tagList.Sort(StringComparer.OrdinalIgnoreCase);

            listBox.ItemsSource = tagList;
            listBox.SelectedItems.Add(newTagName);
            listBox.Items.Refresh();
        }

        /// <summary>
        /// [処理] タグリストを検索し、登録されているかどうか調べます。
        /// </summary>
        private static bool SearchTagInTagList(List<string> tagList, string tagName)
        {
            // A linear scan with ordinal string equality, so "Pop" and "pop" count as different
            // tags.
            foreach (var tag in tagList)
            {
                if (tag == tagName)
                { return true; }
            }
            return false;
        }

		/// <summary>
		/// [処理] テキストボックスのテンポフォーカスが外れたときの処理を実行します。
		/// </summary>
		/// <param name="sender">吐出したコントロール</param>
		private void OnTextBoxLostKeyboardFocus(object sender)
		{
			// Only xClipTempo is handled. Unless the edit was cancelled, the text is parsed with
			// the invariant culture, so "." is the decimal mark. The value is multiplied by 100,
			// rounded and clamped to the WIVSMTempo range. Math.Round rounds halves to even, so
			// "120.125" gives 12012.5, which becomes 12012. Text that does not parse leaves Tempo
			// unchanged.
			if (sender == null || sender is not RegexTextBox textBox || !xClipTempo.Equals(textBox))
			{ return; }

			if (!textBox.IsCancelled)
			{
				if (double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
				{
					var val = (int)Math.Min(WIVSMTempo.MaxValue, Math.Max(WIVSMTempo.MinValue, (Math.Round(result * 100))));
					Tempo = val;
				}
			}
			// When a key press caused the focus loss, focus moves on to the next control in tab
			// order.
			if(textBox.IsLostFocusByKeydown)
				{ MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)); }
		}

		/// <summary>
		/// [処理] テキストボックスのフォーカスが外れたときの処理を実行します。
		/// </summary>
		/// <param name="sender">吐出したコントロール</param>
		private void OnTextBoxLostFocus(object sender)
		{
			if (sender == null || sender is not RegexTextBox textBox)
			{ return; }

			// For any other focus loss, focus moves on unless the main window's focused element is
			// a TextBox.
			if (!textBox.IsLostFocusByKeydown)
			{
				if (FocusManager.GetFocusedElement(MainWindow) is not TextBox)
				{
					MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				}
			}
		}

		/// <summary>
		/// [処理] テキストボックスのテキストが変更されたときの処理を実行します。
		/// </summary>
		private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Ties the OK button's enabled state to a non-empty clip name.
            xOkButton.IsEnabled = !string.IsNullOrEmpty(xClipNameTextBox.Text);
        }
    }

    /// <summary>
    /// [概要] メディアの新しいタグの追加のダイアログです。
    /// </summary>
    public partial class MediaNewTagDlg : ModalDialogBase
    {
        /// <summary>
        /// [プロパティ] タグ名
        /// </summary>
        public string NewTagName { get => (string)GetValue(NewTagNameProperty); set => SetValue(NewTagNameProperty, value); }

        /// <summary>
        /// Registered without metadata, so it defaults to null. The owner reads it only after
        /// ShowDialog returns true.
        /// </summary>
        private static readonly DependencyProperty NewTagNameProperty = DependencyProperty.Register(nameof(NewTagName), typeof(string), typeof(MediaNewTagDlg));

        /// <summary>
        /// [コンストラクタ] 新しいインスタンスを初期化します。
        /// </summary>
        public MediaNewTagDlg()
        {
            InitializeComponent();

            // The tag length limit applies while typing, so OK never sees a longer name.
            xNewTagTextBox.MaxLength = Design.Sequence.maxMediaTagTextLength;
            Icon = Assets.Icon;
        }

        /// <summary>
        /// [処理] ダイアログのロードされた時の処理を実行します。
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the text box on load, so the user can type right away.
            xNewTagTextBox.Focus();
        }

        /// <summary>
        /// [処理] テキストボックスの文字を空にして追加ボタンを押下した時の処理を実行します。
        /// </summary>
        /// <remarks>
        /// （エラーメッセージを吐かせるための処理です）
        /// </remarks>
        private void OnClickedAddNewTagOKButton(object sender, RoutedEventArgs e)
        {
            // Empty names and names starting with an ASCII space or an ideographic space (U+3000)
            // are rejected with a message, and the dialog stays open. Only the first character is
            // checked. Setting DialogResult closes the modal dialog with true.
            var newTagName = xNewTagTextBox.Text;
            if (string.IsNullOrEmpty(newTagName))
            {
                MessageBoxDeliverer.GeneralInformation(this, Properties.Resources.MsgBox_Name_Null);
                return;
            }
            if (newTagName.StartsWith(" ", StringComparison.InvariantCulture) || newTagName.StartsWith("\u3000", StringComparison.InvariantCulture) )
            {
                MessageBoxDeliverer.GeneralInformation(this, Properties.Resources.MsgBox_Name_Invalid);
                return;
            }

            DialogResult = true;
        }
    }

    /// <summary>
    /// [概要] キー挿入コレクションクラス
    /// </summary>
    public static class KeyCollection
    {
        /// <summary>
        /// [概要] キー挿入パラメータです。
        /// </summary>
        public class KeyParameter
        {
            /// <summary>
            /// [プロパティ] 名称
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// [プロパティ] 係数
            /// </summary>
            public int Coef { get; set; }

            /// <summary>
            /// [コンストラクタ] 新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="name">名称</param>
            /// <param name="coef">係数</param>
            public KeyParameter(string name, int coef)
            {
                Name = name;
                Coef = coef;
            }
        }

        /// <summary>
        /// [処理] キー挿入のリストを取得します。
        /// </summary>
        /// <returns>リスト</returns>
        public static List<KeyParameter> GetInsertKeys()
        {
            // Mirrors the key combo built in OnLoaded, but carries each parameter's value as Coef.
            // Key value 0 is shown as "-", and keys with no dictionary name are skipped. A
            // "Separator" entry with Coef 0 still follows every None or sCNT, even when that key
            // itself was skipped.
            var list = new List<KeyParameter>();

            foreach(var data in MediaBrowser.PopupParameterList)
            {
                if((int)data.Key == 0)
                {
                    list.Add(new KeyParameter("-", data.Value));
                }
                else if(MediaBrowser.PartKeyDictionary.TryGetValue(data.Key, out var keyName))
                {
                    list.Add(new KeyParameter(keyName.ToString(), data.Value));
                }

                var  k = data.Key;
                if(k == Key.None || k == Key.sCNT)
                { list.Add(new KeyParameter("Separator", 0)); }
            }
            return list;
        }
    }
}
