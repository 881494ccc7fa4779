/*
 * Backs the media browser: it keeps tag lists, preview state and insert-key state as WPF
 * dependency properties, turns a selected MIDI or audio part into a saved user clip, searches and
 * sorts the clip library, and computes key offsets for pasting clips. Saving runs a fixed
 * pipeline: it renders a temporary preview WAV, creates a mutable clip, fills its filter tags and
 * part data through a chain of Set helpers that each return false at the first failure, saves the
 * clip, moves the preview into the clip's audio folder and then raises UpdateViewEvent. View
 * refreshes reach subscribers only through UpdateViewEvent, which MainViewModel notifications feed
 * once ConnectUpdateViewModel has wired them. Several helpers read live state from the main window
 * and its editors, and they return false, null or 0 when those are not available.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.Media
{
    /// <summary>
    /// Derives from DependencyObject so that the tag lists, the preview flag and the insert-key
    /// index can be registered as dependency properties at the end of the class. Its only other
    /// instance state is Rule, MediaList, the stored update delegate and UpdateViewEvent; most of
    /// the logic is static.
    /// </summary>
    public class MediaViewModel : DependencyObject
    {
        /// <summary>
        /// The default order is ascending by name. When two clips tie on the chosen type,
        /// MediaComparer falls back to the remaining sort types in ascending order.
        /// </summary>
        public SortRule Rule { get; set; } = new SortRule(SortType.Name, SortOrder.Asc);

        // プレビューファイル名
        public static string PreviewFileName => "preview.wav";

        // MediaInsertKeyの最小値
        private static int MediaKeyMin => -6;

        // MediaInsertKeyの最大値
        private static int MediaKeyMax => 6;

        // MediaInsertKeyの補正値
        private static int MediaKeyCoef => 12;

        /// <summary>
        /// Tag情報、SingerGroups
        /// </summary>
        public List<string> SingerGroupsTagList
        {
            // Until the private setter assigns a list, this returns the default list registered in
            // SingerGroupsTagListProperty. As with any WPF metadata default, that one list
            // instance is shared by every MediaViewModel that has not set its own.
            get { return (List<string>)GetValue(SingerGroupsTagListProperty); }
            private set { SetValue(SingerGroupsTagListProperty, value); }
        }

        /// <summary>
        /// Tag情報、Vendor
        /// </summary>
        public List<string> VendorTagList
        {
            get { return (List<string>)GetValue(VendorTagListProperty); }
            private set { SetValue(VendorTagListProperty, value); }
        }

        /// <summary>
        /// Tag情報、LanguageTag
        /// </summary>
        public List<string> LanguageTagList
        {
            get { return (List<string>)GetValue(LanguageTagListProperty); }
            private set { SetValue(LanguageTagListProperty, value); }
        }

        /// <summary>
        /// Tag情報、Type
        /// </summary>
        public List<string> TypeTagList
        {
            get { return (List<string>)GetValue(TypeTagListProperty); }
            private set { SetValue(TypeTagListProperty, value); }
        }

        /// <summary>
        /// Tag情報、Genre
        /// </summary>
        public List<string> GenreTagList
        {
            get { return (List<string>)GetValue(GenreTagListProperty); }
            private set { SetValue(GenreTagListProperty, value); }
        }

        /// <summary>
        /// タグによるtagListを返却する.
        /// </summary>
        /// <param name="tagType">取得するタグタイプ</param>
        /// <return>指定したタグタイプのリスト.</return>
        public List<string> TagTypeToTagList(TagType tagType)
        {
            // Returns the property's own list object and not a copy, so SortTagList reorders the
            // bound list in place. A tag type that is not mapped here gets a new empty list that
            // nothing else holds.
            switch (tagType)
            {
                case TagType.kSingerGroup:
                    return SingerGroupsTagList;
                case TagType.kVendor:
                    return VendorTagList;
                case TagType.kLanguage:
                    return LanguageTagList;
                case TagType.kType:
                    return TypeTagList;
                case TagType.kGenre:
                    return GenreTagList;
                default:
                    return new List<string>();
            }
        }

        /// <summary>
        /// プレビューボタンの開始/停止状態
        /// </summary>
        public bool IsCheckedPreviewButton
        {
            // Setting this to false runs the change callback registered in
            // IsCheckedPreviewButtonProperty, which stops the guide sound. Setting it to true only
            // stores the value.
            get { return (bool)GetValue(IsCheckedPreviewButtonProperty); }
            set { SetValue(IsCheckedPreviewButtonProperty, value); }
        }

        public List<MediaInfo> MediaList { get; private set; } = new List<MediaInfo>();

        /// <summary>
        /// Media挿入時、ClipのKeyと現在のトラックのKeyとの差分だけ挿入局のKeyを移動させるための値
        /// </summary>
        public int MediaInsertKeySelectedIndex
        {
            // Defaults to 0, because MediaInsertKeySelectedIndexProperty is registered without
            // metadata and WPF then uses default(int).
            get { return (int)GetValue(MediaInsertKeySelectedIndexProperty); }
            set { SetValue(MediaInsertKeySelectedIndexProperty, value); }
        }

        /// <summary>
        /// Returns the SortType members in declaration order, and MediaComparer tries them in that
        /// order when breaking ties. Enum.GetValues builds a new array on every access.
        /// </summary>
        public static SortType[] AllSortTypes { get { return (SortType[])Enum.GetValues(typeof(SortType)); } }

        public static UserClip? SelectedUserClip
        {
            get
            {
                // Returns null when the main window, right zone, media browser or list control is
                // missing, and also while the browser is not visible, so a clip selected in a
                // hidden browser is never reported.
                var mainWindow = Application.Current?.MainWindow as MainWindow;
                var mediaBrowser = mainWindow?.xRightZone?.xMediaBrowser;
                var mediaListControl = mediaBrowser?.MediaListControl;
                if ((mediaBrowser == null) || (mediaListControl == null) || !mediaBrowser.IsVisible)
                {
                    return null;
                }

                // A selection counts only when it has a clip whose ClipType is User; no selection,
                // no clip or a clip of another type all yield null.
                MediaInfo media = mediaListControl.SelectedMediaInfo;
                if (media?.Clip == null || media.Clip.ClipType != VMMClipType.User)
                {
                    return null;
                }

                return media.Clip as UserClip;
            }
        }

        /// <summary>
        /// 起動時に全てのクリップファイルを読み込むかどうかの設定を取得する
        /// </summary>
        /// <returns>全て読み込む場合 true</returns>
        public static bool ReadLoadAllClipFilesOnLaunching()
        {
            // Reads the current user setting on every call; nothing is cached here.
            return UserSettings.Instance.LoadAllClipFilesOnLaunching;
        }

        /// <summary>
        /// Holds MainViewModel.UpdateViewModel once ConnectUpdateViewModel has run. It stays null
        /// before that call, and also when that call received null.
        /// </summary>
        private UpdateViewModelCallback updateViewModel;

        /// <summary>
        /// Raised for every view refresh this class requests. Each raise carries the sender, the
        /// flags, optional observer arguments and extra data, and it is skipped when nothing has
        /// subscribed.
        /// </summary>
        public event UpdateViewCallback UpdateViewEvent;

        /// <summary>
        /// Both command objects are created once by static initializers and shared by every
        /// MediaViewModel instance.
        /// </summary>
        public static DelegateCommand EditClipCommand { get; private set; } = new EditClipCommand();
        public static DelegateCommand DeleteClipCommand { get; private set; } = new DeleteClipCommand();

        public MediaViewModel()
        {

        }

        /// <summary>
        /// SequenceChanged の正常動作のためには MainWindow.MainViewModel の初期化より後に実行されなければならない
        /// </summary>
        /// <param name="vm">MainViewModel</param>
        public void ConnectUpdateViewModel(MainViewModel vm)
        {
            // A null view model leaves this instance unwired: no delegate is stored and no handler
            // is added, so UpdateViewModelChanged never runs for it.
            if (vm == null)
            {
                return;
            }
            // M_MediaView_111, M_MediaView_128
            updateViewModel = vm.UpdateViewModel;
            // This subscription lets a later UpdateObserverChanged notice attach
            // OnUpdateObserverNotified to the sequence's update observer, which is why the main
            // view model must already exist when this runs.
            vm.UpdateViewModelEvent += UpdateViewModelChanged;
        }

        /// <summary>
        /// 指定された情報に基づいて自身のViewにUpdate通知を送る
        /// </summary>
        /// <param name="sender">通知を発動したインスタンス</param>
        /// <param name="typeFlags">各更新メソッドが自分に関連する情報（observer・addition）から</param>
        /// <param name="observer">更新オブザーバから渡されたイベント情報</param>
        /// <param name="addition">その他の補足情報</param>
        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, VSM.UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // M_MediaView_060, M_MediaView_126
            UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);
        }

        /// <summary>
        /// 渡されたSortRuleに従い渡されたメディアリストをソートする
        /// </summary>
        /// <param name="mediaList">ソートするメディアリスト</param>
        /// <param name="sortRule">ソートルール</param>
        public static void SortMediaListWithRule(List<MediaInfo> mediaList, SortRule sortRule)
        {
            // M_MediaView_099
            mediaList?.Sort(new MediaComparer(sortRule));
        }

        /// <summary>
        /// MainViewModelの状態が変化した時のパラメータを更新する
        /// </summary>
        /// <param name="kind">変更の種類</param>
        /// <param name="addition">追加情報</param>
        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            // Only two kinds are handled here; any other UpdateViewModelKind matches no case and
            // changes nothing.
            switch (kind)
            {
                case UpdateViewModelKind.UpdateObserverChanged:
                    // M_MediaView_210
                    var updateObserver = App.Shared?.Document?.Sequence?.UpdateObserver;
                    // When there is no document, sequence or observer yet, no handler is attached
                    // and no event is raised.
                    if (updateObserver == null)
                    {
                        return;
                    }

                    // M_MediaView_208, M_MediaView_231
                    updateObserver.Notified += OnUpdateObserverNotified;
                    break;

                // Subscribers receive SequenceChanged first and InitializeMediaView second, in
                // that order on every sequence change.
                case UpdateViewModelKind.SequenceChanged:
                    // M_MediaView_211
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SequenceChanged);

                    // M_MediaView_209
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.InitializeMediaView);
                    break;
            }
        }

        /// <summary>
        /// 編集内容に対して MediaView の更新処理を行う
        /// </summary>
        /// <param name="e">編集内容の Status を含むオブザーバの通知用データ</param>
        private void OnUpdateObserverNotified(VSM.UpdateObserverNotifyEventArgs e)
        {
            // M_MediaView_233, M_MediaView_234
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, e);
        }

        /// <summary>
        /// 選択されたMIDIパートをMediaに保存する.
        /// </summary>
        /// <param name="part">保存したいパート</param>
        /// <param name="clipName">保存したいメディア名</param>
        /// <param name="selectedTypeTags">選択したTypeタグのリスト</param>
        /// <param name="selectedGenreTags">選択したGenereタグのリスト</param>
        /// <param name="partKey">MediaListにて表示する音の高さ</param>
        /// <return>作成結果.</return>
        public CreationResult SaveMidiPartToMedia(WIVSMMidiPart part, string clipName, List<string> selectedTypeTags, List<string> selectedGenreTags, Key partKey, int partTempo)
        {
            // KWF4721040 対策: 範囲外の選択が行われた時にnullになっている場合に落ちる可能性がある
            if ((App.MediaManager == null) || (part == null) || string.IsNullOrEmpty(clipName) || (selectedTypeTags == null) || (selectedGenreTags == null) || (App.AudioPlayer == null))
            {
                // Any missing service or missing argument fails here, before any file is touched.
                // An empty tag list is allowed; only a null list is rejected.
                return CreationResult.Error;
            }
            if (part.NumNotes < 0)
            {
                // ノート数が0の場合は全体無音となるので許可
                return CreationResult.Error;
            }

            // 既存ファイルの削除
            List<string> deleteFiles = new List<string>();
            // The temporary preview path is fixed inside the system temp folder, so every save
            // reuses the same file. Any copy left by an earlier save is deleted before rendering.
            string effectsPath = Path.Combine(Path.GetTempPath(), "preview_effect.wav");
            deleteFiles.Add(effectsPath);
            DeleteFiles(deleteFiles);

            // プレビュー試聴音声の作成
            var makeResult = App.AudioPlayer.MakeAuditionAndClipAudioFile(part, effectsPath, null);
            // A render failure is passed back as it is, so the caller sees the player's own result
            // rather than a generic Error. No clip has been created at this point.
            if (makeResult != CreationResult.Success)
            {
                return makeResult;
            }

            // 登録用Mutableの作成
            MutableClip? mutableClip = App.MediaManager.CreateMutableClip();
            // CreateMutableClip may return null. A clip that the media manager does not report as
            // one of its mutable clips is also refused before any data is written into it.
            if (mutableClip == null)
            {
                return CreationResult.Error;
            }
            if (!App.MediaManager.HasMutableClip(mutableClip))
            {
                return CreationResult.Error;
            }

            // フィルタ情報の作成
            bool success = SetMutableFilter(part, mutableClip, selectedTypeTags, selectedGenreTags);
            // Filter tags are written first. For a MIDI part this step also adds the singer group,
            // the language and the singer ID.
            if (!success)
            {
                return CreationResult.Error;
            }

            // キー情報の作成
            success = mutableClip.SetPartKey(partKey);
            // Key and tempo come from the caller's arguments and not from the part; if either
            // setter returns false, the save is aborted.
            if (!success)
            {
                return CreationResult.Error;
            }

            // テンポ情報の作成
            success = mutableClip.SetPartTempo(partTempo);
            if (!success)
            {
                return CreationResult.Error;
            }

            // ファイル情報などの作成
            // パートが HMM か AI   によって個別の処理
            if (part.IsAi)
            {
                // AI parts go through SetMutableMidiAiPart, which requires AiVoiceBankID, and
                // other parts through SetMutableMidiPart, which requires VoiceBankID. After that,
                // both copy effects, notes and controllers the same way.
                success = SetMutableMidiAiPart(part, mutableClip);
            }
            else
            {
                success = SetMutableMidiPart(part, mutableClip);
            }
            if (!success)
            {
                return CreationResult.Error;
            }

            // save
            var userClip = mutableClip.Save(clipName, true, out VMMError mediaError);
            // Save must return a clip and also report VMMError.None. A clip that comes back
            // together with an error code still counts as a failure.
            if (userClip == null || mediaError != VMMError.None)
            {
                return CreationResult.Error;
            }
            // The saved clip must also be registered with the media manager before its path is
            // used to place the preview.
            if (!App.MediaManager.HasUserClip(userClip))
            {
                return CreationResult.Error;
            }

            // 既存のプレビュー音声ファイルの置き換え
            string dir = Path.GetDirectoryName(userClip.ClipPath);
            // The preview goes into an audio subfolder next to the saved clip file, and that
            // folder is created when it does not exist. A clip path with no directory part fails
            // here.
            if (dir == null)
            {
                return CreationResult.Error;
            }
            string audioDir = Path.Combine(dir, "audio");
            if (string.IsNullOrEmpty(audioDir))
            {
                return CreationResult.Error;
            }
            if (!Directory.Exists(audioDir))
            {
                Directory.CreateDirectory(audioDir);
            }
            // Any exception from the move, for example when the temporary render no longer exists,
            // becomes Error, even though the clip has already been saved by then.
            try
            {
                string dest = Path.Combine(audioDir, MediaViewModel.PreviewFileName);
                if (string.IsNullOrEmpty(dest))
                {
                    return CreationResult.Error;
                }
                // A preview that already exists at the destination is replaced.
                File.Move(effectsPath, dest, true);
            }
            catch (Exception)
            {
                // CS0168 対策
                return CreationResult.Error;
            }

            // M_MediaView_149, M_MediaView_127
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.InitializeMediaView);

            // Success is returned only after InitializeMediaView has been raised synchronously, so
            // subscribers have rebuilt the list before the caller continues.
            return CreationResult.Success;
        }

        /// <summary>
        /// 選択されたAudioPartをMediaに保存する.
        /// </summary>
        /// <param name="part">保存したいパート</param>
        /// <param name="clipName">保存したいメディア名</param>
        /// <param name="selectedTypeTags">選択したTypeタグのリスト</param>
        /// <param name="selectedGenreTags">選択したGenereタグのリスト</param>
        /// <return>作成結果.</return>
        public CreationResult SaveAudioPartToMedia(WIVSMAudioPart part, string clipName, List<string> selectedTypeTags, List<string> selectedGenreTags)
        {
            // KWF4721040 対策: 範囲外の選択が行われた時にnullになっている場合に落ちる可能性がある
            if ((App.MediaManager == null) || (part == null) || string.IsNullOrEmpty(clipName) || (selectedTypeTags == null) || (selectedGenreTags == null) || (App.AudioPlayer == null))
            {
                // Uses the same guards as the MIDI save. There is no note-count, key or tempo step
                // for audio parts.
                return CreationResult.Error;
            }

            // 既存ファイルの削除
            List<string> deleteFiles = new List<string>();
            string tempPath = Path.GetTempPath();
            string effectsPath = Path.Combine(tempPath, "preview_effect.wav");
            deleteFiles.Add(effectsPath);
            string noEffectsPath = null;
            // Only a part whose Type is Audio gets a second render path for audio without effects.
            // Otherwise noEffectsPath stays null, and SetMutableAudioPart later points the clip at
            // the part's own wave file.
            if (part.Type == VSMPartType.Audio)
            {
                noEffectsPath = Path.Combine(tempPath, "preview_noeffect.wav");
                deleteFiles.Add(noEffectsPath);
            }
            // Both temporary files are cleared before rendering, so only files written by this
            // render can be renamed or moved afterwards.
            DeleteFiles(deleteFiles);

            // プレビュー試聴音声の作成
            var makeResult = App.AudioPlayer.MakeAuditionAndClipAudioFile(part, effectsPath, noEffectsPath);
            // A render failure is returned unchanged, as in the MIDI save.
            if (makeResult != CreationResult.Success)
            {
                return makeResult;
            }

            // 登録用Mutableの作成
            MutableClip? mutableClip = App.MediaManager.CreateMutableClip();
            if (mutableClip == null)
            {
                return CreationResult.Error;
            }
            // Audio parts receive only type and genre tags from SetMutableFilter, because its
            // singer and language steps apply to MIDI parts only.
            if (!App.MediaManager.HasMutableClip(mutableClip))
            {
                return CreationResult.Error;
            }

            // フィルタ情報の作成
            if (!SetMutableFilter(part, mutableClip, selectedTypeTags, selectedGenreTags))
            {
                return CreationResult.Error;
            }

            // ファイル情報などの作成
            if (!SetMutableAudioPart(part, mutableClip, noEffectsPath))
            {
                // This fails when the no-effect file cannot be renamed, when the wave path is
                // refused, or when any audio effect cannot be copied.
                return CreationResult.Error;
            }

            // save
            var userClip = mutableClip.Save(clipName, true, out VMMError mediaError);
            // From here on the steps match the MIDI save: save under clipName, check registration,
            // then move the render with effects to audio/preview.wav.
            if (userClip == null || mediaError != VMMError.None)
            {
                return CreationResult.Error;
            }
            if (!App.MediaManager.HasUserClip(userClip))
            {
                return CreationResult.Error;
            }

            // 既存のプレビュー音声ファイルの置き換え
            string dir = Path.GetDirectoryName(userClip.ClipPath);
            if (dir == null)
            {
                return CreationResult.Error;
            }
            string audioDir = Path.Combine(dir, "audio");
            if (string.IsNullOrEmpty(audioDir))
            {
                return CreationResult.Error;
            }
            if (!Directory.Exists(audioDir))
            {
                Directory.CreateDirectory(audioDir);
            }
            try
            {
                string dest = Path.Combine(audioDir, MediaViewModel.PreviewFileName);
                if (string.IsNullOrEmpty(dest))
                {
                    return CreationResult.Error;
                }
                // Only the render with effects becomes the preview. By now the no-effect render
                // has already been renamed by SetMutableAudioPart and is referenced by the clip.
                File.Move(effectsPath, dest, true);
            }
            catch (Exception)
            {
                // CS0168 対策
                return CreationResult.Error;
            }

            // M_MediaView_149, M_MediaView_127
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.InitializeMediaView);

            return CreationResult.Success;
        }

        /// <summary>
        /// 選択したパートからフィルタ情報を作成する.
        /// </summary>
        /// <param name="selectedPart">選択しているパート.</param>
        /// <param name="mutableClip">登録用のメディアデータ.</param>
        /// <param name="selectedTypeTags">選択したTypeタグのリスト</param>
        /// <param name="selectedGenreTags">選択したGenereタグのリスト</param>
        /// <return>成功したかどうか</return>
        private bool SetMutableFilter(WIVSMPart part, MutableClip mutableClip, List<string> selectedTypeTags, List<string> selectedGenreTags)
        {
            // Null inputs fail. Empty tag lists pass and add nothing.
            if ((part == null) || (mutableClip == null) || (selectedTypeTags == null) || (selectedGenreTags == null))
            {
                return false;
            }
            // All tags are added through the clip's Filter; a clip whose Filter is null cannot be
            // tagged, so the step fails.
            var mutableFilter = mutableClip.Filter;
            if (mutableFilter == null)
            {
                return false;
            }

            // タイプタグ情報の作成
            if (!SetMutableFilterType(mutableFilter, selectedTypeTags))
            {
                return false;
            }

            // ジャンルタグ情報の作成
            if (!SetMutableFilterGenre(mutableFilter, selectedGenreTags))
            {
                return false;
            }

            // The pattern match limits singer group, language and singer ID to MIDI parts. For
            // audio parts this block is skipped and only type and genre tags are set. Each of the
            // three MIDI steps must succeed.
            if (part is WIVSMMidiPart midiPart)
            {
                // シンガーグループ情報の作成
                if (!SetMutableFilterSingerGroup(midiPart, mutableFilter))
                {
                    return false;
                }

                // 言語情報の作成
                if (!SetMutableFilterLanguage(midiPart, mutableFilter))
                {
                    return false;
                }

                // シンガー情報の作成
                if (!SetMutableFilterSingerID(midiPart, mutableFilter))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// SingerGroupの作成を行う.
        /// </summary>
        /// <param name="part">選択しているパート.</param>
        /// <param name="mutableFilter">登録用メディアのフィルタ.</param>
        /// <return>成功したかどうか</return>
        private static bool SetMutableFilterSingerGroup(WIVSMMidiPart part, MutableFilter mutableFilter)
        {
            if (part == null || mutableFilter == null)
            {
                // C.f. M_MediaView_156
                return false;
            }
            // C.f. M_MediaView_152
            if (string.IsNullOrEmpty(part.VoiceBankID) && string.IsNullOrEmpty(part.AiVoiceBankID))
            {
                // At least one of the two bank IDs must be set. The branch below picks the ID by
                // IsAi, not by which one is filled.
                return false;
            }

            var db = App.DatabaseManager;
            if (db == null)
            {
                return false;
            }

            string singerName;
            // AI parts look up a Dnn voice bank by AiVoiceBankID and other parts a Dse voice bank
            // by VoiceBankID. An ID that is not found yields null and fails the step.
            if (part.IsAi)
            {
                VoiceBank? vb = db.GetVoiceBankByCompID(part.AiVoiceBankID, VDMVoiceBankType.Dnn);
                if (vb == null)
                {
                    return false;
                }
                singerName = vb.Name;
            }
            else
            {
                VoiceBank? vb = db.GetVoiceBankByCompID(part.VoiceBankID, VDMVoiceBankType.Dse);
                if (vb == null)
                {
                    return false;
                }
                singerName = vb.Name;
            }
            if (string.IsNullOrEmpty(singerName))
            {
                // C.f. M_MediaView_054
                return false;
            }
            // The singer group tag stored is the voice bank's Name; an empty name fails before
            // this call.
            return mutableFilter.AddSingerGroup(singerName);
        }

        /// <summary>
        /// LanguageTagの作成を行う.
        /// </summary>
        /// <param name="part">選択しているパート</param>
        /// <param name="mutableFilter">登録用メディアのフィルタ.</param>
        /// <return>成功したかどうか</return>
        private static bool SetMutableFilterLanguage(WIVSMMidiPart part, MutableFilter mutableFilter)
        {
            if (part == null || mutableFilter == null)
            {
                return false;
            }
            // Language IDs come from the musical editor's view model, reached through the main
            // window, so this step fails when that editor is not present.
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var musicalEditor = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (musicalEditor == null)
            {
                return false;
            }

            if (part.IsAi)
            {
                // C.f. M_MediaView_053, M_MediaView_055
                if (string.IsNullOrEmpty(part.AiVoiceBankID))
                {
                    return false;
                }

                // An AI bank can report several languages. An empty list fails the step, because
                // no language can be tagged.
                List<G2PAManagerLangID> langIDs = musicalEditor.GetG2PALangIDs(part.AiVoiceBankID);
                if (langIDs.Count == 0)
                {
                    return false;
                }

                // Stops at the first ID the filter refuses; IDs added before that one are not
                // removed here.
                foreach (G2PAManagerLangID langID in langIDs)
                {
                    bool success = mutableFilter.AddLanguage((int)langID);
                    if (!success)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // C.f. M_MediaView_081, M_MediaView_102
                if (string.IsNullOrEmpty(part.VoiceBankID))
                {
                    return false;
                }

                // A non-AI bank yields a single language. A result of -1 after the cast is treated
                // as a failed lookup.
                int langID = (int)musicalEditor.GetG2PALangID(part.VoiceBankID);
                if (langID == -1)
                {
                    return false;
                }
                return mutableFilter.AddLanguage(langID);
            }

            // Only the AI branch reaches this point, after all of its languages have been added;
            // the other branch returns directly.
            return true;
        }

        /// <summary>
        /// SingerIDの作成を行う.
        /// </summary>
        /// <param name="part">選択しているパート</param>
        /// <param name="mutableFilter">登録用メディアのフィルタ.</param>
        /// <return>成功したかどうか</return>
        private static bool SetMutableFilterSingerID(WIVSMMidiPart part, MutableFilter mutableFilter)
        {
            if (part == null || mutableFilter == null)
            {
                return false;
            }
            // C.f. M_MediaView_100
            if (string.IsNullOrEmpty(part.VoiceBankID) && string.IsNullOrEmpty(part.AiVoiceBankID))
            {
                return false;
            }
            // Stores the bank ID that matches IsAi. If that ID is empty while the other one is
            // set, the guard above still passes and the empty ID is handed to AddSingerID.
            return mutableFilter.AddSingerID(part.IsAi ? part.AiVoiceBankID : part.VoiceBankID);
        }

        /// <summary>
        /// TypeTagの作成を行う.
        /// </summary>
        /// <param name="mutableFilter">登録用メディアのフィルタ.</param>
        /// <param name="selectedTypeTags">選択したTypeタグのリスト</param>
        /// <return>成功したかどうか</return>
        private static bool SetMutableFilterType(MutableFilter mutableFilter, List<string> selectedTypeTags)
        {
            if (mutableFilter == null || selectedTypeTags == null)
            {
                return false;
            }

            // Tags are added in list order. An empty entry ends the loop with false, and tags
            // added before it stay on the filter.
            foreach (string type in selectedTypeTags)
            {
                // C.f. M_MediaView_108
                if (string.IsNullOrEmpty(type))
                {
                    return false;
                }
                // C.f. M_MediaView_104
                if (!mutableFilter.AddType(type))
                {
                    return false;
                }
            }

            // An empty list returns true with no type tags added.
            return true;
        }

        /// <summary>
        /// GenreTagの作成を行う.
        /// </summary>
        /// <param name="mutableFilter">登録用メディアのフィルタ.</param>
        /// <param name="selectedGenreTags">選択したGenereタグのリスト</param>
        /// <return>成功したかどうか</return>
        private static bool SetMutableFilterGenre(MutableFilter mutableFilter, List<string> selectedGenreTags)
        {
            if (mutableFilter == null || selectedGenreTags == null)
            {
                return false;
            }

            // Same rules as SetMutableFilterType: tags go in list order, an empty entry fails, and
            // an empty list succeeds with nothing added.
            foreach (string genre in selectedGenreTags)
            {
                // C.f. M_MediaView_109
                if (string.IsNullOrEmpty(genre))
                {
                    return false;
                }

                // C.f. M_MediaView_105
                if (!mutableFilter.AddGenre(genre))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// MIDI AIパートの情報を作成する.
        /// </summary>
        /// <param name="part">AIパート.</param>
        /// <param name="mutableClip">登録用のメディアデータ.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableMidiAiPart(WIVSMMidiPart part, MutableClip mutableClip)
        {
            if (part == null || mutableClip == null)
            {
                return false;
            }

            // C.f. M_MediaView_129, M_MediaView_130, M_MediaView_131
            if (string.IsNullOrEmpty(part.StyleName) || string.IsNullOrEmpty(part.StylePresetID) || string.IsNullOrEmpty(part.AiVoiceBankID))
            {
                return false;
            }

            // CreateMidiAiPart is read without a call and yields the new part, or null. The steps
            // below fill it in a fixed order: languages, duration, style name, preset, bank ID,
            // audio effects, MIDI effects, notes, controllers.
            var newMmp = mutableClip.CreateMidiAiPart;
            // C.f. M_MediaView_133, M_MediaView_135, M_MediaView_137
            if (newMmp == null)
            {
                return false;
            }

            // language
            if (!SetMutableMidiPartAiLangID(newMmp, part.AiVoiceBankID))
            {
                return false;
            }

            // The duration is copied from the part's tick length unchanged.
            if (!newMmp.SetDuration(part.DurationTick))
            {
                return false;
            }

            if (!newMmp.SetStyleName(part.StyleName))
            {
                return false;
            }

            if (!newMmp.SetStylePresetID(part.StylePresetID))
            {
                return false;
            }

            // Unlike the non-AI path, the bank is stored with SetAiVoiceBankID, and the languages
            // were added as a list through AddAiLangID.
            if (!newMmp.SetAiVoiceBankID(part.AiVoiceBankID))
            {
                return false;
            }

            if (!SetMutableAudioEffect(part, newMmp))
            {
                return false;
            }

            if (!SetMutableMidiEffect(part, newMmp))
            {
                return false;
            }

            if (!SetMutableNote(part, newMmp))
            {
                return false;
            }

            if (!SetMutableMidiController(part, newMmp))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// パート情報とVocalinoMediaのMutableClipを作成する.
        /// </summary>
        /// <param name="part">選択しているパート.</param>
        /// <param name="mutableClip">登録用のメディアデータ.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableMidiPart(WIVSMMidiPart part, MutableClip mutableClip)
        {
            if (part == null || mutableClip == null)
            {
                return false;
            }

            // C.f. M_MediaView_129, M_MediaView_130, M_MediaView_131
            if (string.IsNullOrEmpty(part.StyleName) || string.IsNullOrEmpty(part.StylePresetID) || string.IsNullOrEmpty(part.VoiceBankID))
            {
                return false;
            }

            // Follows the same order as SetMutableMidiAiPart, but sets one language with SetLangID
            // and stores the bank with SetVoiceBankID.
            var newMmp = mutableClip.CreateMidiPart;
            // C.f. M_MediaView_133, M_MediaView_135, M_MediaView_137
            if (newMmp == null)
            {
                return false;
            }

            // language
            if (!SetMutableMidiPartLangID(newMmp, part.VoiceBankID))
            {
                return false;
            }
            // duration
            if (!newMmp.SetDuration(part.DurationTick))
            {
                return false;
            }

            // styleName
            if (!newMmp.SetStyleName(part.StyleName))
            {
                return false;
            }

            // stylePresetID
            if (!newMmp.SetStylePresetID(part.StylePresetID))
            {
                return false;
            }

            // VoiceBankID
            if (!newMmp.SetVoiceBankID(part.VoiceBankID))
            {
                return false;
            }

            // Audio effects are copied before MIDI effects, notes and controllers; the first
            // helper that fails ends the copy with false.
            if (!SetMutableAudioEffect(part, newMmp))
            {
                return false;
            }
            if (!SetMutableMidiEffect(part, newMmp))
            {
                return false;
            }
            if (!SetMutableNote(part, newMmp))
            {
                return false;
            }
            if (!SetMutableMidiController(part, newMmp))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds every language the musical editor reports for the AI bank to the part itself, in
        /// the same way SetMutableFilterLanguage adds them to the filter. An empty list or any
        /// refused ID fails.
        /// </summary>
        private static bool SetMutableMidiPartAiLangID(MutableMidiPart mutableMidiPart, string aiVoiceBankID)
        {
            // language
            if (mutableMidiPart == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(aiVoiceBankID))
            {
                return false;
            }
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var musicalEditor = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (musicalEditor == null)
            {
                return false;
            }
            // aiVoiceBankIDから LangIDs を取得
            List<G2PAManagerLangID> langIDs = musicalEditor.GetG2PALangIDs(aiVoiceBankID);
            if (langIDs.Count == 0)
            {
                return false;
            }
            foreach (var langID in langIDs)
            {
                if (!mutableMidiPart.AddAiLangID((int)langID))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The non-AI counterpart: it looks up the single language for voiceBankID and stores it
        /// with SetLangID, and -1 from the lookup fails.
        /// </summary>
        private static bool SetMutableMidiPartLangID(MutableMidiPart mutableMidiPart, string voiceBankID)
        {
            // language
            if (mutableMidiPart == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(voiceBankID))
            {
                return false;
            }
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var musicalEditor = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (musicalEditor == null)
            {
                return false;
            }
            int langID = (int)musicalEditor.GetG2PALangID(voiceBankID);
            if (langID == -1)
            {
                return false;
            }
            return mutableMidiPart.SetLangID(langID);
        }


        /// <summary>
        /// Audio Partの情報を作成する.
        /// </summary>
        /// <param name="part">選択しているaudio part.</param>
        /// <param name="mutableClip">登録用のメディアデータ.</param>
        /// <param name="path">ファイルのパス.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableAudioPart(WIVSMAudioPart part, MutableClip mutableClip, string path)
        {
            if (part == null || mutableClip == null)
            {
                return false;
            }

            // CreateAudioPart is read without a call, like the MIDI variants, and a null result
            // fails.
            var newMap = mutableClip.CreateAudioPart;
            if (newMap == null)
            {
                return false;
            }

            // wavFilePath
            if (!string.IsNullOrEmpty(path))
            {
                // With a no-effect render, that file is renamed inside the temp folder to the
                // part's own wave file name, and the new path is stored. For example,
                // Temp\preview_noeffect.wav and a part file named take.wav become Temp\take.wav.
                string newDir = Path.GetDirectoryName(path);
                if (newDir == null)
                {
                    return false;
                }
                string wavFileName = Path.GetFileName(part.GetWaveFilePath());
                string newPath = Path.Combine(newDir, wavFileName);

                // ファイル名変更
                List<string> deleteFiles = new List<string>();
                // Any file already at the target name is deleted first, because File.Move without
                // overwrite throws when the destination exists.
                deleteFiles.Add(newPath);
                DeleteFiles(deleteFiles);
                try
                {
                    // A failed rename returns false and leaves the no-effect render under its
                    // temporary name.
                    File.Move(path, newPath);
                }
                catch (Exception)
                {
                    // CS0168 対策
                    return false;
                }

                if (!newMap.SetWavFilePath(newPath))
                {
                    return false;
                }
            }
            else
            {
                // C.f. M_MediaView_151
                string wavFilePath = part.GetWaveFilePath();
                if (!newMap.SetWavFilePath(wavFilePath))
                {
                    return false;
                }
            }
            // Audio effects are the only extra data an audio part gets; it has no notes or
            // controllers.
            if (!SetMutableAudioEffect(part, newMap))
            {
                return false;
            }
            return true;
        }

        // ファイルの削除
        private static void DeleteFiles(List<string> paths)
        {
            // Works on a best-effort basis: null or empty paths are skipped, and any exception
            // from a delete is swallowed, so one failing file does not stop the rest and callers
            // never see an error.
            foreach (string path in paths)
            {
                if (string.IsNullOrEmpty(path)) { continue; }

                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception)
                {
                    // CS0168 対策
                }
            }
        }

        /// <summary>
        /// AudioEffectの例外処理コード
        /// </summary>
        /// <param name="part">part.</param>
        /// <param name="mutablePartBase">AudioPart MidiPart.</param>
        /// <return>成功したかどうか</return>
        private static bool SetMutableAudioEffect(WIVSMPart part, PartBase mutablePartBase)
        {
            if (part == null || mutablePartBase == null)
            {
                return false;
            }
            var effectManager = part.EffectManager;
            if (effectManager == null)
            {
                return false;
            }
            // Effects are read by index, and each is inserted at the same index i, which keeps the
            // part's effect order in the clip.
            ulong audioEffectCount = effectManager.NumAudioEffect;
            for (ulong i = 0; i < audioEffectCount; i++)
            {
                // WIVSMEffectManager内のすべてのオーディオエフェクトを走査
                var effect = effectManager.GetAudioEffect(i);
                if (effect == null)
                {
                    return false;
                }

                // AudioEffect部分作成。
                if (string.IsNullOrEmpty(effect.Id))
                {
                    return false;
                }
                MutableAudioEffect? mutableEffect = null;

                // Insertion goes through the concrete part type. A PartBase that is neither a
                // MutableMidiPart nor a MutableAudioPart leaves mutableEffect null and fails.
                if (mutablePartBase is MutableMidiPart) {
                    mutableEffect = (mutablePartBase as MutableMidiPart)?.InsertAudioEffect(i, effect.Id);
                }
                else if (mutablePartBase is MutableAudioPart) {
                    mutableEffect =   (mutablePartBase as MutableAudioPart)?.InsertAudioEffect(i, effect.Id);
                }

                // Bypass is written as a parameter of its own before the effect's values, so each
                // copied effect starts with a Bypass entry.
                if (mutableEffect == null)
                {
                    return false;
                }

                // ByPass
                if (!SetMutableEffectBypass(effect, mutableEffect))
                {
                    return false;
                }

                // Parameterを作成
                if (!SetMutableEffectParameter(effect, mutableEffect))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// ByPassの挿入を行う.
        /// </summary>
        /// <param name="vsmEffect">part内のeffect.</param>
        /// <param name="mutableEffect">INSERTするMutableEffect</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableEffectBypass(WIVSMEffect vsmEffect, MutableEffect mutableEffect)
        {
            if (vsmEffect == null || mutableEffect == null)
            {
                return false;
            }

            // Parameterを作成
            var bypassParameter = mutableEffect.AddParameter("Bypass");
            if (bypassParameter == null)
            {
                return false;
            }
            // The flag is stored as the integer of BypassInfo.Status ON or OFF. Apart from null
            // inputs, only a null from AddParameter makes this return false.
            var status = vsmEffect.IsBypassed ? BypassInfo.Status.ON : BypassInfo.Status.OFF;
            bypassParameter.SetValueInt((int)status);

            return true;
        }

        /// <summary>
        /// Parameterの挿入を行う.
        /// </summary>
        /// <param name="vsmEffect">part内のeffect.</param>
        /// <param name="mutableEffect">INSERTするMutableEffect</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableEffectParameter(WIVSMEffect vsmEffect, MutableEffect mutableEffect)
        {
            if (vsmEffect == null || mutableEffect == null)
            {
                return false;
            }

            // Values are copied in index order, and each one's own Name becomes the parameter
            // name. A null value or an empty name fails.
            ulong parameterCount = vsmEffect.NumValue;
            for (ulong j = 0; j < parameterCount; j++)
            {
                var valueByIndex = vsmEffect.GetValueByIndex(j);
                if (valueByIndex == null)
                {
                    return false;
                }
                string name = valueByIndex.Name;
                if (string.IsNullOrEmpty(name))
                {
                    return false;
                }
                // typeによって値を引数にいれて設定
                MutableEffectParameter? effectParam = mutableEffect.AddParameter(name);
                if (effectParam == null)
                {
                    return false;
                }
                // Int, Float and String are the only types copied. Any other VSMEffectValueType
                // fails the whole effect, and so does a String value whose raw string is null.
                switch (valueByIndex.Type)
                {
                    case VSMEffectValueType.Int:
                        effectParam.SetValueInt(valueByIndex.RawInt);
                        break;
                    case VSMEffectValueType.Float:
                        effectParam.SetValueFloat(valueByIndex.RawFloat);
                        break;
                    case VSMEffectValueType.String:
                        if (valueByIndex.RawString == null)
                        {
                            return false;
                        }
                        effectParam.SetValueString(valueByIndex.RawString);
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// MidiEffectの例外処理コード.
        /// </summary>
        /// <param name="part">part.</param>
        /// <param name="mutableMidiPart">INSERTするMutableMidiPart</param>
        /// <return>成功したかどうか</return>
        private static bool SetMutableMidiEffect(WIVSMMidiPart part, MutableMidiPart mutableMidiPart)
        {
            if (part == null || mutableMidiPart == null)
            {
                return false;
            }

            var effectManager = part.EffectManager;
            if (effectManager == null)
            {
                return false;
            }

            // Same structure as the audio-effect copy, but reads effects through
            // GetMidiEffectByIndex and inserts them at index i with InsertMidiEffect; bypass and
            // values are copied with the same helpers.
            ulong midiEffectCount = effectManager.NumMidiEffect;
            for (ulong i = 0; i < midiEffectCount; i++)
            {
                // WIVSMEffectManager内のすべてのMIDIエフェクトを走査
                var effect = effectManager.GetMidiEffectByIndex(i);
                if (effect == null)
                {
                    return false;
                }

                // effectの部分を作成。
                if (string.IsNullOrEmpty(effect.Id))
                {
                    return false;
                }
                MutableMidiEffect? mutableEffect = mutableMidiPart.InsertMidiEffect(i, effect.Id);
                if (mutableEffect == null)
                {
                    return false;
                }

                // ByPass
                if (!SetMutableEffectBypass(effect, mutableEffect))
                {
                    return false;
                }

                // Parameterの作成
                if (!SetMutableEffectParameter(effect, mutableEffect))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// MutableClip内のMutableMidiPart作成およびINSERTを行う.
        /// </summary>
        /// <param name="part">part.</param>
        /// <param name="mutableMidiPart">INSERTするMutableMidiPart</param>
        /// <return>成功したかどうか</return>
        private static bool SetMutableNote(WIVSMMidiPart part, MutableMidiPart mutableMidiPart)
        {
            if (part == null || mutableMidiPart == null)
            {
                return false;
            }

            // Notes are copied in index order. Any note that fails aborts the whole part, so the
            // save goes ahead only when every note converts.
            ulong noteCount = part.NumNotes;
            for (ulong j = 0; j < noteCount; j++)
            {
                // Noteを走査
                var note = part.GetNote(j);
                // A null note fails. Its position and duration ticks are passed on unchanged, and
                // a note missing either its lyric or its phonemes also fails.
                if (note == null)
                {
                    return false;
                }

                // relpos取得
                VSMRelTick relTick = note.RelPosTick;
                // duration取得
                VSMRelTick durTick = note.DurationTick;

                // Lyric Phoneme取得
                if (string.IsNullOrEmpty(note.Lyric) || string.IsNullOrEmpty(note.Phonemes))
                {
                    return false;
                }

                // Noteを作る(INSERT)
                MutableNote? mu_note = mutableMidiPart.InsertNote(relTick, durTick, note.Lyric, note.Phonemes, note.LangID);
                // After the note exists, its settings are applied in a fixed sequence: protection,
                // AI vibrato flag, number and velocity, expression, AI expression, vibrato, Dvqm,
                // singing skill, direct pitch.
                if (mu_note == null)
                {
                    return false;
                }

                // 枠CHECKを追加.
                if (!mu_note.SetProtected(note.IsProtected))
                {
                    return false;
                }

                // AiVibrato有効/無効を追加.
                if (!mu_note.SetAiVibratoEnabled(note.IsAiVibratoEnabled))
                {
                    return false;
                }

                //ここからはFALLなどの編集項目.
                // NoteEventを挿入(C.f. M_MediaView_076)
                if (!SetMutableNoteEvent(note, mu_note))
                {
                    return false;
                }

                // NoteExpressionを追加(C.f. M_MediaView_077)
                if (!SetMutableNoteExpression(note, mu_note))
                {
                    return false;
                }

                // AI Note Expression を追加
                // C.f. M_MediaView_206
                if (!SetMutableAiNoteExpression(note, mu_note))
                {
                    return false;
                }

                // VibratoEventを挿入(C.f. M_MediaView_075)
                if (!SetMutableVibrato(note, mu_note))
                {
                    return false;
                }

                // Dvqm挿入(C.f. M_MediaView_078 M_MediaView_079)
                if (!SetMutableDvqm(note, mu_note))
                {
                    return false;
                }

                // SingingSkill(DVQH)を挿入(C.f. M_MediaView_080)
                if (!SetMutableSingingSkill(note, mu_note))
                {
                    return false;
                }

                // DirectPitchを挿入
                if (!SetMutableDirectPitch(note, mu_note))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// ここからはNote部分
        /// </summary>
        /// <param name="vsmNote">INSERTするVSMNote</param>
        /// <param name="mutableNote">INSERTするMutableNote.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableNoteEvent(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            // Both the note number and the velocity must be accepted; the number is set first.
            if (vsmNote == null || mutableNote == null)
            {
                return false;
            }
            // NoteEventを挿入.
            if (!mutableNote.SetNumber(vsmNote.NoteNumber))
            {
                return false;
            }

            if (!mutableNote.SetVelocity(vsmNote.NoteVelocity))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// NoteExpressionを追加.
        /// </summary>
        /// <param name="vsmNote">INSERTするVSMNote</param>
        /// <param name="mutableNote">INSERTするMutableNote.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableNoteExpression(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (vsmNote == null || mutableNote == null)
            {
                return false;
            }
            // NoteExpressionを追加
            VSMNoteExpression noteExpression = vsmNote.GetNoteExpression();
            // Seven values from GetNoteExpression are copied in order, and the first setter that
            // returns false stops the rest.
            if (!mutableNote.SetAccent(noteExpression.Accent))
            {
                return false;
            }
            if (!mutableNote.SetBendDepth(noteExpression.BendDepth))
            {
                return false;
            }
            if (!mutableNote.SetBendLength(noteExpression.BendLength))
            {
                return false;
            }
            if (!mutableNote.SetDecay(noteExpression.Decay))
            {
                return false;
            }
            if (!mutableNote.SetOpening(noteExpression.Opening))
            {
                return false;
            }
            if (!mutableNote.SetFallPort(noteExpression.FallPort))
            {
                return false;
            }
            if (!mutableNote.SetRisePort(noteExpression.RisePort))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// AI NoteExpressionを追加.
        /// </summary>
        /// <param name="vsmNote">INSERTするVSMNote</param>
        /// <param name="mutableNote">INSERTするMutableNote.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableAiNoteExpression(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (vsmNote == null || mutableNote == null)
            {
                return false;
            }

            // AI NoteExpression を追加
            VSMAiNoteExpression aiNoteExpression = vsmNote.GetAiNoteExpression();
            // Twelve AI expression values are copied in order. Every note gets both expression
            // sets, whether or not its part is AI.
            if (!mutableNote.SetPitchFine(aiNoteExpression.PitchFine))
            {
                return false;
            }
            if (!mutableNote.SetPitchDriftStart(aiNoteExpression.PitchDriftStart))
            {
                return false;
            }
            if (!mutableNote.SetPitchDriftEnd(aiNoteExpression.PitchDriftEnd))
            {
                return false;
            }
            if (!mutableNote.SetPitchScalingCenter(aiNoteExpression.PitchScalingCenter))
            {
                return false;
            }
            if (!mutableNote.SetPitchScalingOrigin(aiNoteExpression.PitchScalingOrigin))
            {
                return false;
            }
            if (!mutableNote.SetPitchTransitionStart(aiNoteExpression.PitchTransitionStart))
            {
                return false;
            }
            if (!mutableNote.SetPitchTransitionEnd(aiNoteExpression.PitchTransitionEnd))
            {
                return false;
            }
            if (!mutableNote.SetAmplitudeWhole(aiNoteExpression.AmplitudeWhole))
            {
                return false;
            }
            if (!mutableNote.SetAmplitudeStart(aiNoteExpression.AmplitudeStart))
            {
                return false;
            }
            if (!mutableNote.SetAmplitudeEnd(aiNoteExpression.AmplitudeEnd))
            {
                return false;
            }
            if (!mutableNote.SetVibratoLeadingDepth(aiNoteExpression.VibratoLeadingDepth))
            {
                return false;
            }
            if (!mutableNote.SetVibratoFollowingDepth(aiNoteExpression.VibratoFollowingDepth))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// VibratoEventを挿入.
        /// </summary>
        /// <param name="vsmNote">INSERTするVSMNote</param>
        /// <param name="mutableNote">INSERTするMutableNote.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableVibrato(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (vsmNote == null || mutableNote == null)
            {
                return false;
            }
            // 必要な情報2個
            MutableVibrato? muVib = mutableNote.Vibrato;
            // The note's own Vibrato object is filled in place. Its type must map, None included,
            // before the duration and the events are set.
            if (muVib == null)
            {
                return false;
            }
            VMMVibratoType vibratoType;
            if (!VSMVibratoTypeToVMMVibratoType(vsmNote.VibratoType, out vibratoType))
            {

                return false;
            }
            if (!muVib.SetType(vibratoType))
            {
                return false;
            }
            if (!muVib.SetDuration(vsmNote.VibratoDurationTick))
            {
                return false;
            }
            // Vibratoのリストを作る
            int eventCount = Enum.GetValues(typeof(VSMVibratoEventType)).Length;
            // Event types are walked by casting 0..count-1 to VSMVibratoEventType. Each one must
            // map to Depth or Rate, or the whole vibrato step fails.
            for (int i = 0; i < eventCount; i++)
            {
                VSMVibratoEventType vsmEventType = (VSMVibratoEventType)i;

                // VibratoParameterTypeに変換
                VMMVibratoParameterType vibParamType;
                if (!GetVibratoParameterType(vsmEventType, out vibParamType))
                {
                    return false;
                }

                // VibratoEventを挿入する処理
                ulong numVibratoEventCount = vsmNote.GetNumVibratoEvent(vsmEventType);
                // For each event type, events are copied in index order. Each must exist and be
                // confirmed by HasVibratoEvent before InsertParameter adds its position and value.
                for (ulong j = 0; j < numVibratoEventCount; j++)
                {
                    var vib = vsmNote.GetVibratoEvent(vsmEventType, j);
                    if (vib == null) { return false; }

                    if (!vsmNote.HasVibratoEvent(vsmEventType, vib))
                    {
                        return false;
                    }

                    // 外から渡したリストに INSERT する
                    if (muVib.InsertParameter(vibParamType, vib.RelPosTick, vib.Value) == null)
                    {
                        return false;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// VSMベースのVibratoのEventTypeをMutableベースに変換.
        /// </summary>
        /// <param name="vsmEventType">VibratoのEventType</param>
        /// <param name="vmmParamType">Mutable用Parameter.</param>
        /// <return>成功したかどうか.</return>
        private static bool GetVibratoParameterType(VSMVibratoEventType vsmEventType, out VMMVibratoParameterType vmmParamType)
        {
            // The out value is set to Depth first, so it is assigned even when false is returned;
            // callers must check the result.
            vmmParamType = VMMVibratoParameterType.Depth;
            switch (vsmEventType)
            {
                case VSMVibratoEventType.Depth:
                    vmmParamType = VMMVibratoParameterType.Depth;
                    return true;
                case VSMVibratoEventType.Rate:
                    vmmParamType = VMMVibratoParameterType.Rate;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// V5Note内のDvqmをMutableClip内に挿入する.
        /// </summary>
        /// <param name="vsmNote">INSERTするVSMNote</param>
        /// <param name="mutableNote">INSERTするMutableNote.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableDvqm(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (vsmNote == null || mutableNote == null)
            {
                return false;
            }

            // 必要な情報2個
            DatabaseManager? dbMn = App.DatabaseManager;
            // Dvqm databases are resolved through the database manager, and the track editor view
            // model must also be found, or the step fails.
            if (dbMn == null)
            {
                return false;
            }
            // CHECK
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var trackEditor = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (trackEditor == null)
            {
                return false;
            }

            // UtauShapeとOnRhythmの2つをループで取りこみ
            for (int i = 0; i < 2; i++)
            {
                // Pass 0 uses isProtect true and pass 1 uses false, so each note copies both of
                // its Dvqm entries in that order.
                bool isProtect = false;
                if (i == 0)
                {
                    isProtect = true;
                }

                WIVSMDvqm? vsmDvqm = vsmNote.GetDvqm(isProtect);
                if (vsmDvqm == null)
                {
                    return false;
                }
                MutableDvqm? muDvqm = mutableNote.GetDvqm(isProtect);
                if (muDvqm == null)
                {
                    return false;
                }

                DvqmDB? dvqmDb = dbMn.GetDvqmDBByID(vsmDvqm.DBID);
                // When the DB ID or the property is not found, that entry is left as the mutable
                // note supplies it and the pass still succeeds. Only entries that are found get
                // the comp ID, level names, protect flag, speed and top factor.
                if (dvqmDb != null)
                {
                    muDvqm.SetCompID(dvqmDb.CompID);
                    DvqmProperty? dvqmProperty = dvqmDb.GetDvqmPropertyByID(isProtect, vsmDvqm.NameID);
                    if (dvqmProperty != null)
                    {
                        ulong levelNameCount = dvqmProperty.NumLevelNames;
                        // Level names are copied in index order, and an empty name fails.
                        for (ulong j = 0; j < levelNameCount; j++)
                        {
                            var levelName = dvqmProperty.GetLevelName(j);
                            if (string.IsNullOrEmpty(levelName))
                            {
                                return false;
                            }

                            if (!muDvqm.AddLevelName(levelName))
                            {
                                return false;
                            }
                        }
                        muDvqm.SetProtect(vsmDvqm.IsProtect);
                        if (!muDvqm.SetSpeed(vsmDvqm.Speed))
                        {
                            return false;
                        }
                        if (!muDvqm.SetTopFactor(vsmDvqm.TopFactor))
                        {
                            return false;
                        }
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// v5NoteのSingingSkillをInsertする.
        /// </summary>
        /// <param name="vsmNote">INSERTするVSMNote</param>
        /// <param name="mutableNote">INSERTするMutableNote.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableSingingSkill(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (vsmNote == null || mutableNote == null)
            {
                return false;
            }
            MutableSingingSkill? mutableSingingSkill = mutableNote.SingingSkill;
            if (mutableSingingSkill == null)
            {
                return false;
            }
            // Copies the duration, then the pre weight, then the post weight from the note's
            // weight values; any refused value fails.
            if (!mutableSingingSkill.SetDuration(vsmNote.HmmWeightDuration))
            {
                return false;
            }
            if (!mutableSingingSkill.SetPreWeight(vsmNote.PreHmmWeight))
            {
                return false;
            }
            if (!mutableSingingSkill.SetPostWeight(vsmNote.PostHmmWeight))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// V5NoteのDirectPitchをInsertする.
        /// </summary>
        /// <param name="vsmNote">INSERTするVSMNote</param>
        /// <param name="mutableNote">INSERTするMutableNote.</param>
        /// <return>成功したかどうか.</return>
        private static bool SetMutableDirectPitch(WIVSMNote vsmNote, MutableNote mutableNote)
        {
            if (vsmNote == null || mutableNote == null)
            {
                return false;
            }
            // C.f. M_MediaView_082, M_MediaView_083
            foreach (VSMDirectPitchData data in vsmNote.DirectPitches)
            {
                // Each point is passed on as its tick and value. A note with no direct pitch data
                // returns true without any calls.
                bool success = mutableNote.SetDirectPitch(data.Tick, data.Value);
                if (!success)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// MediaClip内のMidiController挿入を行う.
        /// </summary>
        /// <param name="part">part.</param>
        /// <param name="mutableMidiPart">INSERTするMutableMidiPart</param>
        /// <return>成功したかどうか</return>
        private static bool SetMutableMidiController(WIVSMMidiPart part, MutableMidiPart mutableMidiPart)
        {
            if (part == null || mutableMidiPart == null)
            {
                return false;
            }

            // Controller types are walked in enum order. A type with no mapping, such as
            // DynamicsHmm, is skipped and does not fail, unlike an unmapped vibrato event type.
            var controllerTypes = Enum.GetValues(typeof(VSMControllerType));
            foreach (VSMControllerType controllerType in controllerTypes)
            {
                VMMMidiControllerType vType;

                // C.f. M_MediaView_065
                if (VSMControllerTypeToVMMControllerType(controllerType, out vType))
                {

                    // Every mapped type gets a controller, even when the part has no events for
                    // it. Events are then inserted in index order with their position and value.
                    MutableMidiController? muController = mutableMidiPart.AddMidiController(vType);
                    if (muController == null)
                    {
                        return false;
                    }
                    // コントローラーイベントの挿入
                    ulong numController = part.GetNumController(controllerType);
                    for (ulong j = 0; j < numController; j++)
                    {
                        var conEvent = part.GetController(controllerType, j);
                        if (conEvent == null)
                        {
                            return false;
                        }

                        if (muController.InsertEvent(conEvent.RelPosTick, conEvent.Value) == null)
                        {
                            return false;
                        }
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// VibratoTypeをMutable用に変換する.
        /// </summary>
        /// <param name="vsmType">VSMのVibratoType</param>
        /// <param name="vmmType">MutableのVibratoType.</param>
        /// <return>成功したかどうか.</return>
        private static bool VSMVibratoTypeToVMMVibratoType(VSMVibratoType vsmType, out VMMVibratoType vmmType)
        {
            // None is mapped as well, so only a value outside these seventeen cases fails, and
            // vmmType is then None.
            vmmType = VMMVibratoType.None;
            switch (vsmType)
            {
                case VSMVibratoType.Extreme_1:
                    vmmType = VMMVibratoType.Extreme1;
                    return true;
                case VSMVibratoType.Extreme_2:
                    vmmType = VMMVibratoType.Extreme2;
                    return true;
                case VSMVibratoType.Extreme_3:
                    vmmType = VMMVibratoType.Extreme3;
                    return true;
                case VSMVibratoType.Extreme_4:
                    vmmType = VMMVibratoType.Extreme4;
                    return true;
                case VSMVibratoType.Fast_1:
                    vmmType = VMMVibratoType.Fast1;
                    return true;
                case VSMVibratoType.Fast_2:
                    vmmType = VMMVibratoType.Fast2;
                    return true;
                case VSMVibratoType.Fast_3:
                    vmmType = VMMVibratoType.Fast3;
                    return true;
                case VSMVibratoType.Fast_4:
                    vmmType = VMMVibratoType.Fast4;
                    return true;
                case VSMVibratoType.None:
                    vmmType = VMMVibratoType.None;
                    return true;
                case VSMVibratoType.Normal_1:
                    vmmType = VMMVibratoType.Normal1;
                    return true;
                case VSMVibratoType.Normal_2:
                    vmmType = VMMVibratoType.Normal2;
                    return true;
                case VSMVibratoType.Normal_3:
                    vmmType = VMMVibratoType.Normal3;
                    return true;
                case VSMVibratoType.Normal_4:
                    vmmType = VMMVibratoType.Normal4;
                    return true;
                case VSMVibratoType.Slight_1:
                    vmmType = VMMVibratoType.Slight1;
                    return true;
                case VSMVibratoType.Slight_2:
                    vmmType = VMMVibratoType.Slight2;
                    return true;
                case VSMVibratoType.Slight_3:
                    vmmType = VMMVibratoType.Slight3;
                    return true;
                case VSMVibratoType.Slight_4:
                    vmmType = VMMVibratoType.Slight4;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// VSM用のController種類をMutable用に変換する.
        /// </summary>
        /// <param name="vsmType">インスタンス.</param>
        /// <param name="vmmType">Mutable用コントローラー.</param>
        /// <return>成功したかどうか.</return>
        private static bool VSMControllerTypeToVMMControllerType(VSMControllerType vsmType, out VMMMidiControllerType vmmType)
        {
            // Fifteen types map by name. DynamicsHmm and any other value return false with vmmType
            // left at Air, and SetMutableMidiController skips those types.
            vmmType = VMMMidiControllerType.Air;
            switch (vsmType)
            {
                case VSMControllerType.Air:
                    vmmType = VMMMidiControllerType.Air;
                    return true;
                case VSMControllerType.Breathiness:
                    vmmType = VMMMidiControllerType.Breathiness;
                    return true;
                case VSMControllerType.Brightness:
                    vmmType = VMMMidiControllerType.Brightness;
                    return true;
                case VSMControllerType.Character:
                    vmmType = VMMMidiControllerType.Character;
                    return true;
                case VSMControllerType.Clearness:
                    vmmType = VMMMidiControllerType.Clearness;
                    return true;
                case VSMControllerType.Dynamics:
                    vmmType = VMMMidiControllerType.Dynamics;
                    return true;
                case VSMControllerType.Exciter:
                    vmmType = VMMMidiControllerType.Exciter;
                    return true;
                case VSMControllerType.Growl:
                    vmmType = VMMMidiControllerType.Growl;
                    return true;
                case VSMControllerType.PitchBend:
                    vmmType = VMMMidiControllerType.PitchBend;
                    return true;
                case VSMControllerType.PitchBendSens:
                    vmmType = VMMMidiControllerType.PitchBendSens;
                    return true;
                case VSMControllerType.Portamento:
                    vmmType = VMMMidiControllerType.Portamento;
                    return true;
                case VSMControllerType.XSynth:
                    vmmType = VMMMidiControllerType.XSynth;
                    return true;
                case VSMControllerType.Expression:
                    vmmType = VMMMidiControllerType.Expression;
                    return true;
                case VSMControllerType.S5Air:
                    vmmType = VMMMidiControllerType.S5Air;
                    return true;
                case VSMControllerType.S5Character:
                    vmmType = VMMMidiControllerType.S5Character;
                    return true;
                case VSMControllerType.DynamicsHmm:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Clipの情報をまとめて取得する.
        /// </summary>
        /// <param name="mediaManager">MediaManager</param>
        /// <returns>MediaInfoの情報</returns>
        private static List<MediaInfo> GetMediaList(MediaManager mediaManager)
        {
            // A null manager gives an empty list. Clips whose MediaInfo fails IsValid are dropped,
            // so searches never see them.
            List<MediaInfo> list = new List<MediaInfo>();
            if (mediaManager != null)
            {
                foreach (var clip in mediaManager.AllClipEnumerator())
                {
                    MediaInfo info = new MediaInfo(clip);
                    if (info.IsValid())
                    {
                        list.Add(info);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 一つ上位のタグで絞り込むことが可能なタグが絞り込まれ、さらに、指定された文字列で絞り込まれた情報を返す.
        /// </summary>
        /// <param name="selectedTags">検索条件(上から順番に検索条件によって絞り込まれます).</param>
        /// <param name="text">検索テキスト検索条件.</param>
        /// <returns>selectedTagsとtextで検索した結果のメディアリスト.</returns>
        public static SearchResult SearchWithSelectedTags(List<MediaTagSet> selectedTags, string text)
        {
            // 仕様 1-210
            MediaManager? mediaManager = App.MediaManager;
            // A missing media manager or a null selection returns a default SearchResult, whose
            // two lists are null.
            if (mediaManager == null || selectedTags == null)
            {
                return new SearchResult();
            }
            // tags collects the tag choices offered at each level. selectedTags must have at least
            // five entries, because indexes 0 to 4 are read below.
            List<MediaTagSet> tags = MediaTagSet.CreateMediaTagSets();

            // 検索単語の作成.
            string[] words = Array.Empty<string>();
            if (text != null)
            {
                text = text.ToLower(CultureInfo.InvariantCulture);
                text = text.Replace("　", " ", StringComparison.InvariantCulture);  // 全角スペースを半角スペースに変換
                text = text.Trim();
                words = text.Split(' ');
            }

            List<MediaInfo> allMediaList = GetMediaList(mediaManager);

            // タグを全て検索.
            foreach (MediaInfo media in allMediaList)
            {
                // Levels 0 and 1 collect tags from every clip, so their choices are never narrowed
                // and the selections for them are kept exactly as given.
                tags[0].UnionWith(media.Filter);
            }
            var selectedVisibleTags = MediaTagSet.CreateMediaTagSets();
            selectedVisibleTags[0] = selectedTags[0];

            // 1を通した後、タグを絞り込む.
            foreach (MediaInfo media in allMediaList)
            {
                tags[1].UnionWith(media.Filter);
            }
            selectedVisibleTags[1] = selectedTags[1];

            // タグを絞り込む.
            foreach (MediaInfo media in allMediaList)
            {
                // Level 2 collects tags only from clips that match the level 0 and level 1
                // selections. The level 2 selection is then intersected with those tags, so a
                // chosen tag that no such clip has drops out.
                if (selectedVisibleTags[0].Match(media.Filter) && selectedVisibleTags[1].Match(media.Filter))
                {
                    tags[2].UnionWith(media.Filter);
                }
            }
            selectedVisibleTags[2] = selectedTags[2].IntersectionWith(tags[2]);

            // 絞りこむ為の情報.
            foreach (MediaInfo media in allMediaList)
            {
                // The same cascade goes one level deeper: level 3 uses clips matching levels 0 to
                // 2, and the genre level 4 uses clips matching levels 0 to 3.
                if (selectedVisibleTags[0].Match(media.Filter) &&
                    selectedVisibleTags[1].Match(media.Filter) &&
                    selectedVisibleTags[2].Match(media.Filter))
                {
                    tags[3].UnionWith(media.Filter);
                }
            }
            selectedVisibleTags[3] = selectedTags[3].IntersectionWith(tags[3]);

            // さらに絞り込む for Genre。
            foreach (MediaInfo media in allMediaList)
            {
                if (selectedVisibleTags[0].Match(media.Filter) &&
                    selectedVisibleTags[1].Match(media.Filter) &&
                    selectedVisibleTags[2].Match(media.Filter) &&
                    selectedVisibleTags[3].Match(media.Filter))
                {
                    tags[4].UnionWith(media.Filter);
                }
            }
            selectedVisibleTags[4] = selectedTags[4].IntersectionWith(tags[4]);

            List<MediaInfo> visibleMediaList = allMediaList.Where(media =>
            {
                // A clip is visible only when it matches the narrowed selection for every tag type
                // in MediaTag.AllTagTypes, indexed by the type's integer value, and its name
                // contains every search word.
                foreach (TagType tagType in MediaTag.AllTagTypes)
                {
                    if (!selectedVisibleTags[(int)tagType].Match(media.Filter))
                    {
                        return false;
                    }
                }

                bool Match()
                {
                    // words is empty only when text was null; then every clip that matches the
                    // tags is shown.
                    if (words.Length == 0)
                    {
                        return true;
                    }
                    foreach (string word in words)
                    {
                        // Case is ignored by lowering the name with the invariant culture. A clip
                        // with a null or empty name fails whenever there is any word.
                        if (string.IsNullOrEmpty(media.Name) || !media.Name.ToLower(CultureInfo.InvariantCulture).Contains(word, StringComparison.InvariantCulture))
                        {
                            return false;
                        }
                    }
                    return true;
                }

                return Match();
            }).ToList();

            // VisibleTags holds the tags offered at each level, not the narrowed selection, so
            // callers rebuild the available tag choices from it.
            return new SearchResult { VisibleMediaList = visibleMediaList, VisibleTags = tags };
        }

        /// <summary>
        /// 指定したタグリストをソートする.
        /// </summary>
        /// <param name="tagType">指定する検索タグ.</param>
        /// <param name="sortOrder">ソート順.</param>
        public void SortTagList(TagType tagType, SortOrder sortOrder)
        {
            // Sorts the list object the property holds, in place. For an unmapped tag type this
            // sorts a throwaway empty list and has no effect.
            List<string> tagList = TagTypeToTagList(tagType);
            if (tagList == null)
            {
                return;
            }
            // Descending is an ascending case-insensitive ordinal sort followed by a reverse; for
            // example, b, A, c becomes c, b, A.
            switch (sortOrder)
            {
                case SortOrder.Asc:
                    tagList.Sort(StringComparer.OrdinalIgnoreCase);
                    break;
                case SortOrder.Desc:
                    {
                        tagList.Sort(StringComparer.OrdinalIgnoreCase);
                        tagList.Reverse();
                        break;
                    }
            }
        }

        //////////////////////////////////////////////////////////////////////////
        // Clipのトラックへコピー

        /// <summary>
        /// 選択しているパートへの挿入の仕方は、3つあり、
        /// 1つ目は、MediaBrowserのメディアタブが選択されているかどうかによって挿入するトラックが変わる.
        /// 2つ目は、(シンガーグループフィルタなどにの絞込みによって同じシンガーが生成できなくなってしまう場合の)シンガーテーブルからシンガーを検索し、オートシンガー変更を使用して、
        /// 選択したメディアで使用されているシンガーへ変更するかの2つがあり、メディアブラウザのチェックボックスによって制御される.
        /// 3つ目にトラックの最上部と最下部での挿入位置の調整を行っている.
        /// 上下移動に対する最大値・最小値は、設定画面からの変更を行うことが可能.
        /// </summary>
        /// <param name="clip">トラックへコピーするクリップ.</param>
        public static void PasteClipToTrack(Clip clip)
        {
            // Does nothing when the main window or the track editor view model is missing;
            // otherwise the clip is handed to the track editor unchanged.
            if ((Application.Current?.MainWindow is MainWindow mainWindow) && (mainWindow.xTrackEditorDiv?.DataContext is TrackEditorViewModel trackEditor))
            {
                trackEditor.PasteClipToTrack(clip);
            }
        }

        /// <summary>
        /// MediaInsertKeyの選択値とクリップのKeyとの差分を取得する.
        /// </summary>
        /// <param name="clipKey">クリップのKey.</param>
        /// <returns>Keyの移動量.</returns>
        public static int KeyOffset(Key clipKey)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var keyComboBox = mainWindow?.xRightZone?.xMediaBrowser?.xMediaInsertKeyComboBox;
            // Returns 0, meaning no shift, when the combo box is missing or the clip key is 0.
            if (keyComboBox == null || clipKey == 0)
            {
                return 0;
            }

            // SelectedValue must hold a boxed int for this cast to succeed; a selected value of 0
            // also means no shift.
            int selectedKey = (int)keyComboBox.SelectedValue;
            if (selectedKey == 0)
            {
                return 0;
            }

            int clipKeyValue = 0;
            // The clip key is turned into the combo box's number through
            // MediaBrowser.PopupParameterList. A key that is not in that list stays 0.
            foreach (KeyValuePair<Key, int> pair in MediaBrowser.PopupParameterList)
            {
                if (pair.Key == clipKey)
                {
                    clipKeyValue = pair.Value;
                    break;
                }
            }

            // Example: a selected value of 11 and a clip value of 1 give 10, which is above 6 and
            // becomes -2. A selected value of 1 and a clip value of 10 give -9, which is below -6
            // and becomes 3.
            int offset = selectedKey - clipKeyValue;
            if (offset < MediaKeyMin)
            {
                offset += MediaKeyCoef;
            }
            if (MediaKeyMax < offset)
            {
                offset -= MediaKeyCoef;
            }
            return offset;
        }

        /// <summary>
        /// The empty list in this metadata is created once, and every instance shares it until the
        /// private setter assigns another list; the next four registrations follow the same
        /// pattern.
        /// </summary>
        public static readonly DependencyProperty SingerGroupsTagListProperty =
        DependencyProperty.Register("SingerGroupsTagList", typeof(List<string>), typeof(MediaViewModel),
        new PropertyMetadata(new List<string>()));

        public static readonly DependencyProperty VendorTagListProperty =
        DependencyProperty.Register("VendorTagList", typeof(List<string>), typeof(MediaViewModel),
        new PropertyMetadata(new List<string>()));

        public static readonly DependencyProperty LanguageTagListProperty =
        DependencyProperty.Register("LanguageTagList", typeof(List<string>), typeof(MediaViewModel),
        new PropertyMetadata(new List<string>()));

        public static readonly DependencyProperty TypeTagListProperty =
        DependencyProperty.Register("TypeTagList", typeof(List<string>), typeof(MediaViewModel),
        new PropertyMetadata(new List<string>()));

        public static readonly DependencyProperty GenreTagListProperty =
        DependencyProperty.Register("GenreTagList", typeof(List<string>), typeof(MediaViewModel),
        new PropertyMetadata(new List<string>()));

        /// <summary>
        /// Defaults to true. The callback acts only when the new value is false, and then stops the
        /// guide sound.
        /// </summary>
        public static readonly DependencyProperty IsCheckedPreviewButtonProperty =
        DependencyProperty.Register("IsCheckedPreviewButton", typeof(bool), typeof(MediaViewModel),
        new PropertyMetadata(true,
            (d, e) =>
            {
                if (!(bool)e.NewValue)
                {
                    AudioPlayer.StopGuideSound(128);
                }
            }));

        /// <summary>
        /// Registered without metadata, so the default is 0 and changes trigger no callback.
        /// </summary>
        public static readonly DependencyProperty MediaInsertKeySelectedIndexProperty =
        DependencyProperty.Register("MediaInsertKeySelectedIndex", typeof(int), typeof(MediaViewModel));

        /// <summary>
        /// ソートのタイプ
        /// </summary>
        /// <remarks>比較する際に順番を指定するので定義の順番を変更しないこと</remarks>
        public enum SortType
        {
            /// <summary>名前</summary>
            Name,
            /// <summary>Key</summary>
            Key,
            /// <summary>Tempo</summary>
            Tempo,
            /// <summary>Type</summary>
            Type,
            /// <summary>Vendor</summary>
            Vendor
        }

        /// <summary>
        /// ソートの順序
        /// </summary>
        public enum SortOrder
        {
            /// <summary>昇順</summary>
            Asc,
            /// <summary>降順</summary>
            Desc
        }

        /// <summary>
        /// ソートのルール
        /// </summary>
        public struct SortRule
        {
            /// <summary>ソートのタイプ</summary>
            public SortType Type { get; set; }
            /// <summary>ソートの順序</summary>
            public SortOrder Order { get; set; }

            /// <summary>ソートのルールを初期化する</summary>
            /// <param name="type">ソートのタイプ</param>
            /// <param name="order">ソートの順序</param>
            public SortRule(SortType type, SortOrder order)
            {
                // Sets both fields. The parameterless form used in the comparer leaves Name and
                // Asc, the first enum members, unless they are set.
                Type = type;
                Order = order;
            }
        }

        /// <summary>
        /// Orders MediaInfo by the chosen rule, then by the remaining sort types in ascending
        /// order. Unset keys, tempos and vendors go last in either direction.
        /// </summary>
        public class MediaComparer : IComparer<MediaInfo>
        {
            private SortRule sortRule;
            private readonly int maxTempoValue;
            public MediaComparer(SortRule sortRule)
            {
                this.sortRule = sortRule;

                var sequence = (Application.Current?.MainWindow?.DataContext as MainViewModel)?.VSMSequence;
                // maxTempoValue marks the top of the tempo range, so unset tempos can be pushed
                // last. The value 99900 is used when there is no main view model or sequence.
                this.maxTempoValue = sequence?.GetMaxTempoValue() ?? 99900;
            }

            int IComparer<MediaInfo>.Compare(MediaInfo infoL, MediaInfo infoR)
            {
                // Null entries sort after every non-null one, and two nulls are equal. This check
                // runs before the rule, so Desc does not flip it.
                if (infoL == null)
                {
                    return infoR == null ? 0 : 1;
                }
                if (infoR == null)
                {
                    return -1;
                }
                int val = Compare(sortRule, infoL, infoR);

                // Example: with a Tempo rule and equal tempos, Name is compared next, and Key,
                // Type and Vendor follow only while the result stays 0. The last comparison
                // computed is returned when all are equal.
                foreach (SortType type in AllSortTypes)
                {
                    if (val != 0)
                    {
                        return val;
                    }
                    else
                    {
                        if (sortRule.Type != type)
                        {
                            var rule = new SortRule { Type = type, Order = SortOrder.Asc };
                            val = Compare(rule, infoL, infoR);
                        }
                    }
                }

                return val;
            }

            /// <summary>
            /// ソートルールに従い比較結果を返します
            /// </summary>
            /// <param name="rule">ソートルール</param>
            /// <param name="infoL">メディア情報</param>
            /// <param name="infoR">メディア情報</param>
            /// <returns>比較結果</returns>
            private int Compare(SortRule rule, MediaInfo infoL, MediaInfo infoR)
            {
                int val = 0;
                switch (rule.Type)
                {
                    case SortType.Name:
                        if (!NullCompare(infoL.Name, infoR.Name, out val))
                        {
                            val = string.Compare(infoL.Name, infoR.Name, StringComparison.OrdinalIgnoreCase);
                        }
                        break;

                    case SortType.Key:
                        // An unset key of 0 is replaced by the number of Key members for Asc, or
                        // by 0 for Desc. With the negation for Desc, unset keys end up after keys
                        // with smaller values in both directions.
                        int keyNil = rule.Order == SortOrder.Asc ? Enum.GetValues(typeof(VMM.Key)).Length : 0;
                        VMM.Key keyL = infoL.PartKey == 0 ? (VMM.Key)keyNil : infoL.PartKey;
                        int keyR = infoR.PartKey == 0 ? keyNil : (int)infoR.PartKey;  // 型をそろえる必要がある.
                        val = (int)keyL - keyR;
                        break;

                    case SortType.Tempo:
                        // Example with the default maximum: in Asc an unset tempo becomes 99901,
                        // and against 12000 the result is positive, so it goes after. In Desc it
                        // becomes 0, giving -12000, which is negated to positive, so it still goes
                        // after.
                        int tempoNil = rule.Order == SortOrder.Asc ? maxTempoValue + 1 : 0;
                        int tempoL = infoL.PartTempo == 0 ? tempoNil : infoL.PartTempo;
                        int tempoR = infoR.PartTempo == 0 ? tempoNil : infoR.PartTempo;
                        val = tempoL - tempoR;
                        break;

                    case SortType.Type:
                        if (!NullCompare(infoL.Type, infoR.Type, out val))
                        {
                            val = string.Compare(infoL.Type, infoR.Type, StringComparison.OrdinalIgnoreCase);
                        }
                        break;

                    case SortType.Vendor:
                        {
                            // In Asc an empty vendor becomes the other vendor plus a space, so it
                            // sorts just after it; for example, empty against abc compares abc
                            // with a trailing space to abc and gives a positive result. In Desc it
                            // stays empty and the negation puts it last.
                            string replaceNil(string strL, string strR, SortOrder order)
                            {
                                string tmp = strL ?? string.Empty;
                                return tmp.Length == 0 && order == SortOrder.Asc ? (strR ?? string.Empty) + " " : tmp;
                            }

                            string replacedL = replaceNil(infoL.Vendor, infoR.Vendor, rule.Order);
                            string replacedR = replaceNil(infoR.Vendor, infoL.Vendor, rule.Order);

                            val = string.Compare(replacedL, replacedR, StringComparison.OrdinalIgnoreCase);
                        }
                        break;
                }
                // The negation for Desc is applied after the per-type handling, which is why each
                // case above picks its placeholder based on the order.
                if (rule.Order == SortOrder.Desc)
                {
                    val *= -1;
                }

                return val;
            }

            private static bool NullCompare(string lhs, string rhs, out int val)
            {
                // Decides only when at least one side is null: null sorts before non-null, and two
                // nulls are equal. It returns false so the caller goes on to a string comparison.
                if (lhs == null)
                {
                    val = rhs == null ? 0 : -1;
                    return true;
                }
                if (rhs == null)
                {
                    val = 1;
                    return true;
                }

                val = 0;
                return false;
            }
        }

        /// <summary>
        /// Returned by SearchWithSelectedTags. The default value, used when the search cannot run,
        /// has both lists null.
        /// </summary>
        public struct SearchResult
        {
            public List<MediaInfo> VisibleMediaList { get; set; }
            public List<MediaTagSet> VisibleTags { get; set; }
        }
    }
}
