/*
 * Defines the application's routed UI commands as shared static fields and keeps a record of which
 * of them have been given handlers. Each command is created once, during type initialization, from
 * three things: display text read from the resource accessors, an internal Name, and this class as
 * owner. Callers work through the single Instance. MakeCommandBinding wraps a handler in a
 * CommandBinding and records the command in BoundCommandList. GetCommand later finds a recorded
 * command by its Name, and SerializableCommandList returns the recorded set minus two excluded
 * commands. The static description helpers read or overwrite a command's Text, which changes that
 * text for every user of the shared field.
 */
namespace Ralleria.VOCALOID
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// VOCALOIDのアプリケーション全体で使用するコマンドを保持するクラスです。
    /// </summary>
    public sealed class CommandLibrary
    {
        /// <summary>
        /// ファイル>新規プロジェクトコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FileNewCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_New_Header,
            nameof(FileNewCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>開くコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FileOpenCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_Open_Header,
            nameof(FileOpenCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>最近使ったプロジェクトを開くコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FileOpenRecentCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_OpenRecent_Header,
            nameof(FileOpenRecentCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>保存コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FileSaveCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_Save_Header,
            nameof(FileSaveCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>名前を付けて保存コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FileSaveAsCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_SaveAs_Header,
            nameof(FileSaveAsCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>開き直すコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FileRevertCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_Revert_Header,
            nameof(FileRevertCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>VOCALOID5プロジェクトのインポート コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ImportVprCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_ImportVpr_Header,
            nameof(ImportVprCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>VSQX形式ファイルのインポートコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ImportVsqxCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_ImportVsqx_Header,
            nameof(ImportVsqxCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>PPSF形式ファイルのインポートコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ImportPpsfCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_ImportPpsf_Header,
            nameof(ImportPpsfCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>Midiファイル>インポートコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ImportMidiCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_ImportMidi_Header,
            nameof(ImportMidiCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>オーディオ ファイルのインポートコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ImportAudioCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_ImportAudio_Header,
            nameof(ImportAudioCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>テンポ・拍子ファイルのインポートコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ImportTempoAndTimeSigCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_ImportTempoAndSignature_Header,
            nameof(ImportTempoAndTimeSigCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>エクスポートコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FileExportCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_Export_Header,
            nameof(FileExportCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>Midi形式ファイルのエクスポートコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FileExportMidiCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_ExportSMF_Header,
            nameof(FileExportMidiCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>オーディオファイルの書き出しコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand AudioMixdownCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_AudioMixDown_Header,
            nameof(AudioMixdownCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>プロジェクト設定コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ProjectSettingCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_ProjectSetting_Header,
            nameof(ProjectSettingCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ファイル>アプリケーションの終了コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand AppExitCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_File_AppExit_Header,
            nameof(AppExitCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>取り消し コマンドを得ます。この項目は動的にヘッダが変更される場合の対応は不要です。 
        /// </summary>
        public static readonly RoutedUICommand EditUndoCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_Undo_Header,
            nameof(EditUndoCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>やり直し コマンドを得ます。この項目は動的にヘッダが変更される場合の対応は不要です。
        /// </summary>
        public static readonly RoutedUICommand EditRedoCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_Redo_Header,
            nameof(EditRedoCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>切り取りコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand EditCutCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_Cut_Header,
            nameof(EditCutCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>コピーコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand EditCopyCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_Copy_Header,
            nameof(EditCopyCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>貼り付けコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand EditPasteCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_Paste_Header,
            nameof(EditPasteCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>削除 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand EditRemoveCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_Delete_Header,
            nameof(EditRemoveCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>複製 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand EditDuplicateCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_Duplicate_Header,
            nameof(EditDuplicateCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>すべて選択 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand EditSelectAllCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_SelectAll_Header,
            nameof(EditSelectAllCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>トラックを追加コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ShowAddTrackDialogCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_ShowAddTrackDlg_Header,
            nameof(ShowAddTrackDialogCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>AIトラックの追加 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand AddMidiAiTrackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_AddMidiAiTrack_Header,
            "AddVocaloidAiTrackCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>VOCALOIDトラックの追加 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand AddMidiTrackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_AddMidiTrack_Header,
            "AddVocaloidTrackCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>音声トラックの追加 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand AddAudioTrackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_AddAudioTrack_Header,
            nameof(AddAudioTrackCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>トラックを複製 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand DuplicateTrackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_DuplicateTrack_Header,
            nameof(DuplicateTrackCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>挿入（無音）コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand InsertSilenceCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_InsertSilence_Header,
            nameof(InsertSilenceCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>時間を前に詰めて削除するコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand DeleteTimeCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_DeleteTime_Header,
            nameof(DeleteTimeCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 編集>接続コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand JoinEventsCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Edit_JoinEvents_Header,
            "JoinPartsCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// 作業>メディアに取り込み コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand AddPartToMediaCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Job_AddPartToMedia_Header,
            nameof(AddPartToMediaCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 作業>オーディオ パートを書き出し コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand PartAudioMixdownCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Job_PartAudioMixDown_Header,
            nameof(PartAudioMixdownCommand),
            typeof(CommandLibrary));

        /// <summary>
        ///　作業>波形音量の自動調整コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand NormalizeWaveCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Job_NormalizeWave_Header,
            nameof(NormalizeWaveCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 作業>歌詞入力コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand InsertLyricsCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Job_InsertLyrics_Header,
            nameof(InsertLyricsCommand),
            typeof(CommandLibrary));


        /// <summary>
        /// 作業>音素記号の一括変換 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ConvertPhoneticSymbolsCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Job_ConvertPhoneticSymbols_Header,
            nameof(ConvertPhoneticSymbolsCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 作業>歌詞入力モード コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ChangeInputtingModeCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Job_LyricInputMode_Header,
            nameof(ChangeInputtingModeCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 作業>歌詞入力モード>歌詞入力 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand LyricInputModeLetterCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Job_LyricInputMode_Letter_Header,
            nameof(LyricInputModeLetterCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 作業>歌詞入力モード>音素記号入力 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand LyricInputModePhoneticSymbolCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Job_LyricInputMode_PhoneticSymbol_Header,
            nameof(LyricInputModePhoneticSymbolCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 作業>再生ガイド音オン/オフ コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand TogglePlaybackGuideSoundCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Job_PlaybackGuideSound_Header,
            nameof(TogglePlaybackGuideSoundCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部>再生コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand StartPlaybackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_Play_Header,
            nameof(StartPlaybackCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部>停止コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand StopPlaybackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_Stop_Header,
            nameof(StopPlaybackCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部>録音コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand RecordCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_Record_Header,
            nameof(RecordCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部>開始モードコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ChangeStartModeCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_StartMode_Header,
            nameof(ChangeStartModeCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部>開始モード>ソング ポジション コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand StartModeSongPositionCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_StartMode_SongPosition_Header,
            nameof(StartModeSongPositionCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部>開始モード>ループ開始位置 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand StartModeBeginLoopCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_StartMode_BeginLoop_Header,
            nameof(StartModeBeginLoopCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部>リピート コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleRepeatPlaybackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_Repeat_Header,
            nameof(ToggleRepeatPlaybackCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部>マーカーを選択範囲に設定 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetMarkersToSelectedPartsCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_SetRepeatToSelectionRange_Header,
            nameof(SetMarkersToSelectedPartsCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部> 開始マーカーを現在位置に設定 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetStartMarkerCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_SetStartMarkerToSongPosition_Header,
            nameof(SetStartMarkerCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部> 終了マーカーを現在位置に設定 コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetEndMarkerCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_SetEndMarkerToSongPosition_Header,
            nameof(SetEndMarkerCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 操作部>自動スクロール コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleAutoScrollCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Transport_AutoScroll_Header,
            nameof(ToggleAutoScrollCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>拍子トラックを表示（非表示）コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleTimeSigTrackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ShowTimeSigTrack_Header,
            nameof(ToggleTimeSigTrackCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>テンポトラックを表示（非表示）コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleTempoTrackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ShowTempoTrack_Header,
            nameof(ToggleTempoTrackCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>マスタートラックを表示（非表示）コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleMainTrackCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ShowMasterTrack_Header,
            nameof(ToggleMainTrackCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>エディターを表示（非表示）コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleEditorDivisionCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_Editor_Header,
            nameof(ToggleEditorDivisionCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>ミキサーを表示（非表示）コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleMixerDivisionCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_Mixer_Header,
            nameof(ToggleMixerDivisionCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>メディアブラウザを表示（非表示）コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleMediaBrowserCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_Media_Header,
            nameof(ToggleMediaBrowserCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>インスペクターを表示（非表示）コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleInspectorCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_Inspector_Header,
            "ToggleInspectorDivisionCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// ロワーゾーン ペインを表示/非表示コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleLowerZoneCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ToggleLowerZone_Header,
            nameof(ToggleLowerZoneCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// コントロールパラメータ領域を表示/非表示コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleControlParameterAreaCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ToggleControlParameterArea_Header,
            nameof(ToggleControlParameterAreaCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>コントロールパラメータ領域を非表示コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand CloseControlParameterAreaCommand = new RoutedUICommand(
            Properties.Resources.ContextMenu_CloseParameterControl_Header,
            nameof(CloseControlParameterAreaCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>水平方向に拡大コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ZoomInHorizontallyCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ZoomInHorizontally_Header,
            nameof(ZoomInHorizontallyCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>水平方向に縮小コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ZoomOutHorizontallyCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ZoomOutHorizontally_Header,
            nameof(ZoomOutHorizontallyCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>垂直方向に拡大コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ZoomInVerticallyCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ZoomInVertically_Header,
            nameof(ZoomInVerticallyCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>垂直方向に縮小コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ZoomOutVerticallyCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ZoomOutVertically_Header,
            nameof(ZoomOutVerticallyCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>全体を表示コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ZoomFullCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ZoomFull_Header,
            nameof(ZoomFullCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 表示>選択領域を表示コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ZoomToSelectedPartsCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_View_ZoomToSelectedParts_Header,
            nameof(ZoomToSelectedPartsCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 設定>環境設定コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand PreferencesCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Settings_Preferences_Header,
            nameof(PreferencesCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 設定>ショートカットキーのカスタマイズコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand CustomizeShortcutsCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Settings_CustomizeShortcuts_Header,
            nameof(CustomizeShortcutsCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// バージョン情報コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ShowAboutCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Help_About_Header,
            nameof(ShowAboutCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// マニュアルを開くコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand OpenManualCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Help_OpenManual_Header,
            nameof(OpenManualCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// チュートリアルを開くコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand OpenTutorialCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Help_OpenTutorial_Header,
            nameof(OpenTutorialCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// アップデートの確認コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand CheckUpdateCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Help_CheckUpdate_Header,
            nameof(CheckUpdateCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// コンテンツ ダウンロードを開くコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand DownloadContentsCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Help_DownloadContents_Header,
            nameof(DownloadContentsCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// お知らせを開くコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand OpenNewsCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Help_OpenNews_Header,
            nameof(OpenNewsCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ホームページを開くコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand OpenOfficialSiteCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Help_OpenOfficialSite_Header,
            nameof(OpenOfficialSiteCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ボイスデータのバージョンを表示するコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ShowVoiceBanksVersionCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Help_VoiceBanksVersion_Header,
            nameof(ShowVoiceBanksVersionCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// インストール状況を確認するコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand CheckInstallStatusCommand = new RoutedUICommand(
            Properties.Resources.MainMenu_Help_CheckInstallStatus_Header,
            nameof(CheckInstallStatusCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 再生／停止コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleAudioPlayCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandTogglePlayback,
            nameof(ToggleAudioPlayCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 再生ヘッドの時刻の編集コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand BeginEditSongPositionCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandBeginEditSongPosition,
            nameof(BeginEditSongPositionCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ソロを切り替えるコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleSoloCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandToggleSolo,
            nameof(ToggleSoloCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ミュートを切り替えるコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleMuteCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandToggleMute,
            nameof(ToggleMuteCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 全トラックのソロを設定するコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleGlobalSoloCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandToggleGlobalSolo,
            nameof(ToggleGlobalSoloCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 全トラックのミュートを設定するコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleGlobalMuteCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandToggleGlobalMute,
            nameof(ToggleGlobalMuteCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// グリッド単位で再生カーソルを後退コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand RewindByGridCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandRewindByGrid,
            nameof(RewindByGridCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// グリッド単位で再生カーソルを前進コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ForwardByGridCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandForwardByGrid,
            nameof(ForwardByGridCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 小節単位で再生カーソルを後退コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand RewindByBarCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandRewindByBar,
            nameof(RewindByBarCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 小節単位で再生カーソルを前進コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ForwardByBarCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandForwardByBar,
            nameof(ForwardByBarCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 小節単位で再生カーソルを早戻し コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FastRewindByBarCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandFastRewindByBar,
            nameof(FastRewindByBarCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 小節単位で再生カーソルを早送り コマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FastForwardByBarCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandFastForwardByBar,
            nameof(FastForwardByBarCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 範囲選択モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetArrowEditModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_Arrow_ToolTip,
            nameof(SetArrowEditModeCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ノート編集モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetPencilEditModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_Pencil_ToolTip,
            nameof(SetPencilEditModeCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ライン編集モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetLineEditModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_Line_ToolTip,
            nameof(SetLineEditModeCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ペイントツールのグループ切り替えコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetPaintToolGroupCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandSetPaintToolGroup,
            nameof(SetPaintToolGroupCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ノート分割編集モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetScissorsEditModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_Scissors_ToolTip,
            nameof(SetScissorsEditModeCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ピッチ編集モードにするコマンドを得ます
        /// </summary>
        public static readonly RoutedUICommand SetPitchModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_Pitch_ToolTip,
            "SetPitchEditModeCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// ピッチエンベロープ編集モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetPitchPencilModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_PitchPencil_ToolTip,
            "SetPitchPencilEditModeCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// ピッチベンドやビブラートの消去編集モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetPitchEraserModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_PitchEraser_ToolTip,
            "SetPitchEraserEditModeCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// ピッチ編集ツールのグループ切り替えコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetPitchToolGroupCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandSetPitchToolGroup,
            nameof(SetPitchToolGroupCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ビブラート編集モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetVibratoModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_Vibrato_ToolTip,
            "SetVibratoEditModeCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// 音量編集モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetAmplitudeModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_Amplitude_ToolTip,
            "SetExpressionEditModeCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// 音素のタイミング編集モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetPhonemeTimingModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_PhonemeTiming_ToolTip,
            "SetTimingEditModeCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// 雰囲気編集モードにするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SetEmotionModeCommand = new RoutedUICommand(
            Properties.Resources.ToolBar_Emotion_ToolTip,
            "SetEmotionEditModeCommand",
            typeof(CommandLibrary));

        /// <summary>
        /// ブレスのバイパスのコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleBreathBypassCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandToggleBreathBypass,
            nameof(ToggleBreathBypassCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ロボ声のバイパスのコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ToggleRobotVoiceBypassCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandToggleRobotVoiceBypass,
            nameof(ToggleRobotVoiceBypassCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 音素タイミングのロックのコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand TogglePhonemeLockCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandTogglePhonemeLock,
            nameof(TogglePhonemeLockCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 歌詞を左にシフトするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ShiftLyricsLeftCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandShiftLyricsLeft,
            nameof(ShiftLyricsLeftCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 歌詞を右にシフトするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ShiftLyricsRightCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandShiftLyricsRight,
            nameof(ShiftLyricsRightCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 歌詞のリセットのコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ResetLyricsCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandResetLyrics,
            nameof(ResetLyricsCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 休符を挿入するコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand InsertRestCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandInsertRest,
            nameof(InsertRestCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 音高変更のコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand TransposeNoteCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandTransposeNote,
            nameof(TransposeNoteCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// スタッカートのコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand StaccatoNoteCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandStaccatoNote,
            nameof(StaccatoNoteCommand),
            typeof(CommandLibrary));


        /// <summary>
        /// ノートを分ける処理のコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand DivideNoteCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandDivideNote,
            nameof(DivideNoteCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 歌詞の切り出しのコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ExtractLyricsCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandExtractLyrics,
            nameof(ExtractLyricsCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 音量を標準にするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand NormalizeNoteCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandNormalizeNote,
            nameof(NormalizeNoteCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 分割操作のコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand SplitNoteCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandSplitNote,
            nameof(SplitNoteCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 遅くするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand PartHalfTempoCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandHalfTempo,
            nameof(PartHalfTempoCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// はやくするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand PartDoubleTempoCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandDoubleTempo,
            nameof(PartDoubleTempoCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 次にクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand QuantizeNextCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantizeNext,
            nameof(QuantizeNextCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 前にクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand QuantizePreviousCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantizePrevious,
            nameof(QuantizePreviousCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 全音符単位でクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand Quantize1Command = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantize1,
            nameof(Quantize1Command),
            typeof(CommandLibrary));

        /// <summary>
        /// 2分音符単位でクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand Quantize2Command = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantize2,
            nameof(Quantize2Command),
            typeof(CommandLibrary));

        /// <summary>
        /// 4分音符単位でクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand Quantize4Command = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantize4,
            nameof(Quantize4Command),
            typeof(CommandLibrary));

        /// <summary>
        /// 8分音符単位でクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand Quantize8Command = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantize8,
            nameof(Quantize8Command),
            typeof(CommandLibrary));


        /// <summary>
        /// 16分音符単位でクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand Quantize16Command = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantize16,
            nameof(Quantize16Command),
            typeof(CommandLibrary));

        /// <summary>
        /// 32分音符単位でクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand Quantize32Command = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantize32,
            nameof(Quantize32Command),
            typeof(CommandLibrary));


        /// <summary>
        /// 64分音符単位でクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand Quantize64Command = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantize64,
            nameof(Quantize64Command),
            typeof(CommandLibrary));

        /// <summary>
        /// 3連符単位でクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand QuantizeTripletCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantizeTriplet,
            nameof(QuantizeTripletCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// クワンタイズの Off コマンドを得ます。
        /// </summary>

        public static readonly RoutedUICommand QuantizeOffCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandQuantizeOff,
            nameof(QuantizeOffCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 音符をフルクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand FullQuantizeNotesCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandFullQuantizeNotes,
            nameof(FullQuantizeNotesCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// 音符をハーフクワンタイズするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand HalfQuantizeNotesCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandHalfQuantizeNotes,
            nameof(HalfQuantizeNotesCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// コントロールパラメータを初期値にリセットするコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand ResetControlParametersToDefaultCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandResetControlParametersToDefault,
            nameof(ResetControlParametersToDefaultCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// ノート属性値を貼り付けるコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand PasteNotePropertyCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandPasteNoteProperty,
            nameof(PasteNotePropertyCommand),
            typeof(CommandLibrary));

        /// <summary>
        /// パート属性値を貼り付けるコマンドを得ます。
        /// </summary>
        public static readonly RoutedUICommand PastePartPropertyCommand = new RoutedUICommand(
            Properties.Resources.CustomizeShortcutDlg_CommandPastePartProperty,
            nameof(PastePartPropertyCommand),
            typeof(CommandLibrary));


        /// <summary>
        /// 保存対象のコマンドのリストを返します。
        /// </summary>
        public IEnumerable<RoutedUICommand> SerializableCommandList =>
            this.BoundCommandList.Except(new[] { FileOpenRecentCommand, CloseControlParameterAreaCommand });

        /// <summary>
        /// 保持するコマンドのリスト
        /// </summary>
        public HashSet<RoutedUICommand> BoundCommandList { get; private set; } = new();

        /// <summary>
        /// 新しいCommandLibraryのインスタンスを初期化します。
        /// </summary>
        private CommandLibrary()
        {
        }

        /// <summary>
        /// バインド情報を作成し、内部で保持するコマンドのリストに加えます。
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="handler">コマンド処理</param>
        /// <returns>作成したバインド情報</returns>
        public CommandBinding MakeCommandBinding(RoutedUICommand command, DelegateCommand handler)
        {
            // Builds the binding from two lambdas that capture handler, so every later Execute or
            // CanExecute route through this binding reaches that same handler object. The first
            // lambda forwards the CommandParameter, which arrives as e.Parameter, to
            // handler.Execute; when handler is null the null-conditional call is skipped and
            // nothing happens. The second lambda sets e.CanExecute from handler.CanExecute with
            // the same parameter. If handler is null, the ?? fallback supplies false, so a command
            // bound without a handler reports that it cannot execute instead of throwing during
            // routing.
            var cb = new CommandBinding(
                command, // コマンド
                (s, e) => { handler?.Execute(e.Parameter); }, // 実行時デリゲート
                (s, e) => { e.CanExecute = handler?.CanExecute(e.Parameter) ?? false; }); // 実行可能性

            // The command is recorded only after the binding object has been built.
            // BoundCommandList is a HashSet, so binding the same command twice keeps one entry
            // while still returning two separate bindings. For example, calling this twice for
            // FileSaveCommand gives two CommandBinding objects, but GetCommand and
            // SerializableCommandList still see FileSaveCommand once. Lookups and the serializable
            // list work only from this set, so a command bound in some other way than through this
            // method is invisible to them.
            this.BoundCommandList.Add(command);
            // The binding is handed back rather than attached anywhere. The caller must add it to
            // the CommandBindings collection of some element before routing can reach the handler.
            // The command is already listed in BoundCommandList at this point, so GetCommand can
            // find it by name even if the returned binding is never attached to any element.
            return cb;
        }

        /// <summary>
        /// Finds a recorded command by its RoutedUICommand.Name, which is the second constructor
        /// argument, not by the name of the static field. The two differ for several commands.
        /// Asking for "JoinPartsCommand" returns JoinEventsCommand, and
        /// "SetExpressionEditModeCommand" returns SetAmplitudeModeCommand, while
        /// "JoinEventsCommand" matches nothing. Only commands that went through MakeCommandBinding,
        /// and have not been cleared since, can be returned. The name of a command that exists as a
        /// field but was never bound therefore still gives null.
        /// </summary>
        public RoutedUICommand GetCommand(string name)
        {
            // A null or empty name cannot match any command, so the method returns at once without
            // scanning the set. Callers get the same null result for missing input as for an
            // unknown name, and must check the result before using it.
            if (string.IsNullOrEmpty(name))
            {
                // Every failed lookup in this method ends in null rather than an exception, both
                // here and after the loop.
                return null;
            }

            // The scan is linear because the HashSet is keyed on the command objects, not on their
            // names, so its cost grows with the number of bound commands. If two recorded commands
            // ever carried the same Name, the one returned would depend on the set's enumeration
            // order, which HashSet does not define. Changing BoundCommandList while this loop is
            // running, for example through MakeCommandBinding or ClearBoundCommandList,
            // invalidates the enumerator and makes it throw InvalidOperationException.
            foreach (RoutedUICommand item in this.BoundCommandList)
            {
                // String equality with == is ordinal and case-sensitive. The name
                // "filesavecommand" does not match "FileSaveCommand", and neither does a name with
                // stray spaces. Names must be given exactly as they were passed to the
                // RoutedUICommand constructor.
                if (item.Name == name)
                {
                    // The method returns the shared static command object itself, not a copy.
                    // Anything later done to it, such as changing its Text through
                    // SetDescriptionText, is seen everywhere that command is used.
                    return item;
                }
            }

            // No recorded command has that name. The name may be misspelled, or it may be a field
            // name that differs from the command's Name. The command may also never have been
            // bound, or the record may have been cleared by ClearBoundCommandList.
            return null;
        }

        /// <summary>
        /// Reads a command's display text and maps every missing case to an empty string, so
        /// callers never receive null. A null command gives String.Empty, and so does a command
        /// whose Text is null or empty. Otherwise the current Text is returned unchanged: at first
        /// the resource string read during type initialization, or whatever SetDescriptionText
        /// stored later.
        /// </summary>
        public static string GetDescriptionText(RoutedUICommand command)
        {
            // The null-conditional access folds a null command and a null or empty Text into the
            // same false branch. This single test therefore covers all three inputs before Text is
            // returned.
            if (!string.IsNullOrEmpty(command?.Text))
            {
                // Reaching this line means command is not null and its Text holds at least one
                // character, so returning it directly cannot produce null.
                return command.Text;
            }
            else
            {
                // Covers a null command as well as a null or empty Text, giving callers a value
                // they can show or compare without a null check.
                return String.Empty;
            }
        }

        /// <summary>
        /// Overwrites the display text of a shared command. The fields are static, and each is a
        /// single object for the whole application, so the new text applies wherever that command's
        /// Text is read afterwards. That includes GetDescriptionText and any command found through
        /// GetCommand. Passing a command that was never bound still works, because this method does
        /// not consult BoundCommandList.
        /// </summary>
        public static void SetDescriptionText(RoutedUICommand command, string text)
        {
            // A null command is ignored rather than rejected. Passing the result of a failed
            // lookup, such as GetCommand with an unknown name, therefore does nothing. So does the
            // MenuItem overload when the item carries no RoutedUICommand.
            if (command == null)
            {
                // The early return leaves every command unchanged, and the text argument is never
                // examined in this case.
                return;
            }
            // A null text is stored as String.Empty, so Text never becomes null through this
            // method; an empty string is stored as it is. For example,
            // SetDescriptionText(FileSaveCommand, null) leaves FileSaveCommand.Text equal to
            // String.Empty, and GetDescriptionText then returns String.Empty as well. Any
            // non-empty text, including whitespace, replaces the resource string held until now.
            command.Text = string.IsNullOrEmpty(text) ? String.Empty : text;
        }

        /// <summary>
        /// Copies a menu item's header into the command attached to that item, so the text flows
        /// from the menu to the command and not the other way. All null handling is left to the
        /// two-argument overload. The only work done here is pulling out the command and turning
        /// the header into text.
        /// </summary>
        public static void SetDescriptionText(MenuItem item)
        {
            // The as cast yields null in three cases: the item is null, it has no command, or its
            // command is some ICommand that is not a RoutedUICommand. In each case the overload
            // called below does nothing.
            var command = item?.Command as RoutedUICommand;
            // A string header is used as it is. Any other header object is turned into text by its
            // own ToString, so a header holding a visual element would store that element's
            // ToString result rather than what appears on screen. A null item or a null header
            // becomes String.Empty, which clears the command's Text when the command itself is
            // valid.
            var text = item?.Header?.ToString() ?? String.Empty;
            // Delegates so that the rules for a null command and null text live in one place and
            // behave the same for both entry points.
            SetDescriptionText(command, text);
        }

        /// <summary>
        /// The single shared instance, created during static initialization of the class. The
        /// constructor is private, so this property is the only way to reach BoundCommandList and
        /// the instance methods. Static initializers run in textual order, so every command field
        /// declared above already exists when this instance is built, although the constructor does
        /// not touch them.
        /// </summary>
        public static CommandLibrary Instance { get; } = new();

        /// <summary>
        /// 登録したコマンドのリストを削除します。
        /// </summary>
        public void ClearBoundCommandList()
        {
            // Empties the record of bound commands. Afterwards GetCommand returns null for every
            // name, and SerializableCommandList, which is rebuilt from the set on each access,
            // yields nothing until commands are bound again through MakeCommandBinding. Bindings
            // returned earlier keep working, because each holds its own command and handler
            // instead of reading this set. Clearing also leaves every command's Text as it was.
            this.BoundCommandList?.Clear();
        }
    }
}
