/*
 * Dialog that names a style preset and picks its subgenre and color tags, in save-as mode or edit
 * mode. The constructor chooses the mode from presetName, then fills the target-preset list and
 * both tag lists from a StyleViewModel DataContext. Picking an existing user preset copies its
 * name and tags into the dialog. OK then asks whether to overwrite and, if confirmed, records Id
 * and SaveType. Deactivating the window closes it unless isShowingNewTagDialog is set, so the code
 * raises that flag around each child dialog and message box it opens. After DialogResult becomes
 * true, the caller reads PresetName, Id, SaveType and GetSelectedTags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSStyle;
using Style = Ralleria.VOCALOID.VSStyle.Style;

namespace Ralleria.VOCALOID.StyleEditor
{
    /// <summary>
    /// StylePresetEditDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class StylePresetEditDlg : DialogBase
    {
        /// <summary>
        /// Reads the text box each time instead of a stored copy, so it reflects edits and the
        /// 100-character cut in SetStyleNameTextBoxBySelectedStyle.
        /// </summary>
        public string PresetName
        {
            get
            {
                return xStyleNameTextBox.Text;
            }
        }

        // スタイル保存先のプリセット種類（上書き保存かどうか）
        public StyleViewModel.SaveType SaveType { get; private set; }

        // 保存先のスタイルプリセットが選択された場合の保存先プリセットのidを格納
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Applied only in edit mode; save-as mode keeps the width given in XAML.
        /// </summary>
        private readonly double editDlgWidth = 490.0;
        /// <summary>
        /// Set in OnClosing so that OnDeactivated does not call Close again once closing has begun.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// Raised around every child modal window this dialog opens, including message boxes,
        /// because those deactivate this window and would otherwise close it.
        /// </summary>
        private bool isShowingNewTagDialog;

        /// <summary>
        /// Chooses which list box GetSelectedTags reads.
        /// </summary>
        public enum TagType
        {
            SUBGENRE,
            COLOR,
        }
        /// <summary>
        /// Item1 is the display text and Item2 the Style; the entry at index 0 has a null Style and
        /// stands for saving as a new preset.
        /// </summary>
        private readonly List<Tuple<string, Style>> targetStyleList = new List<Tuple<string, Style>>();
        /// <summary>
        /// Sorted copies of the view model lists; tags added in this dialog go into these copies
        /// only.
        /// </summary>
        private readonly List<string> subGenreTagList = new List<string>();
        private readonly List<string> colorTagList = new List<string>();

        /// <summary>
        /// Leaves the public constructor as the only way to create the dialog, so DataContext and
        /// Owner are always set.
        /// </summary>
        private StylePresetEditDlg() { }

        /**
         * dataContext : デファレンスを保持するためのインスタンス
         * owner : オーナーウィンドウ
         * presetName : プリセット保存時は空の文字列、編集時は編集対象の文字列
         */
        public StylePresetEditDlg(object dataContext, Window owner, string presetName)
        {
            InitializeComponent();
            xStyleNameTextBox.MaxLength = Ralleria.VOCALOID.Design.Sequence.maxStyleNameLength;
            base.Icon = Assets.Icon;

            DataContext = dataContext;
            Owner = owner;
            Deactivated += OnDeactivated;
            Closing += OnClosing;

            // A null or empty name means save-as mode: the name starts blank and the target list
            // stays visible. Otherwise edit mode prefills the name and hides the target list with
            // Hidden, which keeps its layout space.
            if (presetName == null || String.IsNullOrEmpty(presetName))
            {
                Title = Properties.Resources.StyleSaveAsDlg_Title;
                xStyleNameTextBox.Text = String.Empty;
            }
            else
            {
                Width = this.editDlgWidth;
                Title = Properties.Resources.StyleEditDlg_Title;

                xTargetStylePresetTitle.Visibility = Visibility.Hidden;
                xTargetStylePresetListBox.Visibility = Visibility.Hidden;

                xStyleNameTextBox.Text = presetName;
            }

            // Both methods read DataContext, so it must already be assigned; if it is not a
            // StyleViewModel, both return early and the lists stay empty.
            this.InitializeTargetStyleList();
            this.InitializeTagLists();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            xStyleNameTextBox.Focus();
        }

        /// <summary>
        /// Makes the dialog dismiss itself when focus leaves it; DialogResult is not set here.
        /// </summary>
        private void OnDeactivated(object? sender, EventArgs e)
        {
            if (!isClosed && !isShowingNewTagDialog)
            {
                Close();
            }
        }

        private void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            isClosed = true;
        }

        /// <summary>
        /// OK is enabled only while the name is non-empty; OnClickedSaveOK checks again anyway.
        /// </summary>
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            xOkButton.IsEnabled = !String.IsNullOrEmpty(xStyleNameTextBox.Text);
        }

        /// <summary>
        /// タグ追加時の処理
        /// </summary>
        /// <param name="sender">イベント処理時のデファレンス</param>
        /// <param name="e"></param>
        private void OnClickAddSubGenreTagButton(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks, so the flag covers the whole time the tag dialog is open and is
            // cleared once it returns.
            StylePresetNewTagDlg tagDlg = new StylePresetNewTagDlg() { Owner = this };
            this.isShowingNewTagDialog = true;
            bool? dialogResult = tagDlg.ShowDialog();
            this.isShowingNewTagDialog = false;
            // GetValueOrDefault turns a null result into false, so only an explicit OK in the tag
            // dialog adds the tag.
            if (dialogResult.GetValueOrDefault())
            {
                SetNewTagToDisplay(this.subGenreTagList, tagDlg.NewTagName, this.xSubGenreTagListBox);
            }
        }

        /// <summary>
        /// タグ追加時の処理
        /// </summary>
        /// <param name="sender">イベント処理時のデファレンス</param>
        /// <param name="e"></param>
        private void OnClickAddColorTagButton(object sender, RoutedEventArgs e)
        {
            // Same sequence as the subgenre handler, but it targets the color list and list box.
            StylePresetNewTagDlg tagDlg = new StylePresetNewTagDlg() { Owner = this };
            this.isShowingNewTagDialog = true;
            bool? dialogResult = tagDlg.ShowDialog();
            this.isShowingNewTagDialog = false;
            if (dialogResult.GetValueOrDefault())
            {
                SetNewTagToDisplay(this.colorTagList, tagDlg.NewTagName, this.xColorTagListBox);
            }
        }

        private void OnSelectionChangedTargetStylePresetListBox(object sender, SelectionChangedEventArgs e)
        {
            // The placeholder entry has a null Item2, so selecting it leaves the name and tags
            // untouched.
            var selectedStyle = xTargetStylePresetListBox.SelectedItem as Tuple<string, Style>;
            if (string.IsNullOrEmpty(selectedStyle?.Item2?.Name))
            {
                return;
            }
            // The name is copied first; if that fails, the tag selections stay as they were.
            if (!SetStyleNameTextBoxBySelectedStyle(selectedStyle.Item2.Name))
            {
                return;
            }
            // Clearing first means only the chosen style's tags end up selected, and any tags the
            // user picked by hand are dropped.
            xSubGenreTagListBox.SelectedItems.Clear();
            xColorTagListBox.SelectedItems.Clear();

            // NumSubGenre is a ulong, hence the ulong loop counter.
            ulong size = selectedStyle.Item2.NumSubGenre;
            for (ulong i = 0; i < size; i++)
            {
                string? currentTag = selectedStyle.Item2.SubGenre(i);
                if (string.IsNullOrEmpty(currentTag))
                {
                    // This return leaves the whole handler, so the remaining subgenre tags and all
                    // color tags stay unselected.
                    return;
                }
                // サブジャンルリストボックスから選択中のスタイルが保持しているサブジャンルタグに合致するものを選択状態にしたい
                for (var j = 0; j < xSubGenreTagListBox.Items.Count; j++)
                {
                    // Matching is ordinal and case-sensitive; a style tag "Rock" does not select a
                    // list item "rock", and tags missing from the list box are skipped.
                    string listBoxItem = xSubGenreTagListBox.Items.GetItemAt(j) as string;

                    // 既存のスタイルプリセットタグと選択中のスタイルプリセットが保持するタグ
                    if (currentTag.Equals(listBoxItem, StringComparison.Ordinal))
                    {
                        xSubGenreTagListBox.SelectedItems.Add(listBoxItem);
                        break;
                    }
                }
            }
            size = selectedStyle.Item2.NumColor;
            for (ulong i = 0; i < size; i++)
            {
                string? currentTag = selectedStyle.Item2.Color(i);
                if (string.IsNullOrEmpty(currentTag))
                {
                    // As with subgenres, an empty color tag ends the handler, and later color tags
                    // are not selected.
                    return;
                }
                // 色リストボックスから選択中のスタイルが保持している色タグに合致するものを選択状態にしたい
                for (int j = 0; j < xColorTagListBox.Items.Count; j++)
                {
                    string listBoxItem = xColorTagListBox.Items.GetItemAt(j) as string;

                    // 既存のスタイルプリセットタグと選択中のスタイルプリセットが保持するタグ
                    if (currentTag.Equals(listBoxItem, StringComparison.Ordinal))
                    {
                        xColorTagListBox.SelectedItems.Add(listBoxItem);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// OKボタンを押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickedSaveOK(object sender, RoutedEventArgs e)
        {
            // スタイルプリセット保存先名が空の状態でOKボタンがクリックされた場合はメッセージを表示して、スルー
            if (string.IsNullOrEmpty(this.PresetName))
            {
                this.isShowingNewTagDialog = true;
                MessageBoxDeliverer.GeneralInformation(this, Properties.Resources.MsgBox_Name_Null);
                this.isShowingNewTagDialog = false;
                return;
            }

            // With the placeholder or nothing selected, the code goes straight to DialogResult =
            // true and SaveType keeps its current value.
            var selectedStyle = xTargetStylePresetListBox.SelectedItem as Tuple<string, Style>;
            if (selectedStyle != null && selectedStyle.Item2 != null)
            {
                // 保存先が上書き保存か新規作成か判定
                // The question deactivates this dialog, which must not close it (as with the tag dialog).
                this.isShowingNewTagDialog = true;
                MessageBoxResult overwriteAnswer = MessageBoxDeliverer.GeneralOKQuestion(this, Properties.Resources.StyleSaveAsDlg_UserStyleOverwriteInfo);
                this.isShowingNewTagDialog = false;
                if (overwriteAnswer == MessageBoxResult.OK)
                {
                    System.Diagnostics.Debug.Print($"上書きしました; index {xTargetStylePresetListBox.SelectedIndex} id: {selectedStyle.Item2.Id}");
                    // 上書き保存の場合はスタイルプリセットのidと上書きフラグを設定する
                    this.Id = selectedStyle.Item2.Id;
                    this.SaveType = StyleViewModel.SaveType.OverWrite;
                }
                else
                {
                    // Cancelling the overwrite question leaves the dialog open with Id and
                    // SaveType unchanged.
                    return;
                }
            }
            // Setting DialogResult closes a dialog shown with ShowDialog, which runs OnClosing and
            // sets isClosed before any deactivation.
            DialogResult = true;
        }

        /// <summary>
        /// 保存先のスタイルプリセット選択用リストボックスを初期化する
        /// </summary>
        private void InitializeTargetStyleList()
        {
            // DataContext was assigned in the constructor before this call.
            StyleViewModel viewModel = this.DataContext as StyleViewModel;

            if (viewModel == null || viewModel.AllStylePresetList == null)
            {
                return;
            }

            List<Style> allPresetList = viewModel.AllStylePresetList;

            // ユーザープリセットのみでリストを作成する
            List<Style> userPresetList = new List<Style>();
            foreach (var acousticStyle in allPresetList)
            {
                // Only presets of type User can be overwrite targets; null entries are skipped.
                if (acousticStyle != null && VSStyleType.User == acousticStyle.Type)
                {
                    userPresetList.Add(acousticStyle);
                }
            }

            // スタイルリストをソート
            userPresetList = StyleManager.SortStyle(userPresetList, true);

            // The list is rebuilt from scratch with the new-style placeholder always at index 0,
            // ahead of the sorted user presets.
            this.targetStyleList.Clear();
            this.targetStyleList.Add(new Tuple<string, Style>(Properties.Resources.StyleSaveAsDlg_NewStyle, null));

            foreach (var acousticStyle in userPresetList)
            {
                // Presets without a name are left out, because Item1 is the display text.
                if (!string.IsNullOrEmpty(acousticStyle?.Name))
                {
                    this.targetStyleList.Add(new Tuple<string, Style>(acousticStyle.Name, acousticStyle));
                }
            }

            // Selecting index 0 picks the placeholder, and the selection handler returns early for
            // it, so the name box keeps its constructor text in both modes.
            xTargetStylePresetListBox.ItemsSource = this.targetStyleList;

            // 選択肢の初期値を上書きか新規追加にする
            xTargetStylePresetListBox.SelectedIndex = 0;
        }

        private void InitializeTagLists()
        {
            // Both view model lists are required; if either one is null, neither list box gets an
            // ItemsSource.
            StyleViewModel viewModel = this.DataContext as StyleViewModel;

            // ViewModelがあることと、基底クラスでReadだけになっている、サブジャンルと色リスト両方がnullか確認
            if (viewModel == null || viewModel.SubGenreList == null || viewModel.ColorList == null ||
                subGenreTagList == null || colorTagList == null)
            {
                return;
            }

            // データバインドでListBoxを作っているので、ViewModelのリストを直接バインドせずに別のリストへコピーする
            this.subGenreTagList.Clear();
            // Sorting ignores case, so "b", "A", "C" becomes "A", "b", "C".
            this.subGenreTagList.AddRange(viewModel.SubGenreList);
            this.subGenreTagList.Sort(StringComparer.OrdinalIgnoreCase);
            this.xSubGenreTagListBox.ItemsSource = subGenreTagList;
            this.colorTagList.Clear();
            this.colorTagList.AddRange(viewModel.ColorList);
            this.colorTagList.Sort(StringComparer.OrdinalIgnoreCase);
            this.xColorTagListBox.ItemsSource = colorTagList;
        }

        /// <summary>
        /// Items.Contains compares with string equality, so names must match exactly. Unknown tags
        /// are ignored, and existing selections are kept. This works only after the constructor has
        /// set ItemsSource.
        /// </summary>
        public void SelectSubGenres(List<string> subGenres)
        {
            if (subGenres == null)
            {
                return;
            }

            foreach (var tag in subGenres)
            {
                if (this.xSubGenreTagListBox.Items.Contains(tag))
                {
                    this.xSubGenreTagListBox.SelectedItems.Add(tag);
                }
            }
        }

        /// <summary>
        /// Same rules as SelectSubGenres, applied to the color list box.
        /// </summary>
        public void SelectColors(List<string> colors)
        {
            if (colors == null)
            {
                return;
            }

            foreach (var tag in colors)
            {
                if (this.xColorTagListBox.Items.Contains(tag))
                {
                    this.xColorTagListBox.SelectedItems.Add(tag);
                }
            }
        }

        /// <summary>
        /// Returning false tells the selection handler to skip applying tags.
        /// </summary>
        private bool SetStyleNameTextBoxBySelectedStyle(string selectedStyleName)
        {
            if (String.IsNullOrEmpty(selectedStyleName))
            {
                return false;
            }
            if (xStyleNameTextBox == null)
            {
                return false;
            }
            // プリセット名の文字列が指定した長さより長い場合は、指定した文字数以降をトリムする
            if (100 < selectedStyleName.Length)
            {
                // Setting Text in code is not limited by MaxLength, hence this explicit cut. For
                // example, a 130-character name gives length 30, and Remove(100, 30) keeps the
                // first 100 characters.
                int length = selectedStyleName.Length - 100;
                selectedStyleName = selectedStyleName.Remove(100, length);
            }
            xStyleNameTextBox.Text = selectedStyleName;
            return true;
        }

        /// <summary>
        /// Adds the tag through SearchAndAddTagInTagList (or finds it already present), re-sorts
        /// the list, rebinds it, selects the tag and refreshes the view; a tag that already exists
        /// is still selected.
        /// </summary>
        private static bool SetNewTagToDisplay(List<string> tagList, string newTagName, ListBox tagListBox)
        {
            if (tagList == null || tagListBox == null || string.IsNullOrEmpty(newTagName))
            {
                return false;
            }
            else
            {
                if (!SearchAndAddTagInTagList(tagList, newTagName))
                {
                    return false;
                }

                // Uses the same comparer as InitializeTagLists so the order stays consistent after
                // additions.
                tagList.Sort(StringComparer.OrdinalIgnoreCase);
                // This is the same List<string> instance, which raises no change notifications, so
                // Items.Refresh below is what makes the list box show the new tag.
                tagListBox.ItemsSource = tagList;
                for (var j = 0; j < tagListBox.Items.Count; j++)
                {
                    if (string.Compare(newTagName, tagListBox.Items[j] as string, StringComparison.Ordinal) == 0)
                    {
                        // 追加したタグを選択状態にする
                        tagListBox.SelectedItems.Add(newTagName);
                        break;
                    }
                }
                tagListBox.Items.Refresh();
            }
            return true;
        }

        /// <summary>
        /// Returns true when the tag is found or appended. It returns false for a null list or
        /// empty name, and also when an empty entry is met before a match, in which case nothing is
        /// added.
        /// </summary>
        private static bool SearchAndAddTagInTagList(List<string> tagList, string tagName)
        {
            if (tagList == null || string.IsNullOrEmpty(tagName))
            {
                return false;
            }

            foreach (var tag in tagList)
            {
                if (string.IsNullOrEmpty(tag))
                {
                    return false;
                }
                // 入力されたタグ名が既にリストに登録されていた場合は、そのタグを選択するように追加する
                if (tag.Equals(tagName, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            tagList.Add(tagName);
            return true;
        }

        // タグ情報を取得
        public List<string> GetSelectedTags(TagType tagType)
        {
            // Returns a new list each call; non-string or empty items are skipped, and an unlisted
            // TagType gives an empty list.
            List<string> selectedTags = new List<string>();
            switch (tagType)
            {
                case TagType.SUBGENRE:
                    for (int i = 0; i < this.xSubGenreTagListBox.SelectedItems.Count; i++)
                    {
                        string selectedItem = xSubGenreTagListBox.SelectedItems[i] as string;
                        if (!string.IsNullOrEmpty(selectedItem))
                        {
                            selectedTags.Add(selectedItem);
                        }
                    }
                    break;
                case TagType.COLOR:
                    for (int i = 0; i < this.xColorTagListBox.SelectedItems.Count; i++)
                    {
                        string selectedItem = xColorTagListBox.SelectedItems[i] as string;
                        if (!string.IsNullOrEmpty(selectedItem))
                        {
                            selectedTags.Add(selectedItem);
                        }
                    }
                    break;
                default:
                    break;
            }
            return selectedTags;
        }
    }
}
