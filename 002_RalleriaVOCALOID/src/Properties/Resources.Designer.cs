namespace Ralleria.VOCALOID.Properties {
    /// <summary>
    ///   強く型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスによって
    // ResGen または Visual Studio のようなツールから自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、
    // /str オプションを指定して ResGen を実行し直すか、または
    // VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new global::System.Resources.ResourceManager("Ralleria.VOCALOID.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AboutDlg_Title {
            get {
                return ResourceManager.GetString("AboutDlg_Title", resourceCulture);
            }
        }
        
        public static string AddAudioPartToMediaDlg_Title {
            get {
                return ResourceManager.GetString("AddAudioPartToMediaDlg_Title", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_AddNewTagDlg_TagName {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_AddNewTagDlg_TagName", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_AddNewTagDlg_Title {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_AddNewTagDlg_Title", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_Button_AddNewGenre {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_Button_AddNewGenre", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_Button_AddNewType {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_Button_AddNewType", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_CannotSave {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_CannotSave", resourceCulture);
            }
        }
        
        public static string AddPartToMediaDlg_MediaName {
            get {
                return ResourceManager.GetString("AddPartToMediaDlg_MediaName", resourceCulture);
            }
        }
        
        public static string AddTrackDlg_Creation_Caption {
            get {
                return ResourceManager.GetString("AddTrackDlg_Creation_Caption", resourceCulture);
            }
        }
        
        public static string AddTrackDlg_PartDuration_Caption {
            get {
                return ResourceManager.GetString("AddTrackDlg_PartDuration_Caption", resourceCulture);
            }
        }
        
        public static string AddTrackDlg_Title {
            get {
                return ResourceManager.GetString("AddTrackDlg_Title", resourceCulture);
            }
        }
        
        public static string AddTrackDlg_TrackCount_Caption {
            get {
                return ResourceManager.GetString("AddTrackDlg_TrackCount_Caption", resourceCulture);
            }
        }
        
        public static string AddTrackDlg_TrackName_Caption {
            get {
                return ResourceManager.GetString("AddTrackDlg_TrackName_Caption", resourceCulture);
            }
        }
        
        public static string AddTrackDlg_VoiceBank_Caption {
            get {
                return ResourceManager.GetString("AddTrackDlg_VoiceBank_Caption", resourceCulture);
            }
        }
        
        public static string AddVocaloidPartToMediaDlg_Title {
            get {
                return ResourceManager.GetString("AddVocaloidPartToMediaDlg_Title", resourceCulture);
            }
        }
        
        public static string AiVibrato_Label {
            get {
                return ResourceManager.GetString("AiVibrato_Label", resourceCulture);
            }
        }
        
        public static string AudioEffectWindow_EffectList {
            get {
                return ResourceManager.GetString("AudioEffectWindow_EffectList", resourceCulture);
            }
        }
        
        public static string AudioEffectWindow_MasterTitle {
            get {
                return ResourceManager.GetString("AudioEffectWindow_MasterTitle", resourceCulture);
            }
        }
        
        public static string AudioEffectWindow_TrackTitlePrefix {
            get {
                return ResourceManager.GetString("AudioEffectWindow_TrackTitlePrefix", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_AudioEngineOutput {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_AudioEngineOutput", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_BitDepth {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_BitDepth", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_BypassEffectPlugins {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_BypassEffectPlugins", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_Channel {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_Channel", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_Channel_Mono {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_Channel_Mono", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_Channel_Stereo {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_Channel_Stereo", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_MasterTrack {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_MasterTrack", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_MultiTrack {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_MultiTrack", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_OpenExplorer {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_OpenExplorer", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_OverwriteInfo {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_OverwriteInfo", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_SamplingRate {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_SamplingRate", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_Title {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_Title", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_TrackName {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_TrackName", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_TrackNumber {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_TrackNumber", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_TrackSelection {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_TrackSelection", resourceCulture);
            }
        }
        
        public static string AudioMixdownDlg_TrackType {
            get {
                return ResourceManager.GetString("AudioMixdownDlg_TrackType", resourceCulture);
            }
        }
        
        public static string AudioMixdownPartDlg_Title {
            get {
                return ResourceManager.GetString("AudioMixdownPartDlg_Title", resourceCulture);
            }
        }
        
        public static string AudioMixdownProgressDlg_Title {
            get {
                return ResourceManager.GetString("AudioMixdownProgressDlg_Title", resourceCulture);
            }
        }
        
        public static string Button_Cancel {
            get {
                return ResourceManager.GetString("Button_Cancel", resourceCulture);
            }
        }
        
        public static string Button_Close {
            get {
                return ResourceManager.GetString("Button_Close", resourceCulture);
            }
        }
        
        public static string Button_OK {
            get {
                return ResourceManager.GetString("Button_OK", resourceCulture);
            }
        }
        
        public static string Button_ResetMainTuning {
            get {
                return ResourceManager.GetString("Button_ResetMainTuning", resourceCulture);
            }
        }
        
        public static string CheckInstallStatus_Title {
            get {
                return ResourceManager.GetString("CheckInstallStatus_Title", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Button_No {
            get {
                return ResourceManager.GetString("CheckUpdate_Button_No", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Button_Yes {
            get {
                return ResourceManager.GetString("CheckUpdate_Button_Yes", resourceCulture);
            }
        }
        
        public static string CheckUpdate_CheckBox_DontCheckOnStartup {
            get {
                return ResourceManager.GetString("CheckUpdate_CheckBox_DontCheckOnStartup", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Description1 {
            get {
                return ResourceManager.GetString("CheckUpdate_Description1", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Description2 {
            get {
                return ResourceManager.GetString("CheckUpdate_Description2", resourceCulture);
            }
        }
        
        public static string CheckUpdate_GettingInfomation_Error {
            get {
                return ResourceManager.GetString("CheckUpdate_GettingInfomation_Error", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Title {
            get {
                return ResourceManager.GetString("CheckUpdate_Title", resourceCulture);
            }
        }
        
        public static string CheckUpdate_UpToDate {
            get {
                return ResourceManager.GetString("CheckUpdate_UpToDate", resourceCulture);
            }
        }
        
        public static string CheckUpdate_Waiting {
            get {
                return ResourceManager.GetString("CheckUpdate_Waiting", resourceCulture);
            }
        }
        
        public static string ContentList_GettingInfomation_Error {
            get {
                return ResourceManager.GetString("ContentList_GettingInfomation_Error", resourceCulture);
            }
        }
        
        public static string ContentList_Waiting {
            get {
                return ResourceManager.GetString("ContentList_Waiting", resourceCulture);
            }
        }
        
        public static string ContextMenu_AddAudioTrack_Header {
            get {
                return ResourceManager.GetString("ContextMenu_AddAudioTrack_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_AddMidiAiTrack_Header {
            get {
                return ResourceManager.GetString("ContextMenu_AddMidiAiTrack_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_AddMidiTrack_Header {
            get {
                return ResourceManager.GetString("ContextMenu_AddMidiTrack_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_AddPartToMedia {
            get {
                return ResourceManager.GetString("ContextMenu_AddPartToMedia", resourceCulture);
            }
        }
        
        public static string ContextMenu_AddTrack_Header {
            get {
                return ResourceManager.GetString("ContextMenu_AddTrack_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Amplitude_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Amplitude_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Arrow_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Arrow_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_AudioEffect_AllDelEffect {
            get {
                return ResourceManager.GetString("ContextMenu_AudioEffect_AllDelEffect", resourceCulture);
            }
        }
        
        public static string ContextMenu_AudioEffect_DelEffect {
            get {
                return ResourceManager.GetString("ContextMenu_AudioEffect_DelEffect", resourceCulture);
            }
        }
        
        public static string ContextMenu_AudioMixdownPart_Header {
            get {
                return ResourceManager.GetString("ContextMenu_AudioMixdownPart_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_ChangePhoneticSymbolProtect_Header {
            get {
                return ResourceManager.GetString("ContextMenu_ChangePhoneticSymbolProtect_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_CloseParameterControl_Header {
            get {
                return ResourceManager.GetString("ContextMenu_CloseParameterControl_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Copy_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Copy_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Cut_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Cut_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Delete_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Delete_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_DivideNote_Header {
            get {
                return ResourceManager.GetString("ContextMenu_DivideNote_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Double_Tempo {
            get {
                return ResourceManager.GetString("ContextMenu_Double_Tempo", resourceCulture);
            }
        }
        
        public static string ContextMenu_DuplicateTrack_Header {
            get {
                return ResourceManager.GetString("ContextMenu_DuplicateTrack_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_EditDuplicate_Header {
            get {
                return ResourceManager.GetString("ContextMenu_EditDuplicate_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Emotion_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Emotion_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_EndMarker_Move_Header {
            get {
                return ResourceManager.GetString("ContextMenu_EndMarker_Move_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_ExtractLyrics_Header {
            get {
                return ResourceManager.GetString("ContextMenu_ExtractLyrics_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_FullQuantizeNotes_Header {
            get {
                return ResourceManager.GetString("ContextMenu_FullQuantizeNotes_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Half_Tempo {
            get {
                return ResourceManager.GetString("ContextMenu_Half_Tempo", resourceCulture);
            }
        }
        
        public static string ContextMenu_HalfQuantizeNotes_Header {
            get {
                return ResourceManager.GetString("ContextMenu_HalfQuantizeNotes_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_InsertRest_Header {
            get {
                return ResourceManager.GetString("ContextMenu_InsertRest_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_JoinNotes_Header {
            get {
                return ResourceManager.GetString("ContextMenu_JoinNotes_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_JoinSelectedParts_Header {
            get {
                return ResourceManager.GetString("ContextMenu_JoinSelectedParts_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Line_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Line_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_LyricMoveLeft_Header {
            get {
                return ResourceManager.GetString("ContextMenu_LyricMoveLeft_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_LyricMoveRight_Header {
            get {
                return ResourceManager.GetString("ContextMenu_LyricMoveRight_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Media_DeleteClip {
            get {
                return ResourceManager.GetString("ContextMenu_Media_DeleteClip", resourceCulture);
            }
        }
        
        public static string ContextMenu_Media_EditClip {
            get {
                return ResourceManager.GetString("ContextMenu_Media_EditClip", resourceCulture);
            }
        }
        
        public static string ContextMenu_MidiTrack_AddMidiPart_Header {
            get {
                return ResourceManager.GetString("ContextMenu_MidiTrack_AddMidiPart_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_MSDandWavExport_Header {
            get {
                return ResourceManager.GetString("ContextMenu_MSDandWavExport_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_MusicalEditorJob_Header {
            get {
                return ResourceManager.GetString("ContextMenu_MusicalEditorJob_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_New_Header {
            get {
                return ResourceManager.GetString("ContextMenu_New_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_NormalizeNote_Header {
            get {
                return ResourceManager.GetString("ContextMenu_NormalizeNote_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_NormalizeWave_Header {
            get {
                return ResourceManager.GetString("ContextMenu_NormalizeWave_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_PaintToolGroup_Header {
            get {
                return ResourceManager.GetString("ContextMenu_PaintToolGroup_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Paste_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Paste_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_PasteNoteProperty_Header {
            get {
                return ResourceManager.GetString("ContextMenu_PasteNoteProperty_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_PastePartProperty_Header {
            get {
                return ResourceManager.GetString("ContextMenu_PastePartProperty_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Pencil_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Pencil_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_PhonemeTiming_Header {
            get {
                return ResourceManager.GetString("ContextMenu_PhonemeTiming_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_PitchToolGroup_Header {
            get {
                return ResourceManager.GetString("ContextMenu_PitchToolGroup_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_RenamePart_Header {
            get {
                return ResourceManager.GetString("ContextMenu_RenamePart_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Repeat_Playback_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Repeat_Playback_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_ResetControlParametersToDefault_Header {
            get {
                return ResourceManager.GetString("ContextMenu_ResetControlParametersToDefault_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_ResetLyrics_Header {
            get {
                return ResourceManager.GetString("ContextMenu_ResetLyrics_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Scissors_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Scissors_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAll_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAll_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllControlParameters_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllControlParameters_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllMasterVolumes_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllMasterVolumes_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllNotes_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllNotes_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllTempos_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllTempos_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SelectAllTimeSigs_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SelectAllTimeSigs_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SetRepeatToSelectionRange_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SetRepeatToSelectionRange_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_SplitNote_Header {
            get {
                return ResourceManager.GetString("ContextMenu_SplitNote_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_StaccatoNote_Header {
            get {
                return ResourceManager.GetString("ContextMenu_StaccatoNote_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_StartMarker_Move_Header {
            get {
                return ResourceManager.GetString("ContextMenu_StartMarker_Move_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_StyleSearch_DeleteStylePreset {
            get {
                return ResourceManager.GetString("ContextMenu_StyleSearch_DeleteStylePreset", resourceCulture);
            }
        }
        
        public static string ContextMenu_StyleSearch_EditStylePreset {
            get {
                return ResourceManager.GetString("ContextMenu_StyleSearch_EditStylePreset", resourceCulture);
            }
        }
        
        public static string ContextMenu_TransposeNote_Header {
            get {
                return ResourceManager.GetString("ContextMenu_TransposeNote_Header", resourceCulture);
            }
        }
        
        public static string ContextMenu_Vibrato_Header {
            get {
                return ResourceManager.GetString("ContextMenu_Vibrato_Header", resourceCulture);
            }
        }
        
        public static string ConvertPhoneticSymbolsDlg_Languages_Chinese {
            get {
                return ResourceManager.GetString("ConvertPhoneticSymbolsDlg_Languages_Chinese", resourceCulture);
            }
        }
        
        public static string ConvertPhoneticSymbolsDlg_Languages_English {
            get {
                return ResourceManager.GetString("ConvertPhoneticSymbolsDlg_Languages_English", resourceCulture);
            }
        }
        
        public static string ConvertPhoneticSymbolsDlg_Languages_Japanese {
            get {
                return ResourceManager.GetString("ConvertPhoneticSymbolsDlg_Languages_Japanese", resourceCulture);
            }
        }
        
        public static string ConvertPhoneticSymbolsDlg_Languages_Korean {
            get {
                return ResourceManager.GetString("ConvertPhoneticSymbolsDlg_Languages_Korean", resourceCulture);
            }
        }
        
        public static string ConvertPhoneticSymbolsDlg_Languages_Spanish {
            get {
                return ResourceManager.GetString("ConvertPhoneticSymbolsDlg_Languages_Spanish", resourceCulture);
            }
        }
        
        public static string ConvertPhoneticSymbolsDlg_Lauguage {
            get {
                return ResourceManager.GetString("ConvertPhoneticSymbolsDlg_Lauguage", resourceCulture);
            }
        }
        
        public static string ConvertPhoneticSymbolsDlg_Title {
            get {
                return ResourceManager.GetString("ConvertPhoneticSymbolsDlg_Title", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_ChageedImportPresetFile {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_ChageedImportPresetFile", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_ChangePresetName {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_ChangePresetName", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandBeginEditSongPosition {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandBeginEditSongPosition", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandChangeInputtingMode {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandChangeInputtingMode", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandDivideNote {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandDivideNote", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandDoubleTempo {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandDoubleTempo", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandExtractLyrics {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandExtractLyrics", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandFastForwardByBar {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandFastForwardByBar", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandFastRewindByBar {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandFastRewindByBar", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandForwardByBar {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandForwardByBar", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandForwardByGrid {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandForwardByGrid", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandFullQuantizeNotes {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandFullQuantizeNotes", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandHalfQuantizeNotes {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandHalfQuantizeNotes", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandHalfTempo {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandHalfTempo", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandImportAudio {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandImportAudio", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandImportMidi {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandImportMidi", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandImportPpsf {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandImportPpsf", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandImportTempoAndTimeSig {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandImportTempoAndTimeSig", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandImportVpr {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandImportVpr", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandImportVsqx {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandImportVsqx", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandInsertRest {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandInsertRest", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandJoinNotes {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandJoinNotes", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandNameHeader {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandNameHeader", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandNormalizeNote {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandNormalizeNote", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandPasteNoteProperty {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandPasteNoteProperty", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandPastePartProperty {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandPastePartProperty", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantize1 {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantize1", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantize16 {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantize16", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantize2 {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantize2", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantize32 {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantize32", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantize4 {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantize4", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantize64 {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantize64", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantize8 {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantize8", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantizeNext {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantizeNext", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantizeOff {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantizeOff", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantizePrevious {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantizePrevious", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandQuantizeTriplet {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandQuantizeTriplet", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandResetControlParametersToDefault {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandResetControlParametersToDefault", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandResetLyrics {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandResetLyrics", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandRewindByBar {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandRewindByBar", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandRewindByGrid {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandRewindByGrid", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandSetPaintToolGroup {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandSetPaintToolGroup", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandSetPitchToolGroup {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandSetPitchToolGroup", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandShiftLyricsLeft {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandShiftLyricsLeft", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandShiftLyricsRight {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandShiftLyricsRight", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandSplitNote {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandSplitNote", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandsSearchTextBoxPlaceholder {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandsSearchTextBoxPlaceholder", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandStaccatoNote {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandStaccatoNote", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandToggleBreathBypass {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandToggleBreathBypass", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandToggleGlobalMute {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandToggleGlobalMute", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandToggleGlobalSolo {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandToggleGlobalSolo", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandToggleMute {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandToggleMute", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandTogglePhonemeLock {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandTogglePhonemeLock", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandTogglePlayback {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandTogglePlayback", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandTogglePlaybackGuideSound {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandTogglePlaybackGuideSound", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandToggleRobotVoiceBypass {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandToggleRobotVoiceBypass", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandToggleSolo {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandToggleSolo", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_CommandTransposeNote {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_CommandTransposeNote", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_Delete {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_Delete", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_DeletePreset {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_DeletePreset", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_Discard {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_Discard", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_DisplayShortcutKeyHeader {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_DisplayShortcutKeyHeader", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_EnterTheKey {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_EnterTheKey", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_Export {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_Export", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_Import {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_Import", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageClosingError {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageClosingError", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageConfirmationButtonError {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageConfirmationButtonError", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageCreatePresetFilePath {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageCreatePresetFilePath", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageDeletePresetFile {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageDeletePresetFile", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageDeletePresetFileError {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageDeletePresetFileError", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageDiscardPreset {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageDiscardPreset", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageOpenShortcutKeyPresetFileError {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageOpenShortcutKeyPresetFileError", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageOverWrite {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageOverWrite", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessagePathSystemShortcutKeysNotFoundError {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessagePathSystemShortcutKeysNotFoundError", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageRenamePreset {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageRenamePreset", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageResetShortcutKey {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageResetShortcutKey", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageShortcutKeyDelete {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageShortcutKeyDelete", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_MessageWriteShortcutKeyPresetFileError {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_MessageWriteShortcutKeyPresetFileError", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_PresetFileOverWrite {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_PresetFileOverWrite", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_PresetHeader {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_PresetHeader", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_PresetSuffixName {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_PresetSuffixName", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_Register {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_Register", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_Reset {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_Reset", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_SaveEditPresetFile {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_SaveEditPresetFile", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_TextDuplicateMessage {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_TextDuplicateMessage", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutDlg_TitleRenamePreset {
            get {
                return ResourceManager.GetString("CustomizeShortcutDlg_TitleRenamePreset", resourceCulture);
            }
        }
        
        public static string CustomizeShortcutsDlg_Title {
            get {
                return ResourceManager.GetString("CustomizeShortcutsDlg_Title", resourceCulture);
            }
        }
        
        public static string DataUseDlg_Allowance_Caption {
            get {
                return ResourceManager.GetString("DataUseDlg_Allowance_Caption", resourceCulture);
            }
        }
        
        public static string DataUseDlg_Decline_Caption {
            get {
                return ResourceManager.GetString("DataUseDlg_Decline_Caption", resourceCulture);
            }
        }
        
        public static string DataUseDlg_Message {
            get {
                return ResourceManager.GetString("DataUseDlg_Message", resourceCulture);
            }
        }
        
        public static string DataUseDlg_Title {
            get {
                return ResourceManager.GetString("DataUseDlg_Title", resourceCulture);
            }
        }
        
        public static string DivideNote_Alert_Label {
            get {
                return ResourceManager.GetString("DivideNote_Alert_Label", resourceCulture);
            }
        }
        
        public static string DivideNote_Label {
            get {
                return ResourceManager.GetString("DivideNote_Label", resourceCulture);
            }
        }
        
        public static string DivideNote_Title {
            get {
                return ResourceManager.GetString("DivideNote_Title", resourceCulture);
            }
        }
        
        public static string DownloadContent_Completed {
            get {
                return ResourceManager.GetString("DownloadContent_Completed", resourceCulture);
            }
        }
        
        public static string DownloadContent_Description {
            get {
                return ResourceManager.GetString("DownloadContent_Description", resourceCulture);
            }
        }
        
        public static string DownloadContent_Stopped {
            get {
                return ResourceManager.GetString("DownloadContent_Stopped", resourceCulture);
            }
        }
        
        public static string DownloadContent_Title {
            get {
                return ResourceManager.GetString("DownloadContent_Title", resourceCulture);
            }
        }
        
        public static string EditHandle_AmplitudeEnd_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_AmplitudeEnd_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_AmplitudeStart_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_AmplitudeStart_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_AmplitudeWhole_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_AmplitudeWhole_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_PitchDriftEnd_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_PitchDriftEnd_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_PitchDriftStart_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_PitchDriftStart_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_PitchFine_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_PitchFine_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_PitchScalingOrigin_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_PitchScalingOrigin_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_PitchTransitionEnd_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_PitchTransitionEnd_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_PitchTransitionStart_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_PitchTransitionStart_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_VibratoDepth_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_VibratoDepth_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_VibratoDuration_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_VibratoDuration_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_VibratoFollowingDepth_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_VibratoFollowingDepth_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_VibratoLeadingDepth_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_VibratoLeadingDepth_DisplayName", resourceCulture);
            }
        }
        
        public static string EditHandle_VibratoRate_DisplayName {
            get {
                return ResourceManager.GetString("EditHandle_VibratoRate_DisplayName", resourceCulture);
            }
        }
        
        public static string ExportSMFDlg_Title {
            get {
                return ResourceManager.GetString("ExportSMFDlg_Title", resourceCulture);
            }
        }
        
        public static string ExtractLyrics_Announce {
            get {
                return ResourceManager.GetString("ExtractLyrics_Announce", resourceCulture);
            }
        }
        
        public static string ExtractLyrics_Label {
            get {
                return ResourceManager.GetString("ExtractLyrics_Label", resourceCulture);
            }
        }
        
        public static string ExtractLyrics_Title {
            get {
                return ResourceManager.GetString("ExtractLyrics_Title", resourceCulture);
            }
        }
        
        public static string File_DefaultName {
            get {
                return ResourceManager.GetString("File_DefaultName", resourceCulture);
            }
        }
        
        public static string FileDlg_Encoding {
            get {
                return ResourceManager.GetString("FileDlg_Encoding", resourceCulture);
            }
        }
        
        public static string FileDlg_Encoding_ShiftJis {
            get {
                return ResourceManager.GetString("FileDlg_Encoding_ShiftJis", resourceCulture);
            }
        }
        
        public static string FileDlg_Encoding_Utf8 {
            get {
                return ResourceManager.GetString("FileDlg_Encoding_Utf8", resourceCulture);
            }
        }
        
        public static string FileDlg_Openable_Filter {
            get {
                return ResourceManager.GetString("FileDlg_Openable_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_PPSF_Filter {
            get {
                return ResourceManager.GetString("FileDlg_PPSF_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_ShortcutKey_Filter {
            get {
                return ResourceManager.GetString("FileDlg_ShortcutKey_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_SMF_Filter {
            get {
                return ResourceManager.GetString("FileDlg_SMF_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_V6Proj_Filter {
            get {
                return ResourceManager.GetString("FileDlg_V6Proj_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_VPR_Filter {
            get {
                return ResourceManager.GetString("FileDlg_VPR_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_VSQX_Filter {
            get {
                return ResourceManager.GetString("FileDlg_VSQX_Filter", resourceCulture);
            }
        }
        
        public static string FileDlg_Wave_Filter {
            get {
                return ResourceManager.GetString("FileDlg_Wave_Filter", resourceCulture);
            }
        }
        
        public static string FreezeProgressDlg_Title {
            get {
                return ResourceManager.GetString("FreezeProgressDlg_Title", resourceCulture);
            }
        }
        
        public static string ImportSettingsDlg_Encoding {
            get {
                return ResourceManager.GetString("ImportSettingsDlg_Encoding", resourceCulture);
            }
        }
        
        public static string ImportSettingsDlg_ImportTempoAndTimeSig {
            get {
                return ResourceManager.GetString("ImportSettingsDlg_ImportTempoAndTimeSig", resourceCulture);
            }
        }
        
        public static string ImportSettingsDlg_Title {
            get {
                return ResourceManager.GetString("ImportSettingsDlg_Title", resourceCulture);
            }
        }
        
        public static string ImportSettingsDlg_TrackType {
            get {
                return ResourceManager.GetString("ImportSettingsDlg_TrackType", resourceCulture);
            }
        }
        
        public static string InsertLyricsDlg_NumNote_Caption {
            get {
                return ResourceManager.GetString("InsertLyricsDlg_NumNote_Caption", resourceCulture);
            }
        }
        
        public static string InsertLyricsDlg_NumNote_Unit {
            get {
                return ResourceManager.GetString("InsertLyricsDlg_NumNote_Unit", resourceCulture);
            }
        }
        
        public static string InsertLyricsDlg_Title {
            get {
                return ResourceManager.GetString("InsertLyricsDlg_Title", resourceCulture);
            }
        }
        
        public static string InsertRest_Info_Label {
            get {
                return ResourceManager.GetString("InsertRest_Info_Label", resourceCulture);
            }
        }
        
        public static string InsertRest_Label {
            get {
                return ResourceManager.GetString("InsertRest_Label", resourceCulture);
            }
        }
        
        public static string InsertRest_Position_Label {
            get {
                return ResourceManager.GetString("InsertRest_Position_Label", resourceCulture);
            }
        }
        
        public static string InsertRest_Title {
            get {
                return ResourceManager.GetString("InsertRest_Title", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_AddAudioTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_AddAudioTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_AddMidiAiTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_AddMidiAiTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_AddMidiTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_AddMidiTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Copy_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Copy_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Cut_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Cut_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Delete_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Delete_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_DeleteTime_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_DeleteTime_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Duplicate_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Duplicate_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_DuplicateTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_DuplicateTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_InsertSilence_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_InsertSilence_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_JoinEvents_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_JoinEvents_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Paste_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Paste_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Redo_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Redo_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_SelectAll_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_SelectAll_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_ShowAddTrackDlg_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_ShowAddTrackDlg_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Edit_Undo_Header {
            get {
                return ResourceManager.GetString("MainMenu_Edit_Undo_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_AppExit_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_AppExit_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_AudioMixDown_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_AudioMixDown_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Export_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Export_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_ExportSMF_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_ExportSMF_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Import_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Import_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_ImportAudio_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_ImportAudio_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_ImportMidi_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_ImportMidi_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_ImportPpsf_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_ImportPpsf_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_ImportTempoAndSignature_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_ImportTempoAndSignature_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_ImportVpr_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_ImportVpr_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_ImportVsqx_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_ImportVsqx_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_New_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_New_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Open_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Open_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_OpenRecent_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_OpenRecent_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_ProjectSetting_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_ProjectSetting_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Revert_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Revert_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_Save_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_Save_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_File_SaveAs_Header {
            get {
                return ResourceManager.GetString("MainMenu_File_SaveAs_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_About_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_About_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_CheckInstallStatus_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_CheckInstallStatus_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_CheckUpdate_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_CheckUpdate_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_DownloadContents_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_DownloadContents_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_OpenManual_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_OpenManual_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_OpenNews_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_OpenNews_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_OpenOfficialSite_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_OpenOfficialSite_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_OpenTutorial_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_OpenTutorial_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Help_VoiceBanksVersion_Header {
            get {
                return ResourceManager.GetString("MainMenu_Help_VoiceBanksVersion_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_AddPartToMedia_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_AddPartToMedia_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_ConvertPhoneticSymbols_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_ConvertPhoneticSymbols_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_InsertLyrics_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_InsertLyrics_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_LyricInputMode_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_LyricInputMode_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_LyricInputMode_Letter_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_LyricInputMode_Letter_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_LyricInputMode_PhoneticSymbol_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_LyricInputMode_PhoneticSymbol_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_NormalizeWave_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_NormalizeWave_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_PartAudioMixDown_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_PartAudioMixDown_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Job_PlaybackGuideSound_Header {
            get {
                return ResourceManager.GetString("MainMenu_Job_PlaybackGuideSound_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Settings_CustomizeShortcuts_Header {
            get {
                return ResourceManager.GetString("MainMenu_Settings_CustomizeShortcuts_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Settings_Header {
            get {
                return ResourceManager.GetString("MainMenu_Settings_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Settings_Preferences_Header {
            get {
                return ResourceManager.GetString("MainMenu_Settings_Preferences_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_AutoScroll_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_AutoScroll_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_Play_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_Play_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_Record_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_Record_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_Repeat_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_Repeat_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_SetEndMarkerToSongPosition_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_SetEndMarkerToSongPosition_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_SetRepeatToSelectionRange_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_SetRepeatToSelectionRange_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_SetStartMarkerToSongPosition_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_SetStartMarkerToSongPosition_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_StartMode_BeginLoop_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_StartMode_BeginLoop_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_StartMode_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_StartMode_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_StartMode_SongPosition_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_StartMode_SongPosition_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_Transport_Stop_Header {
            get {
                return ResourceManager.GetString("MainMenu_Transport_Stop_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_Editor_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_Editor_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_Inspector_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_Inspector_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_Media_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_Media_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_Mixer_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_Mixer_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ShowMasterTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ShowMasterTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ShowTempoTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ShowTempoTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ShowTimeSigTrack_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ShowTimeSigTrack_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ToggleControlParameterArea_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ToggleControlParameterArea_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ToggleLowerZone_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ToggleLowerZone_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_Zoom_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_Zoom_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ZoomFull_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ZoomFull_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ZoomInHorizontally_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ZoomInHorizontally_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ZoomInVertically_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ZoomInVertically_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ZoomOutHorizontally_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ZoomOutHorizontally_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ZoomOutVertically_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ZoomOutVertically_Header", resourceCulture);
            }
        }
        
        public static string MainMenu_View_ZoomToSelectedParts_Header {
            get {
                return ResourceManager.GetString("MainMenu_View_ZoomToSelectedParts_Header", resourceCulture);
            }
        }
        
        public static string Media_KeySetting_Tooltip {
            get {
                return ResourceManager.GetString("Media_KeySetting_Tooltip", resourceCulture);
            }
        }
        
        public static string Media_PartKey_None {
            get {
                return ResourceManager.GetString("Media_PartKey_None", resourceCulture);
            }
        }
        
        public static string MediaEditDlg_Header {
            get {
                return ResourceManager.GetString("MediaEditDlg_Header", resourceCulture);
            }
        }
        
        public static string MediaTag_ComboBox_DefaultString {
            get {
                return ResourceManager.GetString("MediaTag_ComboBox_DefaultString", resourceCulture);
            }
        }
        
        public static string MediaTag_ComboBox_Unset {
            get {
                return ResourceManager.GetString("MediaTag_ComboBox_Unset", resourceCulture);
            }
        }
        
        public static string MidiPartPropertyDlg_PartName_Caption {
            get {
                return ResourceManager.GetString("MidiPartPropertyDlg_PartName_Caption", resourceCulture);
            }
        }
        
        public static string MidiPartPropertyDlg_Title {
            get {
                return ResourceManager.GetString("MidiPartPropertyDlg_Title", resourceCulture);
            }
        }
        
        public static string MsgBox_Activate_Products {
            get {
                return ResourceManager.GetString("MsgBox_Activate_Products", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_AudioTrack_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_AudioTrack_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_ControlParameter_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_ControlParameter_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_MasterVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_MasterVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_MidiAiTrack_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_MidiAiTrack_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_MidiPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_MidiPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_MidiTrack_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_MidiTrack_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_Note_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_Note_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_Panpot_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_Panpot_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_Tempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_Tempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_TimeSig_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_TimeSig_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_Track_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_Track_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Add_TrackVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Add_TrackVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_App_MultipleStartup {
            get {
                return ResourceManager.GetString("MsgBox_App_MultipleStartup", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioDevice_DeviceChanged {
            get {
                return ResourceManager.GetString("MsgBox_AudioDevice_DeviceChanged", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioDevice_FailedToSet {
            get {
                return ResourceManager.GetString("MsgBox_AudioDevice_FailedToSet", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioDevice_NotFound {
            get {
                return ResourceManager.GetString("MsgBox_AudioDevice_NotFound", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioEngineInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_AudioEngineInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_FailedMixdown {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_FailedMixdown", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_FailedMixdownMulti {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_FailedMixdownMulti", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_FailedMixdownPart {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_FailedMixdownPart", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_FailedOpenExplorer {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_FailedOpenExplorer", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_FailedToExportAudioFileThisPlace {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_FailedToExportAudioFileThisPlace", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_TheFileNameContainsInvalidCharacters {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_TheFileNameContainsInvalidCharacters", resourceCulture);
            }
        }
        
        public static string MsgBox_AudioMixdown_ThePathNameIsTooLong {
            get {
                return ResourceManager.GetString("MsgBox_AudioMixdown_ThePathNameIsTooLong", resourceCulture);
            }
        }
        
        public static string MsgBox_ChangeStyleButton {
            get {
                return ResourceManager.GetString("MsgBox_ChangeStyleButton", resourceCulture);
            }
        }
        
        public static string MsgBox_ClearCache {
            get {
                return ResourceManager.GetString("MsgBox_ClearCache", resourceCulture);
            }
        }
        
        public static string MsgBox_Copy_Error {
            get {
                return ResourceManager.GetString("MsgBox_Copy_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Cut_Error {
            get {
                return ResourceManager.GetString("MsgBox_Cut_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DatabaseManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_DatabaseManagerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_ControlParameter_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_ControlParameter_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_MasterVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_MasterVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_Panpot_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_Panpot_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_Tempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_Tempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Delete_TrackVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Delete_TrackVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DialogsOpened_Info {
            get {
                return ResourceManager.GetString("MsgBox_DialogsOpened_Info", resourceCulture);
            }
        }
        
        public static string MsgBox_Discard_Confirmation {
            get {
                return ResourceManager.GetString("MsgBox_Discard_Confirmation", resourceCulture);
            }
        }
        
        public static string MsgBox_Divide_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Divide_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Divide_MidiPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Divide_MidiPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DoubleStart_Error {
            get {
                return ResourceManager.GetString("MsgBox_DoubleStart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DoubleStart_Title_Error {
            get {
                return ResourceManager.GetString("MsgBox_DoubleStart_Title_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DoubleTempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_DoubleTempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_DSEManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_DSEManagerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_MasterVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_MasterVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_MidiPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_MidiPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_Panpot_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_Panpot_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_Tempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_Tempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_TimeSig_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_TimeSig_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_Track_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_Track_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Duplicate_TrackVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Duplicate_TrackVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Edit_Amplitude_Error {
            get {
                return ResourceManager.GetString("MsgBox_Edit_Amplitude_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Edit_ControlParameter_Error {
            get {
                return ResourceManager.GetString("MsgBox_Edit_ControlParameter_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Edit_Note_Error {
            get {
                return ResourceManager.GetString("MsgBox_Edit_Note_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Edit_PhonemeTiming_Error {
            get {
                return ResourceManager.GetString("MsgBox_Edit_PhonemeTiming_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Edit_Pitch_Error {
            get {
                return ResourceManager.GetString("MsgBox_Edit_Pitch_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Edit_Vibrato_Error {
            get {
                return ResourceManager.GetString("MsgBox_Edit_Vibrato_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_ExpiredLeaseFile_Error {
            get {
                return ResourceManager.GetString("MsgBox_ExpiredLeaseFile_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_ExpiredLeaseFile_Warning {
            get {
                return ResourceManager.GetString("MsgBox_ExpiredLeaseFile_Warning", resourceCulture);
            }
        }
        
        public static string MsgBox_FailedToOpenRenderingFile {
            get {
                return ResourceManager.GetString("MsgBox_FailedToOpenRenderingFile", resourceCulture);
            }
        }
        
        public static string MsgBox_Freeze_FailedFreeze {
            get {
                return ResourceManager.GetString("MsgBox_Freeze_FailedFreeze", resourceCulture);
            }
        }
        
        public static string MsgBox_G2PAManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_G2PAManagerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_HalfTempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_HalfTempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_HowToImportAudio {
            get {
                return ResourceManager.GetString("MsgBox_HowToImportAudio", resourceCulture);
            }
        }
        
        public static string MsgBox_ImportAudioOnOne {
            get {
                return ResourceManager.GetString("MsgBox_ImportAudioOnOne", resourceCulture);
            }
        }
        
        public static string MsgBox_ImportAudioPerTrack {
            get {
                return ResourceManager.GetString("MsgBox_ImportAudioPerTrack", resourceCulture);
            }
        }
        
        public static string MsgBox_ImportFile_Load_Error {
            get {
                return ResourceManager.GetString("MsgBox_ImportFile_Load_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_ImportFile_Load_Error_DueToUnsupportedVersion {
            get {
                return ResourceManager.GetString("MsgBox_ImportFile_Load_Error_DueToUnsupportedVersion", resourceCulture);
            }
        }
        
        public static string MsgBox_ImportTempoAndBeat {
            get {
                return ResourceManager.GetString("MsgBox_ImportTempoAndBeat", resourceCulture);
            }
        }
        
        public static string MsgBox_InvalidHash_Error {
            get {
                return ResourceManager.GetString("MsgBox_InvalidHash_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_KeepStyleButton {
            get {
                return ResourceManager.GetString("MsgBox_KeepStyleButton", resourceCulture);
            }
        }
        
        public static string MsgBox_Load_WavFile_Error {
            get {
                return ResourceManager.GetString("MsgBox_Load_WavFile_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_LuaControllerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_LuaControllerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_LuaManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_LuaManagerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Media_DeleteInfo {
            get {
                return ResourceManager.GetString("MsgBox_Media_DeleteInfo", resourceCulture);
            }
        }
        
        public static string MsgBox_Media_FailedToDeleteMedia {
            get {
                return ResourceManager.GetString("MsgBox_Media_FailedToDeleteMedia", resourceCulture);
            }
        }
        
        public static string MsgBox_MediaManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_MediaManagerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_AudioEffect_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_AudioEffect_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_MasterVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_MasterVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_MidiPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_MidiPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_Panpot_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_Panpot_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_Tempo_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_Tempo_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_TimeSig_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_TimeSig_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_Track_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_Track_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Move_TrackVolume_Error {
            get {
                return ResourceManager.GetString("MsgBox_Move_TrackVolume_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Name_ContainsSpace {
            get {
                return ResourceManager.GetString("MsgBox_Name_ContainsSpace", resourceCulture);
            }
        }
        
        public static string MsgBox_Name_Invalid {
            get {
                return ResourceManager.GetString("MsgBox_Name_Invalid", resourceCulture);
            }
        }
        
        public static string MsgBox_Name_Null {
            get {
                return ResourceManager.GetString("MsgBox_Name_Null", resourceCulture);
            }
        }
        
        public static string MsgBox_Open_Sequence_BackupFileHasBeenFound {
            get {
                return ResourceManager.GetString("MsgBox_Open_Sequence_BackupFileHasBeenFound", resourceCulture);
            }
        }
        
        public static string MsgBox_Open_Sequence_Error {
            get {
                return ResourceManager.GetString("MsgBox_Open_Sequence_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Open_Sequence_InvalidDataException_Error {
            get {
                return ResourceManager.GetString("MsgBox_Open_Sequence_InvalidDataException_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Open_Sequence_LiteLimitedTrackDeletion {
            get {
                return ResourceManager.GetString("MsgBox_Open_Sequence_LiteLimitedTrackDeletion", resourceCulture);
            }
        }
        
        public static string MsgBox_Open_Sequence_UnsupportedVersion {
            get {
                return ResourceManager.GetString("MsgBox_Open_Sequence_UnsupportedVersion", resourceCulture);
            }
        }
        
        public static string MsgBox_OpenUrl_Error {
            get {
                return ResourceManager.GetString("MsgBox_OpenUrl_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_PaidOffLeaseFile {
            get {
                return ResourceManager.GetString("MsgBox_PaidOffLeaseFile", resourceCulture);
            }
        }
        
        public static string MsgBox_Paste_Error {
            get {
                return ResourceManager.GetString("MsgBox_Paste_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_PrmChanged_PageMove {
            get {
                return ResourceManager.GetString("MsgBox_PrmChanged_PageMove", resourceCulture);
            }
        }
        
        public static string MsgBox_ResetVoiceForVoiceChanger {
            get {
                return ResourceManager.GetString("MsgBox_ResetVoiceForVoiceChanger", resourceCulture);
            }
        }
        
        public static string MsgBox_Resize_AudioPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Resize_AudioPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Resize_MidiPart_Error {
            get {
                return ResourceManager.GetString("MsgBox_Resize_MidiPart_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Resize_Part_Error {
            get {
                return ResourceManager.GetString("MsgBox_Resize_Part_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Revert_Confirm {
            get {
                return ResourceManager.GetString("MsgBox_Revert_Confirm", resourceCulture);
            }
        }
        
        public static string MsgBox_RobotVoice_RobotVoicesNull {
            get {
                return ResourceManager.GetString("MsgBox_RobotVoice_RobotVoicesNull", resourceCulture);
            }
        }
        
        public static string MsgBox_Save_Confirmation {
            get {
                return ResourceManager.GetString("MsgBox_Save_Confirmation", resourceCulture);
            }
        }
        
        public static string MsgBox_Save_Media_Error {
            get {
                return ResourceManager.GetString("MsgBox_Save_Media_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Save_Sequence_Error {
            get {
                return ResourceManager.GetString("MsgBox_Save_Sequence_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Save_Style_Error {
            get {
                return ResourceManager.GetString("MsgBox_Save_Style_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Save_TooLargeSequence_Error {
            get {
                return ResourceManager.GetString("MsgBox_Save_TooLargeSequence_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_SequenceOptimization {
            get {
                return ResourceManager.GetString("MsgBox_SequenceOptimization", resourceCulture);
            }
        }
        
        public static string MsgBox_SequenceOptimization_Error {
            get {
                return ResourceManager.GetString("MsgBox_SequenceOptimization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Set_LoopRange_Error {
            get {
                return ResourceManager.GetString("MsgBox_Set_LoopRange_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_SingingSkill_DefaultSingingSkillNull {
            get {
                return ResourceManager.GetString("MsgBox_SingingSkill_DefaultSingingSkillNull", resourceCulture);
            }
        }
        
        public static string MsgBox_Style_DeleteInfo {
            get {
                return ResourceManager.GetString("MsgBox_Style_DeleteInfo", resourceCulture);
            }
        }
        
        public static string MsgBox_Style_FailedToDeleteStyle {
            get {
                return ResourceManager.GetString("MsgBox_Style_FailedToDeleteStyle", resourceCulture);
            }
        }
        
        public static string MsgBox_StyleManagerInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_StyleManagerInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_StylePresetChange_Confirm {
            get {
                return ResourceManager.GetString("MsgBox_StylePresetChange_Confirm", resourceCulture);
            }
        }
        
        public static string MsgBox_TooLongName_Warning {
            get {
                return ResourceManager.GetString("MsgBox_TooLongName_Warning", resourceCulture);
            }
        }
        
        public static string MsgBox_TooManyCharacters_Warning {
            get {
                return ResourceManager.GetString("MsgBox_TooManyCharacters_Warning", resourceCulture);
            }
        }
        
        public static string MsgBox_TrackCouldNotBeAdded {
            get {
                return ResourceManager.GetString("MsgBox_TrackCouldNotBeAdded", resourceCulture);
            }
        }
        
        public static string MsgBox_UserConfiguration_Corrupted_Error {
            get {
                return ResourceManager.GetString("MsgBox_UserConfiguration_Corrupted_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_UserConfiguration_FailedToInit_Error {
            get {
                return ResourceManager.GetString("MsgBox_UserConfiguration_FailedToInit_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_VoiceBank_Update_Prompt {
            get {
                return ResourceManager.GetString("MsgBox_VoiceBank_Update_Prompt", resourceCulture);
            }
        }
        
        public static string MsgBox_VoiceBank_Update_Remaining {
            get {
                return ResourceManager.GetString("MsgBox_VoiceBank_Update_Remaining", resourceCulture);
            }
        }
        
        public static string MsgBox_VoiceBank_Update_Result {
            get {
                return ResourceManager.GetString("MsgBox_VoiceBank_Update_Result", resourceCulture);
            }
        }
        
        public static string MsgBox_VSMInitialization_Error {
            get {
                return ResourceManager.GetString("MsgBox_VSMInitialization_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_CopyAudioPartProperty_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_CopyAudioPartProperty_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_OldEditor_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_OldEditor_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_OldVoiceBank_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_OldVoiceBank_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_PitchShift_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_PitchShift_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_Reverse_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_Reverse_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_TimeStretch_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_TimeStretch_Error", resourceCulture);
            }
        }
        
        public static string MsgBox_Wave_VoiceChange_Error {
            get {
                return ResourceManager.GetString("MsgBox_Wave_VoiceChange_Error", resourceCulture);
            }
        }
        
        public static string NormalizeNote_Alert_Label {
            get {
                return ResourceManager.GetString("NormalizeNote_Alert_Label", resourceCulture);
            }
        }
        
        public static string NormalizeNote_Label {
            get {
                return ResourceManager.GetString("NormalizeNote_Label", resourceCulture);
            }
        }
        
        public static string NormalizeNote_NumberOfNotes_Label {
            get {
                return ResourceManager.GetString("NormalizeNote_NumberOfNotes_Label", resourceCulture);
            }
        }
        
        public static string NormalizeNote_NumberOfOverlappingNotes_Label {
            get {
                return ResourceManager.GetString("NormalizeNote_NumberOfOverlappingNotes_Label", resourceCulture);
            }
        }
        
        public static string NormalizeNote_Title {
            get {
                return ResourceManager.GetString("NormalizeNote_Title", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_AIParameter {
            get {
                return ResourceManager.GetString("NotePropertyDlg_AIParameter", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_AiVibratoAssist {
            get {
                return ResourceManager.GetString("NotePropertyDlg_AiVibratoAssist", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_Attack {
            get {
                return ResourceManager.GetString("NotePropertyDlg_Attack", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_DirectPitch {
            get {
                return ResourceManager.GetString("NotePropertyDlg_DirectPitch", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_LyricsAndPhonemes {
            get {
                return ResourceManager.GetString("NotePropertyDlg_LyricsAndPhonemes", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_Parameter {
            get {
                return ResourceManager.GetString("NotePropertyDlg_Parameter", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_Release {
            get {
                return ResourceManager.GetString("NotePropertyDlg_Release", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_Title {
            get {
                return ResourceManager.GetString("NotePropertyDlg_Title", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_VibratoMode {
            get {
                return ResourceManager.GetString("NotePropertyDlg_VibratoMode", resourceCulture);
            }
        }
        
        public static string NotePropertyDlg_VibratoParameters {
            get {
                return ResourceManager.GetString("NotePropertyDlg_VibratoParameters", resourceCulture);
            }
        }
        
        public static string NotFoundAudioFilesDlg_Msg {
            get {
                return ResourceManager.GetString("NotFoundAudioFilesDlg_Msg", resourceCulture);
            }
        }
        
        public static string NotFoundAudioFilesDlg_Title {
            get {
                return ResourceManager.GetString("NotFoundAudioFilesDlg_Title", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_AudioEffect {
            get {
                return ResourceManager.GetString("PartPropertyDlg_AudioEffect", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_Breath {
            get {
                return ResourceManager.GetString("PartPropertyDlg_Breath", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_Note {
            get {
                return ResourceManager.GetString("PartPropertyDlg_Note", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_PitchShift {
            get {
                return ResourceManager.GetString("PartPropertyDlg_PitchShift", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_Reverse {
            get {
                return ResourceManager.GetString("PartPropertyDlg_Reverse", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_RobotVoice {
            get {
                return ResourceManager.GetString("PartPropertyDlg_RobotVoice", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_SingingSkill {
            get {
                return ResourceManager.GetString("PartPropertyDlg_SingingSkill", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_Style {
            get {
                return ResourceManager.GetString("PartPropertyDlg_Style", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_StylePreset {
            get {
                return ResourceManager.GetString("PartPropertyDlg_StylePreset", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_Take {
            get {
                return ResourceManager.GetString("PartPropertyDlg_Take", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_Title {
            get {
                return ResourceManager.GetString("PartPropertyDlg_Title", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_VoiceBank {
            get {
                return ResourceManager.GetString("PartPropertyDlg_VoiceBank", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_VoiceChanger {
            get {
                return ResourceManager.GetString("PartPropertyDlg_VoiceChanger", resourceCulture);
            }
        }
        
        public static string PartPropertyDlg_VoiceColor {
            get {
                return ResourceManager.GetString("PartPropertyDlg_VoiceColor", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_ARAClientEnabled_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_ARAClientEnabled_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_CacheCapacity_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_CacheCapacity_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_CacheCapacityOption_1GB {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_CacheCapacityOption_1GB", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_CacheCapacityOption_2GB {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_CacheCapacityOption_2GB", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_CacheCapacityOption_4GB {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_CacheCapacityOption_4GB", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_CacheCapacityOption_8GB {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_CacheCapacityOption_8GB", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_CacheCapacityOption_None {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_CacheCapacityOption_None", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_CacheSize_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_CacheSize_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_ClearCache_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_ClearCache_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_CultureKind_Japanese {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_CultureKind_Japanese", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_CultureKind_USEnglish {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_CultureKind_USEnglish", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DataUse_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DataUse_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultLyric_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultLyric_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultLyricLanguage_Chinese {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultLyricLanguage_Chinese", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultLyricLanguage_English {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultLyricLanguage_English", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultLyricLanguage_Japanese {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultLyricLanguage_Japanese", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultLyricLanguage_Korean {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultLyricLanguage_Korean", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultLyricLanguage_Spanish {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultLyricLanguage_Spanish", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultTrackColor_Audio_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultTrackColor_Audio_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultTrackColor_GroupHeader {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultTrackColor_GroupHeader", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultTrackColor_Midi_Ai_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultTrackColor_Midi_Ai_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_DefaultTrackColor_Midi_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_DefaultTrackColor_Midi_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_LanguagePriority_Chinese {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_LanguagePriority_Chinese", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_LanguagePriority_English {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_LanguagePriority_English", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_LanguagePriority_Extension {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_LanguagePriority_Extension", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_LanguagePriority_Japanese {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_LanguagePriority_Japanese", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_LanguagePriority_Korean {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_LanguagePriority_Korean", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_LanguagePriority_Spanish {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_LanguagePriority_Spanish", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_LanguagPriority_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_LanguagPriority_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_Lyrics_GroupHeader {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_Lyrics_GroupHeader", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_MeasureOffset_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_MeasureOffset_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_Plugin_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_Plugin_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_SendDataEnabled_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_SendDataEnabled_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Advanced_Tab_Header {
            get {
                return ResourceManager.GetString("PreferencesDlg_Advanced_Tab_Header", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_AudioDevice_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_AudioDevice_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_AudioDevice_ConnectingToReWire {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_AudioDevice_ConnectingToReWire", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_Bit_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_Bit_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_BufferSize_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_BufferSize_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_BufferSize_ConnectingToReWire {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_BufferSize_ConnectingToReWire", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_Button_DevicePanel {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_Button_DevicePanel", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_MidiDevice_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_MidiDevice_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_SamplingRate_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_SamplingRate_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_StereoOutL_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_StereoOutL_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_StereoOutL_ConnectingToReWire {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_StereoOutL_ConnectingToReWire", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_StereoOutR_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_StereoOutR_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_StereoOutR_ConnectingToReWire {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_StereoOutR_ConnectingToReWire", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Audio_Tab_Header {
            get {
                return ResourceManager.GetString("PreferencesDlg_Audio_Tab_Header", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_APIServerTimeOut_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_APIServerTimeOut_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_AutoSave_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_AutoSave_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_AutoSave_Enable_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_AutoSave_Enable_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_CheckForUpdates_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_CheckForUpdates_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_ControlParameters_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_ControlParameters_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_ControlParametersV2Compatible_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_ControlParametersV2Compatible_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_DefaultAiVoice_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_DefaultAiVoice_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_DefaultVoice_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_DefaultVoice_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_GetCacheSize_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_GetCacheSize_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_HorizontalScroll_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_HorizontalScroll_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_HorizontalScroll_ReverseMouseWheelDirection_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_HorizontalScroll_ReverseMouseWheelDirection_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_LoadSystemMediaFile_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_LoadSystemMediaFile_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_Media_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_Media_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_PrerollPlayEnabled_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_PrerollPlayEnabled_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_ReturntoStart_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_ReturntoStart_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_ReturntoStartARA_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_ReturntoStartARA_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_SongPosition_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_SongPosition_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_SongPositionARA_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_SongPositionARA_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_SoundPreview_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_SoundPreview_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_StylePresetChangeMode_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_StylePresetChangeMode_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_StylePresetChangeMode_Confirm {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_StylePresetChangeMode_Confirm", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_StylePresetChangeMode_None {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_StylePresetChangeMode_None", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_Tab_Header {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_Tab_Header", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_General_Updates_Caption {
            get {
                return ResourceManager.GetString("PreferencesDlg_General_Updates_Caption", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_SettingsChangedMsg {
            get {
                return ResourceManager.GetString("PreferencesDlg_SettingsChangedMsg", resourceCulture);
            }
        }
        
        public static string PreferencesDlg_Title {
            get {
                return ResourceManager.GetString("PreferencesDlg_Title", resourceCulture);
            }
        }
        
        public static string PrivacyPolicy_Caption {
            get {
                return ResourceManager.GetString("PrivacyPolicy_Caption", resourceCulture);
            }
        }
        
        public static string PrivacyPolicy_URL {
            get {
                return ResourceManager.GetString("PrivacyPolicy_URL", resourceCulture);
            }
        }
        
        public static string ProjectSettingDlg_MainTuning {
            get {
                return ResourceManager.GetString("ProjectSettingDlg_MainTuning", resourceCulture);
            }
        }
        
        public static string ProjectSettingDlg_MainTuning_Unit {
            get {
                return ResourceManager.GetString("ProjectSettingDlg_MainTuning_Unit", resourceCulture);
            }
        }
        
        public static string ProjectSettingDlg_Title {
            get {
                return ResourceManager.GetString("ProjectSettingDlg_Title", resourceCulture);
            }
        }
        
        public static string ReplaceUnavailableVoiceDlg_ListTitle_NewVoice {
            get {
                return ResourceManager.GetString("ReplaceUnavailableVoiceDlg_ListTitle_NewVoice", resourceCulture);
            }
        }
        
        public static string ReplaceUnavailableVoiceDlg_ListTitle_OriginalVoice {
            get {
                return ResourceManager.GetString("ReplaceUnavailableVoiceDlg_ListTitle_OriginalVoice", resourceCulture);
            }
        }
        
        public static string ReplaceUnavailableVoiceDlg_Msg1 {
            get {
                return ResourceManager.GetString("ReplaceUnavailableVoiceDlg_Msg1", resourceCulture);
            }
        }
        
        public static string ReplaceUnavailableVoiceDlg_Msg2 {
            get {
                return ResourceManager.GetString("ReplaceUnavailableVoiceDlg_Msg2", resourceCulture);
            }
        }
        
        public static string ReplaceUnavailableVoiceDlg_Title {
            get {
                return ResourceManager.GetString("ReplaceUnavailableVoiceDlg_Title", resourceCulture);
            }
        }
        
        public static string SplitNote_NoteTranspose_Label {
            get {
                return ResourceManager.GetString("SplitNote_NoteTranspose_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_PhoneticSymbolProtect_Label {
            get {
                return ResourceManager.GetString("SplitNote_PhoneticSymbolProtect_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_ShortNoteAlert_Label {
            get {
                return ResourceManager.GetString("SplitNote_ShortNoteAlert_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_SplitLength_Label {
            get {
                return ResourceManager.GetString("SplitNote_SplitLength_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_SplitMethod_Label {
            get {
                return ResourceManager.GetString("SplitNote_SplitMethod_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_SplitMethodMelisuma_Label {
            get {
                return ResourceManager.GetString("SplitNote_SplitMethodMelisuma_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_SplitMethodOptionPhoeneticSymbol_Label {
            get {
                return ResourceManager.GetString("SplitNote_SplitMethodOptionPhoeneticSymbol_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_SplitMethodVowel_Label {
            get {
                return ResourceManager.GetString("SplitNote_SplitMethodVowel_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_SplitPosition_Label {
            get {
                return ResourceManager.GetString("SplitNote_SplitPosition_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_SplitPositionBackward_Label {
            get {
                return ResourceManager.GetString("SplitNote_SplitPositionBackward_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_SplitPositionForward_Label {
            get {
                return ResourceManager.GetString("SplitNote_SplitPositionForward_Label", resourceCulture);
            }
        }
        
        public static string SplitNote_Title {
            get {
                return ResourceManager.GetString("SplitNote_Title", resourceCulture);
            }
        }
        
        public static string StaccatoNote_Label {
            get {
                return ResourceManager.GetString("StaccatoNote_Label", resourceCulture);
            }
        }
        
        public static string StaccatoNote_Medium {
            get {
                return ResourceManager.GetString("StaccatoNote_Medium", resourceCulture);
            }
        }
        
        public static string StaccatoNote_Strong {
            get {
                return ResourceManager.GetString("StaccatoNote_Strong", resourceCulture);
            }
        }
        
        public static string StaccatoNote_Title {
            get {
                return ResourceManager.GetString("StaccatoNote_Title", resourceCulture);
            }
        }
        
        public static string StaccatoNote_Weak {
            get {
                return ResourceManager.GetString("StaccatoNote_Weak", resourceCulture);
            }
        }
        
        public static string String_OpenEditorLineupURL {
            get {
                return ResourceManager.GetString("String_OpenEditorLineupURL", resourceCulture);
            }
        }
        
        public static string String_OpenManualURL {
            get {
                return ResourceManager.GetString("String_OpenManualURL", resourceCulture);
            }
        }
        
        public static string String_OpenOfficialSiteURL {
            get {
                return ResourceManager.GetString("String_OpenOfficialSiteURL", resourceCulture);
            }
        }
        
        public static string String_OpenTutorialURL {
            get {
                return ResourceManager.GetString("String_OpenTutorialURL", resourceCulture);
            }
        }
        
        public static string StyleEditDlg_Title {
            get {
                return ResourceManager.GetString("StyleEditDlg_Title", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_AddNewTagDlg_TagName {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_AddNewTagDlg_TagName", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_AddNewTagDlg_Title {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_AddNewTagDlg_Title", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_Button_AddNewColor {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_Button_AddNewColor", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_Button_AddNewGenre {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_Button_AddNewGenre", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_Button_AddNewType {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_Button_AddNewType", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_NewStyle {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_NewStyle", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_NewStylePresetName {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_NewStylePresetName", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_SaveTargetListLabel {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_SaveTargetListLabel", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_StyleIsNotSelected {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_StyleIsNotSelected", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_SystemStyleCannotOverwrite {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_SystemStyleCannotOverwrite", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_Title {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_Title", resourceCulture);
            }
        }
        
        public static string StyleSaveAsDlg_UserStyleOverwriteInfo {
            get {
                return ResourceManager.GetString("StyleSaveAsDlg_UserStyleOverwriteInfo", resourceCulture);
            }
        }
        
        public static string TextBox_ContextMenu_Clear_Header {
            get {
                return ResourceManager.GetString("TextBox_ContextMenu_Clear_Header", resourceCulture);
            }
        }
        
        public static string TextBox_ContextMenu_Copy_Gesture {
            get {
                return ResourceManager.GetString("TextBox_ContextMenu_Copy_Gesture", resourceCulture);
            }
        }
        
        public static string TextBox_ContextMenu_Copy_Header {
            get {
                return ResourceManager.GetString("TextBox_ContextMenu_Copy_Header", resourceCulture);
            }
        }
        
        public static string TextBox_ContextMenu_Cut_Gesture {
            get {
                return ResourceManager.GetString("TextBox_ContextMenu_Cut_Gesture", resourceCulture);
            }
        }
        
        public static string TextBox_ContextMenu_Cut_Header {
            get {
                return ResourceManager.GetString("TextBox_ContextMenu_Cut_Header", resourceCulture);
            }
        }
        
        public static string TextBox_ContextMenu_Paste_Gesture {
            get {
                return ResourceManager.GetString("TextBox_ContextMenu_Paste_Gesture", resourceCulture);
            }
        }
        
        public static string TextBox_ContextMenu_Paste_Header {
            get {
                return ResourceManager.GetString("TextBox_ContextMenu_Paste_Header", resourceCulture);
            }
        }
        
        public static string TextBox_ContextMenu_SelectAll_Gesture {
            get {
                return ResourceManager.GetString("TextBox_ContextMenu_SelectAll_Gesture", resourceCulture);
            }
        }
        
        public static string TextBox_ContextMenu_SelectAll_Header {
            get {
                return ResourceManager.GetString("TextBox_ContextMenu_SelectAll_Header", resourceCulture);
            }
        }
        
        public static string ToolBar_Amplitude_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Amplitude_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Arrow_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Arrow_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_AttackReleaseEffect_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_AttackReleaseEffect_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_AutoScroll_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_AutoScroll_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Editor_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Editor_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Emotion_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Emotion_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Inspector_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Inspector_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Line_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Line_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Media_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Media_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Metronome_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Metronome_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Mixer_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Mixer_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Pencil_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Pencil_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_PhonemeTiming_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_PhonemeTiming_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Pitch_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Pitch_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_PitchEraser_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_PitchEraser_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_PitchPencil_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_PitchPencil_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Play_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Play_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Quantize_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Quantize_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Record_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Record_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Repeat_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Repeat_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Scissors_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Scissors_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Stop_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Stop_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_TogglePlaybackGuideSound_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_TogglePlaybackGuideSound_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolBar_Vibrato_ToolTip {
            get {
                return ResourceManager.GetString("ToolBar_Vibrato_ToolTip", resourceCulture);
            }
        }
        
        public static string ToolGroup_Line_Caption {
            get {
                return ResourceManager.GetString("ToolGroup_Line_Caption", resourceCulture);
            }
        }
        
        public static string ToolGroup_Pencil_Caption {
            get {
                return ResourceManager.GetString("ToolGroup_Pencil_Caption", resourceCulture);
            }
        }
        
        public static string ToolGroup_Pitch_Caption {
            get {
                return ResourceManager.GetString("ToolGroup_Pitch_Caption", resourceCulture);
            }
        }
        
        public static string ToolGroup_PitchEraser_Caption {
            get {
                return ResourceManager.GetString("ToolGroup_PitchEraser_Caption", resourceCulture);
            }
        }
        
        public static string ToolGroup_PitchPencil_Caption {
            get {
                return ResourceManager.GetString("ToolGroup_PitchPencil_Caption", resourceCulture);
            }
        }
        
        public static string TrackType_AI {
            get {
                return ResourceManager.GetString("TrackType_AI", resourceCulture);
            }
        }
        
        public static string TrackType_VOCALOID {
            get {
                return ResourceManager.GetString("TrackType_VOCALOID", resourceCulture);
            }
        }
        
        public static string TransposeNote_Label {
            get {
                return ResourceManager.GetString("TransposeNote_Label", resourceCulture);
            }
        }
        
        public static string TransposeNote_Title {
            get {
                return ResourceManager.GetString("TransposeNote_Title", resourceCulture);
            }
        }
        
        public static string VerifyLicene_DayRemaining {
            get {
                return ResourceManager.GetString("VerifyLicene_DayRemaining", resourceCulture);
            }
        }
        
        public static string VerifyLicene_DaysRemaining {
            get {
                return ResourceManager.GetString("VerifyLicene_DaysRemaining", resourceCulture);
            }
        }
        
        public static string VerifyLicene_Ended {
            get {
                return ResourceManager.GetString("VerifyLicene_Ended", resourceCulture);
            }
        }
        
        public static string VerifyLicene_FreeTrial {
            get {
                return ResourceManager.GetString("VerifyLicene_FreeTrial", resourceCulture);
            }
        }
        
        public static string VerifyLicene_TrialPeriod {
            get {
                return ResourceManager.GetString("VerifyLicene_TrialPeriod", resourceCulture);
            }
        }
        
        public static string VerifyLicense_AuthorizeNow {
            get {
                return ResourceManager.GetString("VerifyLicense_AuthorizeNow", resourceCulture);
            }
        }
        
        public static string VerifyLicense_EditorNotAuthorized {
            get {
                return ResourceManager.GetString("VerifyLicense_EditorNotAuthorized", resourceCulture);
            }
        }
        
        public static string VerifyLicense_EditorTrial {
            get {
                return ResourceManager.GetString("VerifyLicense_EditorTrial", resourceCulture);
            }
        }
        
        public static string VerifyLicense_EnterSerialNumber {
            get {
                return ResourceManager.GetString("VerifyLicense_EnterSerialNumber", resourceCulture);
            }
        }
        
        public static string VerifyLicense_EnterSerialNumberOrStartSplice {
            get {
                return ResourceManager.GetString("VerifyLicense_EnterSerialNumberOrStartSplice", resourceCulture);
            }
        }
        
        public static string VerifyLicense_Expired {
            get {
                return ResourceManager.GetString("VerifyLicense_Expired", resourceCulture);
            }
        }
        
        public static string VerifyLicense_ExpiredLeaseFile {
            get {
                return ResourceManager.GetString("VerifyLicense_ExpiredLeaseFile", resourceCulture);
            }
        }
        
        public static string VerifyLicense_FailedLaunchAuthorizer {
            get {
                return ResourceManager.GetString("VerifyLicense_FailedLaunchAuthorizer", resourceCulture);
            }
        }
        
        public static string VerifyLicense_LiteEditor1 {
            get {
                return ResourceManager.GetString("VerifyLicense_LiteEditor1", resourceCulture);
            }
        }
        
        public static string VerifyLicense_LiteEditor2 {
            get {
                return ResourceManager.GetString("VerifyLicense_LiteEditor2", resourceCulture);
            }
        }
        
        public static string VerifyLicense_NoVoice {
            get {
                return ResourceManager.GetString("VerifyLicense_NoVoice", resourceCulture);
            }
        }
        
        public static string VerifyLicense_PurchaseLicense {
            get {
                return ResourceManager.GetString("VerifyLicense_PurchaseLicense", resourceCulture);
            }
        }
        
        public static string VerifyLicense_Remaining {
            get {
                return ResourceManager.GetString("VerifyLicense_Remaining", resourceCulture);
            }
        }
        
        public static string VerifyLicense_UnsynthesizableVersion {
            get {
                return ResourceManager.GetString("VerifyLicense_UnsynthesizableVersion", resourceCulture);
            }
        }
        
        public static string VerifyLicense_VoiceNotAuthorized {
            get {
                return ResourceManager.GetString("VerifyLicense_VoiceNotAuthorized", resourceCulture);
            }
        }
        
        public static string VerifyLicense_VoiceNotAuthorizedOrExpiredLeaseFile {
            get {
                return ResourceManager.GetString("VerifyLicense_VoiceNotAuthorizedOrExpiredLeaseFile", resourceCulture);
            }
        }
        
        public static string VocaloChangerProgressDlg_Title {
            get {
                return ResourceManager.GetString("VocaloChangerProgressDlg_Title", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Languages_Chinese {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Languages_Chinese", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Languages_English {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Languages_English", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Languages_Header {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Languages_Header", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Languages_Japanese {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Languages_Japanese", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Languages_Korean {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Languages_Korean", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Languages_Spanish {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Languages_Spanish", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Latest {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Latest", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Name_Header {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Name_Header", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_SortMark_Asc {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_SortMark_Asc", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_SortMark_Desc {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_SortMark_Desc", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Title {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Title", resourceCulture);
            }
        }
        
        public static string VoiceBanksVersionDlg_Version_Header {
            get {
                return ResourceManager.GetString("VoiceBanksVersionDlg_Version_Header", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_ListTitle_NewVoice {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_ListTitle_NewVoice", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_ListTitle_OriginalVoice {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_ListTitle_OriginalVoice", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_Msg1 {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_Msg1", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_Msg2 {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_Msg2", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_Title {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_Title", resourceCulture);
            }
        }
        
        public static string VoiceChangedDlg_UninstalledVoice {
            get {
                return ResourceManager.GetString("VoiceChangedDlg_UninstalledVoice", resourceCulture);
            }
        }
        
        public static string VSGFailReason_API {
            get {
                return ResourceManager.GetString("VSGFailReason_API", resourceCulture);
            }
        }
        
        public static string VSGFailReason_Network {
            get {
                return ResourceManager.GetString("VSGFailReason_Network", resourceCulture);
            }
        }
        
        public static string VSGFailReason_Other {
            get {
                return ResourceManager.GetString("VSGFailReason_Other", resourceCulture);
            }
        }
        
        public static string VSGFailReason_Server {
            get {
                return ResourceManager.GetString("VSGFailReason_Server", resourceCulture);
            }
        }
        
        public static string Window_Title {
            get {
                return ResourceManager.GetString("Window_Title", resourceCulture);
            }
        }
    }
}
