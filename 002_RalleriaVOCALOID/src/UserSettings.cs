/*
 * Keeps the user's preferences for the editor in one lazily created shared instance, split into
 * two JSON-backed records: common settings in preferences_common.json and plugin-specific settings
 * in preferences_plugin.json, both under the directory given by PathResource. The first access to
 * Instance runs the constructor. It moves entries matching the system UI language to the front of
 * the default language priority list, then loads each file, keeping a default-filled record when a
 * file is missing or unreadable. Getters read from the records, and Register methods check and
 * write values in memory only. Nothing reaches disk until Save rewrites both files, and Save
 * ignores every error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;

namespace Ralleria.VOCALOID
{
    /// <summary>使用者設定</summary>
    public class UserSettings
    {
        #region 定数

        #region private

        /// <summary>メジャーバージョン</summary>
        private static int MajorVersion => 6;

        /// <summary>マイナーバージョン</summary>
        private static int MinorVersion => 0;

        /// <summary>リビジョンバージョン</summary>
        private static int RevisionVersion => 0;

        /// <summary>前回のアクセスディレクトリのデフォルト値</summary>
        private static string DefaultLastAccessDir => string.Empty;

        /// <summary>SMFインポートで使われる文字コードのデフォルト値</summary>
        private static CodePage DefaultEncodingOfSmfImport => CodePage.Utf8;

        /// <summary>SMFエクスポートで使われる文字コードのデフォルト値</summary>
        private static VSM.VSMEncoding DefaultEncodingOfSmfExport => VSM.VSMEncoding.Utf8;

        /// <summary>SMFインポート時にテンポ・拍子をインポートするかのデフォルト値</summary>
        private static bool DefaultShouldImportTempoAndTimeSig => true;

        /// <summary>SMFインポートでのトラックタイプのデフォルト値</summary>
        private static MidiImportTrackType DefaultMidiImportTrackType => MidiImportTrackType.AI;

        /// <summary>API接続タイムアウトのデフォルト値</summary>
        private static int DefaultApiTimeout => 3;

        /// <summary>ファイルからの読み込み時に、V2以前のVSQXにVelocity、Accent、Decayを付与するかのデフォルト値</summary>
        private static bool DefaultControlParametersV2Compatible => true;

        /// <summary>起動時に最新バージョンを確認するかのデフォルト値</summary>
        private static bool DefaultCheckForUpdatesOnLaunching => true;

        /// <summary>起動時に全てのClipFileの読み込みを行うかのデフォルト値</summary>
        private static bool DefaultLoadAllClipFilesOnLaunching => true;

        /// <summary>マウスホイールによる水平スクロールの方向を逆にするかのデフォルト値</summary>
        private static bool DefaultReverseHorizontalScrollDirectionWithMouseWheel => false;

        /// <summary>起動時にホームを表示するかのデフォルト値</summary>
        private static bool DefaultShowHomeOnLaunching => true;

        /// <summary>ショートカットキーのプリセットIDのデフォルト値</summary>
        private static string DefaultShortcutKeysPresetID => string.Empty;

        /// <summary>Partの長さのデフォルト値</summary>
        private static ulong DefaultDefaultPartDuration => 4ul;

        /// <summary>歌詞(Japanese)のデフォルト値</summary>
        private static string DefaultDefaultLyricJapanese => DefaultLyricManager.GetInitialDefaultLyric(VSM.VSMLanguageID.Japanese);
        /// <summary>発音記号(Japanese)のデフォルト値</summary>
        private static string DefaultDefaultPhonemeJapanese => DefaultLyricManager.GetDefaultPhoneme(VSM.VSMLanguageID.Japanese, DefaultDefaultLyricJapanese);

        /// <summary>歌詞(English)のデフォルト値</summary>
        private static string DefaultDefaultLyricEnglish => DefaultLyricManager.GetInitialDefaultLyric(VSM.VSMLanguageID.English);
        /// <summary>発音記号(English)のデフォルト値</summary>
        private static string DefaultDefaultPhonemeEnglish => DefaultLyricManager.GetDefaultPhoneme(VSM.VSMLanguageID.English, DefaultDefaultLyricEnglish);

        /// <summary>歌詞(Korean)のデフォルト値</summary>
        private static string DefaultDefaultLyricKorean => DefaultLyricManager.GetInitialDefaultLyric(VSM.VSMLanguageID.Korean);
        /// <summary>発音記号(Korean)のデフォルト値</summary>
        private static string DefaultDefaultPhonemeKorean => DefaultLyricManager.GetDefaultPhoneme(VSM.VSMLanguageID.Korean, DefaultDefaultLyricKorean);

        /// <summary>歌詞(Spanish)のデフォルト値</summary>
        private static string DefaultDefaultLyricSpanish => DefaultLyricManager.GetInitialDefaultLyric(VSM.VSMLanguageID.Spanish);
        /// <summary>発音記号(Spanish)のデフォルト値</summary>
        private static string DefaultDefaultPhonemeSpanish => DefaultLyricManager.GetDefaultPhoneme(VSM.VSMLanguageID.Spanish, DefaultDefaultLyricSpanish);

        /// <summary>歌詞(中文)のデフォルト値</summary>
        private static string DefaultDefaultLyricChinese => DefaultLyricManager.GetInitialDefaultLyric(VSM.VSMLanguageID.Chinese);
        /// <summary>発音記号(中文)のデフォルト値</summary>
        private static string DefaultDefaultPhonemeChinese => DefaultLyricManager.GetDefaultPhoneme(VSM.VSMLanguageID.Chinese, DefaultDefaultLyricChinese);

        /// <summary>言語優先度リストのデフォルト値</summary>
        private static readonly List<G2PALangParam> DefaultG2PALangPriorityList = new List<G2PALangParam>(6)
        {
            new G2PALangParam(0, false),
            new G2PALangParam(1, false),
            new G2PALangParam(1, true),
            new G2PALangParam(4, false),
            new G2PALangParam(3, false),
            new G2PALangParam(2, false),
        };

        /// <summary>トラック表示領域のズームのデフォルト値</summary>
        private static double DefaultTrackHorizontalZoom => 7.5;

        /// <summary>トラック表示領域のズームのデフォルト値</summary>
        private static double DefaultTrackVerticalZoom => 1d;

        /// <summary>グリッドの横方向のズームのデフォルト値</summary>
        private static double DefaultMusicalHorizontalZoom => 2.5;

        /// <summary>グリッドの縦方向のズームのデフォルト値</summary>
        private static double DefaultMusicalVerticalZoom => 3d;

        /// <summary>波形の横方向のズームのデフォルト値</summary>
        private static double DefaultWaveHorizontalZoom => 2.5;

        /// <summary>下段ゾーンのデフォルト高さ</summary>
        private static double DefaultLowerZoneHeight => 606.5;

        /// <summary>コントロールパラメータ領域の開閉のデフォルト値</summary>
        private static bool DefaultControlParameterAreaFolded => true;

        /// <summary>コントロールパラメータ領域の高さのデフォルト値</summary>
        private static double DefaultControlParameterAreaHeight => 200d;

        /// <summary>現在選択しているコントロールパラメータのデフォルト値</summary>
        private static int DefaultControlParameterType => 0;

        /// <summary>音色表示出力実行のデフォルト値</summary>
        private static bool DefaultMediaPreview => true;

        /// <summary>音色表示出力の音量のデフォルト値</summary>
        private static int DefaultMediaPreviewVolume => 0;

        /// <summary>アナリティクスのクライアントIDのデフォルト値</summary>
        private static string DefaultAnalyticsClientId => string.Empty;
        /// <summary>データ使用確認フラグのデフォルト値</summary>
        private static bool DefaultDataUseAsked => false;

        /// <summary>オーディオミックスダウンのデフォルト値</summary>
        private static AudioMixdownType DefaultAudioMixdownType => AudioMixdownType.MasterTrack;

        /// <summary>オーディオミックスダウンの対象トラック全選択状態のデフォルト値</summary>
        private static bool DefaultAudioMixdownIsAllTrackChecked => true;

        /// <summary>オーディオミックスダウンの対象外トラックのデフォルト値</summary>
        private static List<int> DefaultAudioMixdownUnselectedTrackIndices => new List<int>();

        /// <summary>オーディオミックスダウンのサンプリングレートのデフォルト値</summary>
        private static MixdownSampleRate DefaultAudioMixdownSampleRate => MixdownSampleRate.SR44100;

        /// <summary>オーディオミックスダウンの量子化ビット数のデフォルト値</summary>
        private static MixdownBitDepth DefaultAudioMixdownBitDepth => MixdownBitDepth.BD16;

        /// <summary>オーディオミックスダウンのトラックのチャンネルのデフォルト値</summary>
        private static ChannelType DefaultAudioMixdownTrackChannel => ChannelType.Stereo;

        /// <summary>オーディオミックスダウンのトラックのオーディオエフェクトバイパスのデフォルト値</summary>
        private static bool DefaultAudioMixdownTrackEffectBypass => false;

        /// <summary>オーディオミックスダウンのトラックのエクスプローラを開くかどうかのデフォルト値</summary>
        private static bool DefaultAudioMixdownTrackOpenExplorer => true;

        /// <summary>オーディオミックスダウンのパートのチャンネルのデフォルト値</summary>
        private static ChannelType DefaultAudioMixdownPartChannel => ChannelType.Stereo;

        /// <summary>オーディオミックスダウンのパートのオーディオエフェクトバイパスのデフォルト値</summary>
        private static bool DefaultAudioMixdownPartEffectBypass => false;

        /// <summary>オーディオミックスダウンのパートのエクスプローラを開くかどうかのデフォルト値</summary>
        private static bool DefaultAudioMixdownPartOpenExplorer => true;

        /// <summary>トランスポーズする音高のデフォルト値</summary>
        private static int DefaultMusicalTransposeNote => 2;

        /// <summary>スタッカート化する長さのデフォルト値</summary>
        private static StaccatoInfo.Type DefaultMusicalStaccatoNote => StaccatoInfo.Type.Medium;

        /// <summary>ノート分割する基準長のデフォルト値</summary>
        private static SplitNoteInfo.NoteSplittingLength DefaultMusicalSplitNoteLength => SplitNoteInfo.NoteSplittingLength.Sixteenth;

        /// <summary>ノート分割の起点のデフォルト値</summary>
        private static SplitNoteInfo.NoteSplittingBasePosition DefaultMusicalSplitNoteBasePosition => SplitNoteInfo.NoteSplittingBasePosition.NoteOff;

        /// <summary>ノート分割する発音記号単位のデフォルト値</summary>
        private static SplitNoteInfo.PhoneticSymbolsSplittingStrategy DefaultMusicalSplitNoteSymbolSplit => SplitNoteInfo.PhoneticSymbolsSplittingStrategy.Melisma;

        /// <summary>ノート分割する指定発音記号のデフォルト値</summary>
        private static string DefaultMusicalSplitNoteSpecificSymbol => "sil";

        /// <summary>ノート分割後の歌詞・発音記号を先頭ノートにのみ残すかどうかのデフォルト値</summary>
        private static bool DefaultMusicalSplitNoteProtection => false;

        /// <summary>ノート分割後にトランスポーズする量のデフォルト値</summary>
        private static int DefaultMusicalSplitNoteTranspose => Design.Job.SplitNote.TransposeNoteDefaultValue;

        /// <summary>「貼り付け(ノート単位)」コマンドで貼り付け対象としているノートのプロパティのデフォルト値</summary>
        private static int DefaultPasteNoteProperty => 262143;

        /// <summary>「貼り付け(Part単位)」コマンドで貼り付け対象としているPartのプロパティのデフォルト値</summary>
        private static int DefaultPastePartProperty => 4095;

        /// <summary>再生ガイド音を鳴らすかどうかのデフォルト値</summary>
        private static bool DefaultPlaybackGuideSound => true;

        /// <summary>スタイルプリセット選択変更モードのデフォルト値</summary>
        private static StylePresetChangeMode DefaultStylePresetChangeMode => StylePresetChangeMode.Confirm;

        /// <summary>歌声スタイルインスペクタの音声が閉じられているかのデフォルト値</summary>
        private static bool DefaultMidiPartInspectorVoiceClosed => false;

        /// <summary>歌声スタイルインスペクタのスタイルプリセットが閉じられているかのデフォルト値</summary>
        private static bool DefaultMidiPartInspectorStylePresetClosed => false;

        /// <summary>歌声スタイルインスペクタのスタイルが閉じられているかのデフォルト値</summary>
        private static bool DefaultMidiPartInspectorStyleClosed => false;

        /// <summary>編集できるエディタが入っていることを報告するメッセージボックスの「次回から表示しない」のデフォルト値</summary>
        private static bool DefaultEditorPaidOffMessageShown => false;

        #endregion

        #region unique

        /// <summary>最近編集したファイル履歴のデフォルト値</summary>
        private static List<string> DefaultRecentDocuments => new List<string>();

        /// <summary>アプリケーションウインドウの左方向のデフォルト値</summary>
        private static double DefaultMainWindowLeft => 100;

        /// <summary>アプリケーションウインドウの上方向のデフォルト値</summary>
        private static double DefaultMainWindowTop => 100;

        /// <summary>アプリケーションウインドウの幅のデフォルト値</summary>
        private static double DefaultMainWindowWidth => 800;

        /// <summary>アプリケーションウインドウの高さのデフォルト値</summary>
        private static double DefaultMainWindowHeight => 600;

        /// <summary>アプリケーションウインドウの状態</summary>
        private static int DefaultMainWindowState => (int)WindowState.Maximized;

        /// <summary>オーディオ出力Leftチャンネルのデフォルト値</summary>
        private static uint DefaultOutLeftChannel => 0;

        /// <summary>オーディオ出力Rightチャンネルのデフォルト値</summary>
        private static uint DefaultOutRightChannel => 1;

        /// <summary>オーディオバッファサイズのデフォルト値</summary>
        private static string DefaultAudioBufferSize => string.Empty;

        /// <summary>サンプリングレートのデフォルト値</summary>
        private static string DefaultSamplingRate => string.Empty;

        /// <summary>オーディオデバイスIDのデフォルト値</summary>
        private static string DefaultAudioDeviceID => "00000000-0000-0000-0000-000000000000";

        /// <summary>オーディオデバイスタイプのデフォルト値</summary>
        private static uint DefaultAudioDeviceType => 0;

        /// <summary>拍頭オフセットのデフォルト値</summary>
        private static int DefaultMeasureOffset => 0;

        /// <summary>選択部分の冒頭を再生位置開始とするかのデフォルト値</summary>
        private static bool DefaultReturnToStart => false;

        /// <summary>プリロール再生のデフォルト値</summary>
        private static bool DefaultPrerollPlayEnabled => false;

        /// <summary>ARA起動時に冒頭に戻す設定のデフォルト値</summary>
        private static bool DefaultReturnToStartARA => false;

        /// <summary>キャッシュ容量のデフォルト値</summary>
        private static int DefaultCacheCapacityOption => 1;

        /// <summary>ARAクライアントのデフォルト値</summary>
        private static bool DefaultARAClientEnabled => false;

        /// <summary>自動保存のデフォルト値</summary>
        private static bool DefaultAutoSaveEnabled => true;

        /// <summary>起動時の動作モードのデフォルト値</summary>
        private static int DefaultStartMode => 0;

        #endregion

        #region common

        /// <summary>歌声合成用音声ライブラリのデフォルト値</summary>
        private static string DefaultDefaultVoiceCompID => string.Empty;

        /// <summary>AI用音声ライブラリのデフォルト値</summary>
        private static string DefaultDefaultAiVoiceCompID => "BLKEA452HDSKXLD7";

        /// <summary>更新日時のデフォルト値</summary>
        private static long DefaultTime { get; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>クオンタイズのデフォルト値</summary>
        private static int DefaultTrackQuantize => 2;

        /// <summary>クオンタイズのデフォルト値</summary>
        private static int DefaultMusicalQuantize => 3;

        /// <summary>トラック表示のペイン切替ツールグループのフォアグラウンドのデフォルト値</summary>
        private static EditMode DefaultTrackPaintToolGroupForeground => EditMode.Pencil;

        /// <summary>グリッド表示のペイン切替ツールグループのフォアグラウンドのデフォルト値</summary>
        private static EditModeME DefaultMusicalPaintToolGroupForeground => EditModeME.Pencil;

        /// <summary>グリッド表示のピッチ編集のペイン切替ツールグループのフォアグラウンドのデフォルト値</summary>
        private static EditModeME DefaultMusicalPitchToolGroupForeground => EditModeME.Pitch;
        #endregion
        #endregion
        #region 変数

        #region private

        /// <summary>設定ファイルのディレクトリ</summary>
        private static string DirectoryPath => Ralleria.VOCALOID.PathResource.DirectoryPath.UserSettings;

        /// <summary>シングルトンインスタンス</summary>
        private static UserSettings instance;

        #endregion

        #endregion

        #region メンバ

        #region プロパティ

        #region public

        /// <summary>最後にアクセスしたフォルダのパス</summary>
        public string LastAccessDir => userSettingsCommon != null ? userSettingsCommon.LastAccessDir : DefaultLastAccessDir;

        /// <summary>SMFインポートで使われる文字コード</summary>
        public CodePage EncodingOfSmfImport => userSettingsCommon != null ? userSettingsCommon.EncodingOfSmfImport : DefaultEncodingOfSmfImport;

        /// <summary>SMFエクスポートで使われる文字コード</summary>
        public VSM.VSMEncoding EncodingOfSmfExport => userSettingsCommon != null ? userSettingsCommon.EncodingOfSmfExport : DefaultEncodingOfSmfExport;

        /// <summary>SMFインポート時にテンポ・拍子をインポートするか</summary>
        public bool ShouldImportTempoAndTimeSig => userSettingsCommon != null ? userSettingsCommon.ShouldImportTempoAndTimeSig : DefaultShouldImportTempoAndTimeSig;

        /// <summary>SMFインポートでのトラックタイプ</summary>
        public MidiImportTrackType MidiImportTrackType => userSettingsCommon != null ? userSettingsCommon.MidiImportTrackType : DefaultMidiImportTrackType;

        /// <summary>API接続タイムアウト</summary>
        public int ApiTimeout => userSettingsCommon != null ? userSettingsCommon.ApiTimeout : DefaultApiTimeout;

        /// <summary>ファイルからの読み込み時に、V2以前のVSQXにVelocity、Accent、Decayを付与するか</summary>
        public bool ControlParametersV2Compatible => userSettingsCommon != null ? userSettingsCommon.ControlParametersV2Compatible : DefaultControlParametersV2Compatible;

        /// <summary>起動時に最新バージョンを確認するか</summary>
        public bool CheckForUpdatesOnLaunching => userSettingsCommon != null ? userSettingsCommon.CheckForUpdatesOnLaunching : DefaultCheckForUpdatesOnLaunching;

        /// <summary>起動時に全てのClipFileの読み込みを行うか</summary>
        public bool LoadAllClipFilesOnLaunching => userSettingsCommon != null ? userSettingsCommon.LoadAllClipFilesOnLaunching : DefaultLoadAllClipFilesOnLaunching;

        /// <summary>マウスホイールによる水平スクロールの方向を逆にするか</summary>
        public bool ReverseHorizontalScrollDirectionWithMouseWheel => userSettingsCommon != null ? userSettingsCommon.ReverseHorizontalScrollDirectionWithMouseWheel : DefaultReverseHorizontalScrollDirectionWithMouseWheel;

        /// <summary>起動時にホームを表示するか</summary>
        public bool ShowHomeOnLaunching => userSettingsCommon != null ? userSettingsCommon.ShowHomeOnLaunching : DefaultShowHomeOnLaunching;

        /// <summary>更新日時</summary>
        public long Time => userSettingsCommon != null ? userSettingsCommon.Time : DefaultTime;

        /// <summary>インストール後初回起動かどうか</summary>
        public bool IsFirstLaunch => Time == DefaultTime;

        /// <summary>歌声合成用音声ライブラリ</summary>
        public string DefaultVoiceCompID => userSettingsCommon != null ? userSettingsCommon.DefaultVoiceCompID : DefaultDefaultVoiceCompID;

        /// <summary>AI用音声ライブラリ</summary>
        public string DefaultAiVoiceCompID => userSettingsCommon != null ? userSettingsCommon.DefaultAiVoiceCompID : DefaultDefaultAiVoiceCompID;

        /// <summary>VOCALOIDトラックのトラック色</summary>
        public int VocaloidTrackColor => userSettingsCommon != null ? userSettingsCommon.VocaloidTrackColor : Design.UI.Track.defaultMidiTrackColor;

        /// <summary>VOCALOIDAiトラックのトラック色</summary>
        public int VocaloidAiTrackColor => userSettingsCommon != null ? userSettingsCommon.VocaloidAiTrackColor : Design.UI.Track.defaultMidiAiTrackColor;

        /// <summary>オーディオトラックのトラック色</summary>
        public int AudioTrackColor => userSettingsCommon != null ? userSettingsCommon.AudioTrackColor : Design.UI.Track.defaultAudioTrackColor;

        /// <summary>クオンタイズ</summary>
        public int TrackQuantize => userSettingsCommon != null ? userSettingsCommon.TrackQuantize : DefaultTrackQuantize;

        /// <summary>クオンタイズ</summary>
        public int MusicalQuantize => userSettingsCommon != null ? userSettingsCommon.MusicalQuantize : DefaultMusicalQuantize;

        /// <summary>トラック表示のペイン切替ツールグループのフォアグラウンド</summary>
        public EditMode TrackPaintToolGroupForeground => userSettingsCommon != null ? userSettingsCommon.TrackPaintToolGroupForeground : DefaultTrackPaintToolGroupForeground;

        /// <summary>グリッド表示のペイン切替ツールグループのフォアグラウンド</summary>
        public EditModeME MusicalPaintToolGroupForeground => userSettingsCommon != null ? userSettingsCommon.MusicalPaintToolGroupForeground : DefaultMusicalPaintToolGroupForeground;

        /// <summary>グリッド表示のピッチ編集のペイン切替ツールグループのフォアグラウンド</summary>
        public EditModeME MusicalPitchToolGroupForeground => userSettingsCommon != null ? userSettingsCommon.MusicalPitchToolGroupForeground : DefaultMusicalPitchToolGroupForeground;

        /// <summary>トラック表示領域のズーム</summary>
        public double TrackHorizontalZoom => userSettingsCommon != null ? userSettingsCommon.TrackHorizontalZoom : DefaultTrackHorizontalZoom;

        /// <summary>トラック表示領域のズーム</summary>
        public double TrackVerticalZoom => userSettingsCommon != null ? userSettingsCommon.TrackVerticalZoom : DefaultTrackVerticalZoom;

        /// <summary>グリッドの横方向のズーム</summary>
        public double MusicalHorizontalZoom => userSettingsCommon != null ? userSettingsCommon.MusicalHorizontalZoom : DefaultMusicalHorizontalZoom;

        /// <summary>グリッドの縦方向のズーム</summary>
        public double MusicalVerticalZoom => userSettingsCommon != null ? userSettingsCommon.MusicalVerticalZoom : DefaultMusicalVerticalZoom;

        /// <summary>波形の横方向のズーム</summary>
        public double WaveHorizontalZoom => userSettingsCommon != null ? userSettingsCommon.WaveHorizontalZoom : DefaultWaveHorizontalZoom;

        /// <summary>下段ゾーンの高さ</summary>
        public double LowerZoneHeight => userSettingsCommon != null ? userSettingsCommon.LowerZoneHeight : DefaultLowerZoneHeight;

        /// <summary>コントロールパラメータ領域が畳まれているか</summary>
        public bool ControlParameterAreaFolded => userSettingsCommon != null ? userSettingsCommon.ControlParameterAreaFolded : DefaultControlParameterAreaFolded;

        /// <summary>コントロールパラメータ領域の高さ</summary>
        public double ControlParameterAreaHeight => userSettingsCommon != null ? userSettingsCommon.ControlParameterAreaHeight : DefaultControlParameterAreaHeight;

        /// <summary>現在選択しているコントロールパラメータ</summary>
        public int ControlParameterType => userSettingsCommon != null ? userSettingsCommon.ControlParameterType : DefaultControlParameterType;

        /// <summary>音色表示出力を実行するか</summary>
        public bool MediaPreview => userSettingsCommon != null ? userSettingsCommon.MediaPreview : DefaultMediaPreview;

        /// <summary>音色表示出力の音量</summary>
        public int MediaPreviewVolume => userSettingsCommon != null ? userSettingsCommon.MediaPreviewVolume : DefaultMediaPreviewVolume;

        /// <summary>ショートカットキーのプリセットID</summary>
        public string ShortcutKeysPresetID => userSettingsCommon != null ? userSettingsCommon.ShortcutKeysPresetID : DefaultShortcutKeysPresetID;

        /// <summary>Partの長さ</summary>
        public ulong DefaultPartDuration => userSettingsCommon != null ? userSettingsCommon.DefaultPartDuration : DefaultDefaultPartDuration;

        /// <summary>歌詞(Japanese)</summary>
        public string DefaultLyricJapanese => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.LyricJapanese : DefaultDefaultLyricJapanese;
        /// <summary>発音記号(Japanese)</summary>
        public string DefaultPhonemeJapanese => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.PhonemeJapanese : DefaultDefaultPhonemeJapanese;

        /// <summary>歌詞(English)</summary>
        public string DefaultLyricEnglish => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.LyricEnglish : DefaultDefaultLyricEnglish;
        /// <summary>発音記号(English)</summary>
        public string DefaultPhonemeEnglish => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.PhonemeEnglish : DefaultDefaultPhonemeEnglish;

        /// <summary>歌詞(Korean)</summary>
        public string DefaultLyricKorean => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.LyricKorean : DefaultDefaultLyricKorean;
        /// <summary>発音記号(Korean)</summary>
        public string DefaultPhonemeKorean => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.PhonemeKorean : DefaultDefaultPhonemeKorean;

        /// <summary>歌詞(Spanish)</summary>
        public string DefaultLyricSpanish => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.LyricSpanish : DefaultDefaultLyricSpanish;
        /// <summary>発音記号(Spanish)</summary>
        public string DefaultPhonemeSpanish => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.PhonemeSpanish : DefaultDefaultPhonemeSpanish;

        /// <summary>歌詞(中文)</summary>
        public string DefaultLyricChinese => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.LyricChinese : DefaultDefaultLyricChinese;
        /// <summary>発音記号(中文)</summary>
        public string DefaultPhonemeChinese => userSettingsCommon != null ? userSettingsCommon.DefaultLyric.PhonemeChinese : DefaultDefaultPhonemeChinese;

        /// <summary>言語優先度リスト</summary>
        public List<G2PALangParam> G2PALangPriorityList => userSettingsCommon != null ? userSettingsCommon.G2PALangPriorityList : DefaultG2PALangPriorityList;

        /// <summary>アナリティクスのクライアントID</summary>
        public string AnalyticsClientId => userSettingsCommon?.AnalyticsClientId ?? DefaultAnalyticsClientId;

        /// <summary>データ使用確認フラグ</summary>
        public bool DataUseAsked => userSettingsCommon?.DataUseAsked ?? DefaultDataUseAsked;

        /// <summary>オーディオミックスダウン</summary>
        public AudioMixdownType AudioMixdownType => userSettingsCommon?.AudioMixdownType ?? DefaultAudioMixdownType;

        /// <summary>オーディオミックスダウンの対象トラック全選択状態</summary>
        public bool AudioMixdownIsAllTrackChecked => userSettingsCommon?.AudioMixdownIsAllTrackChecked ?? DefaultAudioMixdownIsAllTrackChecked;

        /// <summary>オーディオミックスダウンの対象外トラック</summary>
        public List<int> AudioMixdownUnselectedTrackIndices => userSettingsCommon?.AudioMixdownUnselectedTrackIndices ?? DefaultAudioMixdownUnselectedTrackIndices;

        /// <summary>オーディオミックスダウンのトラックのサンプリングレート</summary>
        public MixdownSampleRate AudioMixdownTrackSampleRate => userSettingsCommon?.AudioMixdownTrackSampleRate ?? DefaultAudioMixdownSampleRate;

        /// <summary>オーディオミックスダウンのトラックの量子化ビット数</summary>
        public MixdownBitDepth AudioMixdownTrackBitDepth => userSettingsCommon?.AudioMixdownTrackBitDepth ?? DefaultAudioMixdownBitDepth;

        /// <summary>オーディオミックスダウンのトラックのチャンネル</summary>
        public ChannelType AudioMixdownTrackChannel => userSettingsCommon?.AudioMixdownTrackChannel ?? DefaultAudioMixdownTrackChannel;

        /// <summary>オーディオミックスダウンのトラックのオーディオエフェクトバイパス</summary>
        public bool AudioMixdownTrackEffectBypass => userSettingsCommon?.AudioMixdownTrackEffectBypass ?? DefaultAudioMixdownTrackEffectBypass;

        /// <summary>オーディオミックスダウンのトラックのエクスプローラを開くかどうか</summary>
        public bool AudioMixdownTrackOpenExplorer => userSettingsCommon?.AudioMixdownTrackOpenExplorer ?? DefaultAudioMixdownTrackOpenExplorer;

        /// <summary>オーディオミックスダウンのパートのサンプリングレート</summary>
        public MixdownSampleRate AudioMixdownPartSampleRate => userSettingsCommon?.AudioMixdownPartSampleRate ?? DefaultAudioMixdownSampleRate;

        /// <summary>オーディオミックスダウンのパートの量子化ビット数</summary>
        public MixdownBitDepth AudioMixdownPartBitDepth => userSettingsCommon?.AudioMixdownPartBitDepth ?? DefaultAudioMixdownBitDepth;

        /// <summary>オーディオミックスダウンのパートのチャンネル</summary>
        public ChannelType AudioMixdownPartChannel => userSettingsCommon?.AudioMixdownPartChannel ?? DefaultAudioMixdownPartChannel;

        /// <summary>オーディオミックスダウンのパートのオーディオエフェクトバイパス</summary>
        public bool AudioMixdownPartEffectBypass => userSettingsCommon?.AudioMixdownPartEffectBypass ?? DefaultAudioMixdownPartEffectBypass;

        /// <summary>オーディオミックスダウンのパートのエクスプローラを開くかどうか</summary>
        public bool AudioMixdownPartOpenExplorer => userSettingsCommon?.AudioMixdownPartOpenExplorer ?? DefaultAudioMixdownPartOpenExplorer;

        /// <summary>トランスポーズする音高</summary>
        public int MusicalTransposeNote => userSettingsCommon?.MusicalTransposeNote ?? DefaultMusicalTransposeNote;

        /// <summary>スタッカート化する長さ</summary>
        public StaccatoInfo.Type MusicalStaccatoNote => userSettingsCommon?.MusicalStaccatoNote ?? DefaultMusicalStaccatoNote;

        /// <summary>ノート分割する基準長</summary>
        public SplitNoteInfo.NoteSplittingLength MusicalSplitNoteLength => userSettingsCommon?.MusicalSplitLength ?? DefaultMusicalSplitNoteLength;

        /// <summary>ノート分割の起点</summary>
        public SplitNoteInfo.NoteSplittingBasePosition MusicalSplitNoteBasePosition => userSettingsCommon?.MusicalSplitNoteBasePosition ?? DefaultMusicalSplitNoteBasePosition;

        /// <summary>ノート分割する発音記号単位</summary>
        public SplitNoteInfo.PhoneticSymbolsSplittingStrategy MusicalSplitNoteSymbolSplit => userSettingsCommon?.MusicalSplitNoteSymbolSplit ?? DefaultMusicalSplitNoteSymbolSplit;

        /// <summary>ノート分割する指定発音記号</summary>
        public string MusicalSplitNoteSpecificSymbol => userSettingsCommon?.MusicalSplitNoteSpecificSymbol ?? DefaultMusicalSplitNoteSpecificSymbol;

        /// <summary>ノート分割後の歌詞・発音記号を先頭ノートにのみ残す/残さないかどうか</summary>
        public bool MusicalSplitNoteProtection => userSettingsCommon?.MusicalSplitNoteProtection ?? DefaultMusicalSplitNoteProtection;

        /// <summary>ノート分割後にトランスポーズする量</summary>
        public int MusicalSplitNoteTranspose => userSettingsCommon?.MusicalSplitNoteTranspose ?? DefaultMusicalSplitNoteTranspose;

        /// <summary>「貼り付け(ノート単位)」コマンドで貼り付け対象としているノートのプロパティの設定値</summary>
        public int PasteNoteProperty => userSettingsCommon?.PasteNoteProperty ?? DefaultPasteNoteProperty;

        /// <summary>「貼り付け(Part単位)」コマンドで貼り付け対象としているPartのプロパティの設定値</summary>
        public int PastePartProperty => userSettingsCommon?.PastePartProperty ?? DefaultPastePartProperty;

        /// <summary>再生ガイド音を鳴らすかどうかの設定値</summary>
        public bool PlaybackGuideSound => userSettingsCommon?.PlaybackGuideSound ?? DefaultPlaybackGuideSound;

        /// <summary>スタイルプリセット選択変更モード</summary>
        public StylePresetChangeMode StylePresetChangeMode => userSettingsCommon?.StylePresetChangeMode ?? DefaultStylePresetChangeMode;

        /// <summary>編集できるエディタが入っていることを報告するメッセージボックスの「次回から表示しない」にチェックが入っているかどうか</summary>
        public bool EditorPaidOffMessageShown => userSettingsCommon?.EditorPaidOffMessageShown ?? DefaultEditorPaidOffMessageShown;

        /// <summary>歌声スタイルインスペクタの音声が閉じられているか</summary>
        public bool MidiPartInspectorVoiceClosed => userSettingsCommon != null ? userSettingsCommon.MidiPartInspectorVoiceClosed : DefaultMidiPartInspectorVoiceClosed;

        /// <summary>歌声スタイルインスペクタのスタイルプリセットが閉じられているか</summary>
        public bool MidiPartInspectorStylePresetClosed => userSettingsCommon != null ? userSettingsCommon.MidiPartInspectorStylePresetClosed : DefaultMidiPartInspectorStylePresetClosed;

        /// <summary>歌声スタイルインスペクタのスタイルが閉じられているか</summary>
        public bool MidiPartInspectorStyleClosed => userSettingsCommon != null ? userSettingsCommon.MidiPartInspectorStyleClosed : DefaultMidiPartInspectorStyleClosed;

        #endregion

        #region unique

        /// <summary>最近編集したファイル履歴</summary>
        public List<string> RecentDocuments => userSettingsUnique != null ? userSettingsUnique.RecentDocuments : UserSettings.DefaultRecentDocuments;

        /// <summary>アプリケーションウインドウの左方向</summary>
        public double MainWindowLeft => userSettingsUnique != null ? userSettingsUnique.MainWindowLeft : UserSettings.DefaultMainWindowLeft;

        /// <summary>アプリケーションウインドウの上方向</summary>
        public double MainWindowTop => userSettingsUnique != null ? userSettingsUnique.MainWindowTop : UserSettings.DefaultMainWindowTop;

        /// <summary>アプリケーションウインドウの幅</summary>
        public double MainWindowWidth => userSettingsUnique != null ? userSettingsUnique.MainWindowWidth : UserSettings.DefaultMainWindowWidth;

        /// <summary>アプリケーションウインドウの高さ</summary>
        public double MainWindowHeight => userSettingsUnique != null ? userSettingsUnique.MainWindowHeight : UserSettings.DefaultMainWindowHeight;

        /// <summary>アプリケーションウインドウの状態</summary>
        public int MainWindowState => userSettingsUnique != null ? userSettingsUnique.MainWindowState : UserSettings.DefaultMainWindowState;

        /// <summary>オーディオ出力Leftチャンネル</summary>
        public uint OutLeftChannel => userSettingsUnique != null ? userSettingsUnique.OutLeftChannel : UserSettings.DefaultOutLeftChannel;

        /// <summary>オーディオ出力Rightチャンネル</summary>
        public uint OutRightChannel => userSettingsUnique != null ? userSettingsUnique.OutRightChannel : UserSettings.DefaultOutRightChannel;

        /// <summary>オーディオバッファサイズ</summary>
        public string AudioBufferSize => userSettingsUnique != null ? userSettingsUnique.AudioBufferSize : UserSettings.DefaultAudioBufferSize;

        /// <summary>サンプリングレート</summary>
        public string SamplingRate => userSettingsUnique != null ? userSettingsUnique.SamplingRate : UserSettings.DefaultSamplingRate;

        /// <summary>オーディオデバイスID</summary>
        public string AudioDeviceID => userSettingsUnique != null ? userSettingsUnique.AudioDeviceID : UserSettings.DefaultAudioDeviceID;

        /// <summary>オーディオデバイスタイプ</summary>
        public uint AudioDeviceType => userSettingsUnique != null ? userSettingsUnique.AudioDeviceType : UserSettings.DefaultAudioDeviceType;

        /// <summary>拍頭オフセット</summary>
        public int MeasureOffset => userSettingsUnique != null ? userSettingsUnique.MeasureOffset : UserSettings.DefaultMeasureOffset;

        /// <summary>選択部分の冒頭を再生位置開始とするか</summary>
        public bool ReturnToStart => userSettingsUnique != null ? userSettingsUnique.ReturnToStart : UserSettings.DefaultReturnToStart;

        /// <summary>プリロール再生</summary>
        public bool PrerollPlayEnabled => userSettingsUnique != null ? userSettingsUnique.PrerollPlayEnabled : UserSettings.DefaultPrerollPlayEnabled;

        /// <summary>ARA起動時に冒頭に戻す設定</summary>
        public bool ReturnToStartARA => userSettingsUnique != null ? userSettingsUnique.ReturnToStartARA : UserSettings.DefaultReturnToStartARA;

        /// <summary>キャッシュ容量</summary>
        public int CacheCapacityOption => userSettingsUnique != null ? userSettingsUnique.CacheCapacityOption : UserSettings.DefaultCacheCapacityOption;

        /// <summary>ARAクライアント</summary>
        public bool ARAClientEnabled => userSettingsUnique != null ? userSettingsUnique.ARAClientEnabled : UserSettings.DefaultARAClientEnabled;

        /// <summary>自動保存</summary>
        public bool AutoSaveEnabled => userSettingsUnique != null ? userSettingsUnique.AutoSaveEnabled : UserSettings.DefaultAutoSaveEnabled;

        /// <summary>起動時の動作モード</summary>
        public int StartMode => userSettingsUnique != null ? userSettingsUnique.StartMode : UserSettings.DefaultStartMode;

        #endregion

        #endregion

        #region private

        /// <summary>読み込んで保持しているユーザ設定</summary>
        private readonly UserSettings_Common userSettingsCommon = new UserSettings_Common();

        /// <summary>プラグイン固有のユーザ設定</summary>
        private readonly UserSettings_Unique userSettingsUnique = new UserSettings_Unique();

        #region 読み込み

        /// <summary>コンストラクタ</summary>
        private UserSettings()
        {
            // システムのUI言語に対応する言語を、優先順位リストの先頭に持ってきます。

            // システムのUI言語取得用コード
            var uiLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // The UI culture's two-letter language name decides which language group leads the
            // default priority list. When the name is empty, the reordering is skipped and the
            // list keeps its declared order of LangIDs 0, 1, 1, 4, 3, 2.
            if (!string.IsNullOrEmpty(uiLanguage))
            {
                // LanguageCodeManager turns the two-letter name into the LangID space that
                // G2PALangParam uses. The next check treats -1 as a language it does not know.
                int langId = LanguageCodeManager.GetLanguageID(uiLanguage);

                // An unknown language leaves the default list untouched. Only a recognised LangID
                // can change the order.
                if (langId != -1)
                {
                    // 言語切り替えに言語が含まれているなら、優先順位リストの先頭に持って来る
                    var count = 0;
                    // This loop reorders the static DefaultG2PALangPriorityList in place. The list
                    // object is shared, so the change also shows through the field-initialized
                    // UserSettings_Common and through any record that Load creates. A loaded file
                    // without a languagePriorityList key therefore ends up with the reordered
                    // list. The reordering runs before Load for that reason.
                    for (int i = 0; i < UserSettings.DefaultG2PALangPriorityList.Count; i++)
                    {
                        // count is the next front slot to fill. Only positions after it are
                        // examined. Worked example for langId 1 on LangIDs [0,1,1,4,3,2]: at i=1
                        // the first 1 moves to slot 0 and count becomes 1. At i=2 the second 1
                        // moves to slot 1 and count becomes 2. The result is [1,1,0,4,3,2]. For
                        // langId 0 the only match sits at i=0, which is not greater than count, so
                        // the list stays unchanged.
                        if (i > count)
                        {
                            // The match compares LangID only, and the boolean second constructor
                            // argument plays no part. Both entries with LangID 1 in the default
                            // list therefore move together.
                            if (UserSettings.DefaultG2PALangPriorityList[i].LangID == langId)
                            {
                                // The entry is held before removal so that it can be reinserted at
                                // the front slot.
                                var param = UserSettings.DefaultG2PALangPriorityList[i];
                                // RemoveAt(i) shifts the later entries down by one. The Insert
                                // that follows shifts the block from count to i-1 up by one, so
                                // the entry that was at i+1 ends up back at i+1. The loop's next
                                // index therefore still lands on the next unvisited entry, and
                                // none is skipped.
                                UserSettings.DefaultG2PALangPriorityList.RemoveAt(i);
                                // The entry is inserted at count, not at 0, so that matches found
                                // earlier stay ahead of it.
                                UserSettings.DefaultG2PALangPriorityList.Insert(count, param);
                                // Advancing count keeps the moved entries in their original
                                // relative order. In the langId 1 example, the entry built with
                                // false stays ahead of the one built with true.
                                count++;
                            }
                        }
                    }
                }
            }

            // Load returns null when the file is absent, empty, holds a JSON null, or fails to
            // read or parse. In those cases the field keeps its initializer instance, which is
            // filled entirely from the static defaults.
            var userSettingsCommon = UserSettings_Common.Load();
            // A loaded record replaces the default one. Its keys that the file does not contain
            // keep the property initializers' defaults.
            if (userSettingsCommon != null)
                this.userSettingsCommon = userSettingsCommon;

            // 固有の設定読み込み
            var userSettingsUnique = UserSettings_Unique.Load();
            // The plugin-specific file is loaded independently. A failure here does not affect the
            // common settings already loaded, and the reverse also holds.
            if (userSettingsUnique != null)
            {
                // The loaded record replaces the default-initialized one. From here on, every
                // getter and Register method in the unique group works on this object.
                this.userSettingsUnique = userSettingsUnique;
            }
        }

        #endregion

        #endregion

        #endregion

        #region メソッド

        #region public

        /// <summary>シングルトンインスタンス</summary>
        public static UserSettings Instance
        {
            // The instance is created lazily. The first caller pays for reading both files and for
            // reordering the language list.
            get
            {
                // Only the first access finds the static field null. Every later access returns
                // the same object, so the constructor's file reads and list reordering happen once
                // for that instance.
                if (instance == null)
                    instance = new UserSettings();
                // Callers share this one object, so a value registered through it is visible to
                // every other reader before any Save.
                return instance;
            }
        }

        /// <summary>設定値をファイルに書き込む</summary>
        public void Save()
        {
            // The common record is written first. Its Save catches its own exceptions, so a failed
            // write here still lets the plugin file be written next.
            userSettingsCommon?.Save();
            // The plugin-specific record goes to its own file. Callers must invoke Save after
            // registering values, or the changes are lost when the process ends.
            userSettingsUnique?.Save();
        }

        /// <summary>
        /// 「最後にアクセスしたディレクトリパス」を登録する
        /// </summary>
        public void RegisterLastAccessDir(string lastAccessDir)
        {
            // Null or empty paths are ignored, and the previously stored directory stays in place.
            // LastAccessDir therefore never becomes empty through this method once a path has been
            // set.
            if (string.IsNullOrEmpty(lastAccessDir))
                return;
            // The path is stored as given, with no check that the directory exists.
            userSettingsCommon.LastAccessDir = lastAccessDir;
        }

        /// <summary>
        /// 「SMFインポートの文字コード」を登録する
        /// </summary>
        public void RegisterEncodingOfSmfImport(CodePage codePage)
        {
            // Any CodePage value is accepted. EncodingOfSmfImport reads it back directly.
            userSettingsCommon.EncodingOfSmfImport = codePage;
        }

        /// <summary>
        /// 「SMFエクスポートの文字コード」を登録する
        /// </summary>
        public void RegisterEncodingOfSmfExport(VSM.VSMEncoding encoding)
        {
            // Any export encoding is stored without validation. It goes to the common file under
            // encodingOfSMFExport.
            userSettingsCommon.EncodingOfSmfExport = encoding;
        }

        /// <summary>
        /// 「SMFインポート時にテンポ・拍子をインポートするか」を登録する
        /// </summary>
        public void RegisterShouldImportTempoAndTimeSig(bool shouldImport)
        {
            // The flag is kept in the common record. ShouldImportTempoAndTimeSig returns it on the
            // next read, even before Save.
            userSettingsCommon.ShouldImportTempoAndTimeSig = shouldImport;
        }

        /// <summary>
        /// 「レーンへのインポートタイプ」を登録する
        /// </summary>
        public void RegisterMidiImportTrackType(MidiImportTrackType trackType)
        {
            // The track type is stored without a range check. Its default when nothing has been
            // registered is MidiImportTrackType.AI.
            userSettingsCommon.MidiImportTrackType = trackType;
        }

        /// <summary>
        /// 「API接続タイムアウト」を登録する
        /// </summary>
        public void RegisterApiTimeout(int apiTimeout)
        {
            // Negative timeouts are rejected and the old value is kept. Zero passes the check and
            // is stored. The default is 3.
            if (0 > apiTimeout)
                return;

            // Reached only for timeouts of zero or more.
            userSettingsCommon.ApiTimeout = apiTimeout;
        }

        /// <summary>
        /// 「V2以前のVSQXにVelocity、Accent、Decayを付与する」のチェック状態を登録する
        /// </summary>
        public void RegisterControlParametersV2Compatible(bool check)
        {
            // The flag is stored as given. ControlParametersV2Compatible reads it back, with true
            // as the default.
            userSettingsCommon.ControlParametersV2Compatible = check;
        }

        /// <summary>
        /// 「起動時に最新バージョン確認」を登録する
        /// </summary>
        public void RegisterCheckForUpdatesOnLaunching(bool check)
        {
            // Stored in the common record. CheckForUpdatesOnLaunching defaults to true when the
            // file has no value.
            userSettingsCommon.CheckForUpdatesOnLaunching = check;
        }

        /// <summary>
        /// 「起動時に全てのClipファイルを読み込む」を登録する
        /// </summary>
        public void RegisterLoadAllClipFilesOnLaunching(bool check)
        {
            // Stored as given, and persisted to preferences_common.json on Save.
            userSettingsCommon.LoadAllClipFilesOnLaunching = check;
        }

        /// <summary>
        /// 「マウスホイールによる水平スクロールの方向を逆にする」を登録する
        /// </summary>
        public void RegisterReverseHorizontalScrollDirectionWithMouseWheel(bool check)
        {
            // The scroll direction flag is stored without further checks. Its default is false.
            userSettingsCommon.ReverseHorizontalScrollDirectionWithMouseWheel = check;
        }

        /// <summary>
        /// 「起動時にホームを表示する」を登録する
        /// </summary>
        public void RegisterShowHomeOnLaunching(bool show)
        {
            // Stored as given. ShowHomeOnLaunching returns it, with true as the default.
            userSettingsCommon.ShowHomeOnLaunching = show;
        }

        /// <summary>
        /// 歌声合成用音声ライブラリを登録する
        /// </summary>
        public void RegisterDefaultVoiceCompID(string compID)
        {
            // An empty or null component ID is ignored. The stored ID stays as it was, which is
            // initially the empty default.
            if (string.IsNullOrEmpty(compID))
                return;

            // Any non-empty string is stored, with no check that the component exists.
            userSettingsCommon.DefaultVoiceCompID = compID;
        }

        /// <summary>
        /// AI用音声ライブラリを登録する
        /// </summary>
        public void RegisterDefaultAiVoiceCompID(string compID)
        {
            // An empty or null ID leaves the AI voice setting at its previous value, so the
            // non-empty default cannot be cleared through this method.
            if (string.IsNullOrEmpty(compID))
                return;

            // Reached only with a non-empty ID.
            userSettingsCommon.DefaultAiVoiceCompID = compID;
        }

        /// <summary>
        /// VOCALOIDトラックのトラック色を登録する
        /// </summary>
        public void RegisterVocaloidTrackColor(int trackColor)
        {
            // Negative colour values are rejected and zero is accepted. When the common record is
            // absent, the getter falls back to Design.UI.Track.defaultMidiTrackColor.
            if (0 > trackColor)
                return;

            // The colour is stored as an int, and the file keeps it under VOCALOIDTrackColor.
            userSettingsCommon.VocaloidTrackColor = trackColor;
        }

        /// <summary>
        /// VOCALOIDAiトラックのトラック色を登録する
        /// </summary>
        public void RegisterVocaloidAiTrackColor(int trackColor)
        {
            // The same non-negative rule as the VOCALOID track colour applies. A negative value
            // leaves the stored colour unchanged.
            if (0 > trackColor)
                return;

            // Stored under VOCALOIDAiTrackColor in the common file.
            userSettingsCommon.VocaloidAiTrackColor = trackColor;
        }

        /// <summary>
        /// オーディオトラックのトラック色を登録する
        /// </summary>
        public void RegisterAudioTrackColor(int trackColor)
        {
            // Negative audio track colours are ignored, and zero or more is stored.
            if (0 > trackColor)
                return;

            // Stored under audioTrackColor. AudioTrackColor reads it back.
            userSettingsCommon.AudioTrackColor = trackColor;
        }

        /// <summary>
        /// 言語ごとのLyricを登録する
        /// </summary>
        public void RegisterDefaultLyric(VSM.VSMLanguageID langID, string lyric, string phoneme)
        {
            // Both lyric and phoneme must be non-empty. If either is missing, neither is stored,
            // so a pair can never be half-updated.
            if (string.IsNullOrEmpty(lyric) || string.IsNullOrEmpty(phoneme))
                return;

            // Each supported language writes its own lyric and phoneme pair in DefaultLyric. A
            // language ID outside the five cases falls through the switch and changes nothing.
            switch (langID)
            {
                // Japanese lyric and phoneme are stored together and read back through
                // DefaultLyricJapanese and DefaultPhonemeJapanese.
                case VSM.VSMLanguageID.Japanese:
                    userSettingsCommon.DefaultLyric.LyricJapanese = lyric;
                    userSettingsCommon.DefaultLyric.PhonemeJapanese = phoneme;
                    break;
                // English pair, stored under lyricEnglish and phonemeEnglish in the defaultLyric
                // object of the file.
                case VSM.VSMLanguageID.English:
                    userSettingsCommon.DefaultLyric.LyricEnglish = lyric;
                    userSettingsCommon.DefaultLyric.PhonemeEnglish = phoneme;
                    break;
                // Korean pair. Only these two fields change, and the other languages keep their
                // values.
                case VSM.VSMLanguageID.Korean:
                    userSettingsCommon.DefaultLyric.LyricKorean = lyric;
                    userSettingsCommon.DefaultLyric.PhonemeKorean = phoneme;
                    break;
                // Spanish pair, stored side by side like the others.
                case VSM.VSMLanguageID.Spanish:
                    userSettingsCommon.DefaultLyric.LyricSpanish = lyric;
                    userSettingsCommon.DefaultLyric.PhonemeSpanish = phoneme;
                    break;
                // Chinese pair, the last case. Nothing else in DefaultLyric is touched.
                case VSM.VSMLanguageID.Chinese:
                    userSettingsCommon.DefaultLyric.LyricChinese = lyric;
                    userSettingsCommon.DefaultLyric.PhonemeChinese = phoneme;
                    break;
            }
        }

        /// <summary>
        /// 言語優先度リストを登録する
        /// </summary>
        public void RegisterLanguagePriorityList(List<G2PALangParam> list)
        {
            // The caller's list object itself is stored, with no null check. Later changes the
            // caller makes to that list show up through G2PALangPriorityList. If null is passed,
            // the getter returns null, because it tests only whether the record exists.
            userSettingsCommon.G2PALangPriorityList = list;
        }

        /// <summary>
        /// クオンタイズを登録する
        /// </summary>
        public void RegisterTrackQuantize(int quantize)
        {
            // Negative quantize values are rejected, and zero or more is stored. The track default
            // is 2.
            if (0 > quantize)
                return;

            // Stored under trackQuantize in the common file.
            userSettingsCommon.TrackQuantize = quantize;
        }

        /// <summary>
        /// クオンタイズを登録する
        /// </summary>
        public void RegisterMusicalQuantize(int quantize)
        {
            // The same non-negative rule applies for the grid quantize, whose default is 3.
            if (0 > quantize)
                return;

            // Stored under musicalQuantize. MusicalQuantize reads it back.
            userSettingsCommon.MusicalQuantize = quantize;
        }

        /// <summary>
        /// トラック表示のペイン切替ツールグループのフォアグラウンドを登録する
        /// </summary>
        public void RegisterTrackPaintToolGroupForeground(EditMode mode)
        {
            // Only Pencil and Line (the track tool group's two tools) can be stored. Any other
            // mode returns without changing the stored value.
            switch (mode)
            {
                case EditMode.Pencil:
                case EditMode.Line:
                    break;
                default:
                    return;
            }
            // Only Pencil or Line reach this assignment.
            userSettingsCommon.TrackPaintToolGroupForeground = mode;
        }

        /// <summary>
        /// グリッド表示のペイン切替ツールグループのフォアグラウンドを登録する
        /// </summary>
        public void RegisterMusicalPaintToolGroupForeground(EditModeME mode)
        {
            // The grid paint tool group accepts only Pencil and Line. Other modes leave the
            // setting unchanged.
            switch (mode)
            {
                case EditModeME.Pencil:
                case EditModeME.Line:
                    break;
                default:
                    return;
            }
            // Only Pencil or Line are written here. The default from the static constant is
            // Pencil.
            userSettingsCommon.MusicalPaintToolGroupForeground = mode;
        }

        /// <summary>
        /// グリッド表示のピッチ編集のペイン切替ツールグループのフォアグラウンドを登録する
        /// </summary>
        public void RegisterMusicalPitchToolGroupForeground(EditModeME mode)
        {
            // The pitch tool group accepts only Pitch, PitchPencil and PitchEraser. Any other mode
            // returns early and keeps the stored value, which defaults to Pitch.
            switch (mode)
            {
                case EditModeME.Pitch:
                case EditModeME.PitchPencil:
                case EditModeME.PitchEraser:
                    break;
                default:
                    return;
            }
            // Stored under musicalPitchToolGroupForeground.
            userSettingsCommon.MusicalPitchToolGroupForeground = mode;
        }

        /// <summary>
        /// トラック表示領域のズームを登録する
        /// </summary>
        public void RegisterTrackHorizontalZoom(double zoom)
        {
            // Negative zoom is rejected and zero is stored. The track horizontal default is 7.5.
            if (0 > zoom)
                return;

            // Stored in the common record and read back by TrackHorizontalZoom.
            userSettingsCommon.TrackHorizontalZoom = zoom;
        }

        /// <summary>
        /// トラック表示領域のズームを登録する
        /// </summary>
        public void RegisterTrackVerticalZoom(double zoom)
        {
            // The same non-negative rule applies. The default vertical track zoom is 1.
            if (0 > zoom)
                return;

            // Stored under trackVerticalZoom.
            userSettingsCommon.TrackVerticalZoom = zoom;
        }

        /// <summary>
        /// グリッドの横方向のズームを登録する
        /// </summary>
        public void RegisterMusicalHorizontalZoom(double zoom)
        {
            // Grid horizontal zoom keeps non-negative values only. The default is 2.5.
            if (0 > zoom)
                return;

            // Stored under musicalHorizontalZoom.
            userSettingsCommon.MusicalHorizontalZoom = zoom;
        }

        /// <summary>
        /// グリッドの縦方向のズームを登録する
        /// </summary>
        public void RegisterMusicalVerticalZoom(double zoom)
        {
            // Grid vertical zoom rejects negatives. The default is 3.
            if (0 > zoom)
                return;

            // Stored under musicalVerticalZoom.
            userSettingsCommon.MusicalVerticalZoom = zoom;
        }

        /// <summary>
        /// 波形の横方向のズームを登録する
        /// </summary>
        public void RegisterWaveHorizontalZoom(double zoom)
        {
            // Waveform horizontal zoom rejects negatives. The default is 2.5, the same as the
            // grid's horizontal zoom.
            if (0 > zoom)
                return;

            // Stored under waveHorizontalZoom.
            userSettingsCommon.WaveHorizontalZoom = zoom;
        }

        /// <summary>
        /// 下段ゾーンの高さを登録する
        /// </summary>
        public void RegisterLowerZoneHeight(double lowerZoneHeight)
        {
            // A negative height is ignored. The default is 606.5.
            if (0 > lowerZoneHeight)
                return;

            // The file keeps this under the key spelled lowerZoneHeihgt in the attribute on
            // LowerZoneHeight. Existing files are read by that exact key, so the key has to stay
            // as written.
            userSettingsCommon.LowerZoneHeight = lowerZoneHeight;
        }

        /// <summary>
        /// コントロールパラメータ領域の開閉を登録する
        /// </summary>
        public void RegisterControlParameterAreaFolded(bool isFolded)
        {
            // The folded state is stored as given. The default is folded.
            userSettingsCommon.ControlParameterAreaFolded = isFolded;
        }

        /// <summary>
        /// コントロールパラメータ領域の高さを登録する
        /// </summary>
        public void RegisterControlParameterAreaHeight(double height)
        {
            // A negative area height is ignored. The default is 200.
            if (0 > height)
                return;

            // Stored under controlParameterAreaHeight.
            userSettingsCommon.ControlParameterAreaHeight = height;
        }

        /// <summary>
        /// 現在選択しているコントロールパラメータを登録する
        /// </summary>
        public void RegisterControlParameterType(int type)
        {
            // Any integer is accepted, with no range check against the available control
            // parameters. The default is 0.
            userSettingsCommon.ControlParameterType = type;
        }

        /// <summary>
        /// 音色表示出力を実行するかを登録する
        /// </summary>
        public void RegisterMediaPreview(bool preview)
        {
            // Stored as given. MediaPreview defaults to true.
            userSettingsCommon.MediaPreview = preview;
        }

        /// <summary>
        /// 音色表示出力の音量を登録する
        /// </summary>
        public void RegisterMediaPreviewVolume(int volume)
        {
            // The volume is stored without a range check. The default is 0.
            userSettingsCommon.MediaPreviewVolume = volume;
        }

        /// <summary>
        /// ショートカットキーのプリセットIDを登録する
        /// </summary>
        public void RegisterShortcutKeysPresetID(string presetID)
        {
            // Null is accepted and stored. ShortcutKeysPresetID then returns null rather than the
            // empty default, because its getter tests only whether the record exists.
            userSettingsCommon.ShortcutKeysPresetID = presetID;
        }

        /// <summary>
        /// Partの長さを登録する
        /// </summary>
        public void RegisterDefaultPartDuration(ulong partDuration)
        {
            // Any ulong is stored, zero included. The default duration is 4.
            userSettingsCommon.DefaultPartDuration = partDuration;
        }

        /// <summary>アナリティクスのクライアントIDを登録する</summary>
        public void RegisterAnalyticsClientId(string clientId)
        {
            // Null may be stored here. AnalyticsClientId uses ?. and ??, so a stored null reads
            // back as the empty default.
            userSettingsCommon.AnalyticsClientId = clientId;
        }

        /// <summary>データ使用確認フラグを登録する</summary>
        public void RegisterDataUseAsked(bool isAsked)
        {
            // Stored as given under dataUseAsked.
            userSettingsCommon.DataUseAsked = isAsked;
        }

        /// <summary>
        /// オーディオミックスダウントラックをトラックを登録する
        /// </summary>
        public void RegisterAudioMixdownTrackOption(AudioMixdownType mixdownType, bool isAllTrackChecked, List<int> unselectedTrackIndices, MixdownOption option)
        {
            // A null option drops the whole call. The mixdown type, the all-track flag and the
            // unselected indices are discarded too, even though they do not come from the option.
            if (null == option)
                return;

            // The mixdown type and track selection are written only together with the option's
            // audio format.
            userSettingsCommon.AudioMixdownType = mixdownType;
            // The all-track flag is stored next to the list of excluded indices. The two are
            // written in the same call.
            userSettingsCommon.AudioMixdownIsAllTrackChecked = isAllTrackChecked;
            // The list reference is stored as given, and null is accepted. A null reads back
            // through AudioMixdownUnselectedTrackIndices as a new empty list, because that getter
            // uses ??.
            userSettingsCommon.AudioMixdownUnselectedTrackIndices = unselectedTrackIndices;
            // Track sample rate and bit depth share their defaults with the part settings, which
            // are 44100 and 16-bit.
            userSettingsCommon.AudioMixdownTrackSampleRate = option.SampleRate;
            // Stored under audioMixdownTrackBitDepth.
            userSettingsCommon.AudioMixdownTrackBitDepth = option.BitDepth;
            // Channel layout for track mixdown. Its default is stereo.
            userSettingsCommon.AudioMixdownTrackChannel = option.Channel;
            // This overwrites any value set earlier by RegisterAudioMixdownTrackEffectBypass.
            // Whichever of the two calls comes last wins.
            userSettingsCommon.AudioMixdownTrackEffectBypass = option.IsAudioEffectBypass;
            // The same last-write rule applies against RegisterAudioMixdownTrackOpenExplorer.
            userSettingsCommon.AudioMixdownTrackOpenExplorer = option.OpenExplorer;
        }

        /// <summary>
        /// オーディオミックスダウンパートをトラックを登録する
        /// </summary>
        public void RegisterAudioMixdownPartOption(MixdownOption option)
        {
            // A null option leaves every part mixdown setting unchanged.
            if (null == option)
                return;

            // Part settings are kept separately from track settings. Their sample rate is stored
            // under its own key, although the default is shared.
            userSettingsCommon.AudioMixdownPartSampleRate = option.SampleRate;
            // Stored under audioMixdownPartBitDepth.
            userSettingsCommon.AudioMixdownPartBitDepth = option.BitDepth;
            // Part channel layout. Its default is stereo.
            userSettingsCommon.AudioMixdownPartChannel = option.Channel;
            // Shares its field with RegisterAudioMixdownPartEffectBypass, so the later call
            // determines the saved value.
            userSettingsCommon.AudioMixdownPartEffectBypass = option.IsAudioEffectBypass;
            // Shares its field with RegisterAudioMixdownPartOpenExplorer.
            userSettingsCommon.AudioMixdownPartOpenExplorer = option.OpenExplorer;
        }

        /// <summary>
        /// オーディオミックスダウントラックのオーディオエフェクトバイパスを登録する
        /// </summary>
        public void RegisterAudioMixdownTrackEffectBypass(bool isEffectBypass)
        {
            // Changes only the bypass flag. The other track mixdown values from
            // RegisterAudioMixdownTrackOption stay as they are.
            userSettingsCommon.AudioMixdownTrackEffectBypass = isEffectBypass;
        }

        /// <summary>
        /// オーディオミックスダウンパートのオーディオエフェクトバイパスを登録する
        /// </summary>
        public void RegisterAudioMixdownPartEffectBypass(bool isEffectBypass)
        {
            // Changes only the part bypass flag.
            userSettingsCommon.AudioMixdownPartEffectBypass = isEffectBypass;
        }

        /// <summary>
        /// オーディオミックスダウントラックのエクスプローラを開く/開くかどうかを登録する
        /// </summary>
        public void RegisterAudioMixdownTrackOpenExplorer(bool openExplorer)
        {
            // Stored under audioMixdownTrackOpenExplorer. The default is true.
            userSettingsCommon.AudioMixdownTrackOpenExplorer = openExplorer;
        }

        /// <summary>
        /// オーディオミックスダウンパートのエクスプローラを開く/開くかどうかを登録する
        /// </summary>
        public void RegisterAudioMixdownPartOpenExplorer(bool openExplorer)
        {
            // Stored under audioMixdownPartOpenExplorer.
            userSettingsCommon.AudioMixdownPartOpenExplorer = openExplorer;
        }

        /// <summary>
        /// トランスポーズする音高を登録する
        /// </summary>
        public void RegisterMusicalTransposeNote(int transpose)
        {
            // Any integer is stored, negative included, with no range check. The default is 2.
            userSettingsCommon.MusicalTransposeNote = transpose;
        }

        /// <summary>
        /// スタッカート化する長さを登録する
        /// </summary>
        public void RegisterMusicalStaccatoNote(StaccatoInfo.Type type)
        {
            // Stored as given. The default length type is Medium.
            userSettingsCommon.MusicalStaccatoNote = type;
        }

        /// <summary>
        /// ノート分割する基準長を登録する
        /// </summary>
        public void RegisterMusicalSplitNoteLength(SplitNoteInfo.NoteSplittingLength length)
        {
            // The file key is musicalSplitNoteLength, but the record property is named
            // MusicalSplitLength. MusicalSplitNoteLength reads it back through that property.
            userSettingsCommon.MusicalSplitLength = length;
        }

        /// <summary>
        /// ノート分割の起点を登録する
        /// </summary>
        public void RegisterMusicalSplitNoteBasePosition(SplitNoteInfo.NoteSplittingBasePosition position)
        {
            // Stored as given. The default base position is NoteOff.
            userSettingsCommon.MusicalSplitNoteBasePosition = position;
        }

        /// <summary>
        /// ノート分割する発音記号単位を登録する
        /// </summary>
        public void RegisterMusicalSplitNoteSymbolSplit(SplitNoteInfo.PhoneticSymbolsSplittingStrategy strategy)
        {
            // Stored as given. The default strategy is Melisma.
            userSettingsCommon.MusicalSplitNoteSymbolSplit = strategy;
        }

        /// <summary>
        /// ノート分割する指定発音記号を登録する
        /// </summary>
        public void RegisterMusicalSplitNoteSpecificSymbol(string symbol)
        {
            // Null or empty strings are stored as given. A null reads back as the default "sil",
            // because the getter uses ??, while an empty string is returned as is.
            userSettingsCommon.MusicalSplitNoteSpecificSymbol = symbol;
        }

        /// <summary>
        /// ノート分割後の歌詞・発音記号を先頭ノートにのみ残す/残さないかどうかを登録する
        /// </summary>
        public void RegisterMusicalSplitNoteProtection(bool enabled)
        {
            // Stored under musicalSplitNoteProtection. The default is false.
            userSettingsCommon.MusicalSplitNoteProtection = enabled;
        }

        /// <summary>
        /// ノート分割後にトランスポーズするかどうかを登録する
        /// </summary>
        public void RegisterMusicalSplitNoteTranspose(int amount)
        {
            // The default comes from Design.Job.SplitNote.TransposeNoteDefaultValue. Any integer
            // passed here replaces it.
            userSettingsCommon.MusicalSplitNoteTranspose = amount;
        }

        /// <summary>
        /// 「貼り付け(ノート単位)」コマンドで貼り付け対象としているノートのプロパティの設定値を登録する
        /// </summary>
        public void RegisterPasteNoteProperty(NoteProperty property)
        {
            // The flags enum is stored as its int value. PasteNoteProperty returns the int, so
            // callers convert it back to NoteProperty themselves.
            userSettingsCommon.PasteNoteProperty = (int)property;
        }

        /// <summary>
        /// 「貼り付け(Part単位)」コマンドで貼り付け対象としているPartのプロパティの設定値を登録する
        /// </summary>
        public void RegisterPastePartProperty(PartProperty property)
        {
            // The PartProperty value is cast to int for storage, like the note property.
            userSettingsCommon.PastePartProperty = (int)property;
        }

        /// <summary>
        /// 再生ガイド音を鳴らすかどうかの設定値を登録する
        /// </summary>
        public void RegisterPlaybackGuideSound(bool enabled)
        {
            // Stored under playbackGuideSound. The default is true.
            userSettingsCommon.PlaybackGuideSound = enabled;
        }

        /// <summary>
        /// スタイルプリセット選択変更モードの設定値を登録する
        /// </summary>
        public void RegisterStylePresetChangeMode(StylePresetChangeMode mode)
        {
            // Stored as given. The default mode is Confirm.
            userSettingsCommon.StylePresetChangeMode = mode;
        }

        /// <summary>
        /// 歌声スタイルインスペクタの音声が閉じられているかを登録する
        /// </summary>
        public void RegisterMidiPartInspectorVoiceClosed(bool isClosed)
        {
            // The inspector's voice section state is stored as given. The default is open, which
            // is false.
            userSettingsCommon.MidiPartInspectorVoiceClosed = isClosed;
        }

        /// <summary>
        /// 歌声スタイルインスペクタのスタイルプリセットが閉じられているかを登録する
        /// </summary>
        public void RegisterMidiPartInspectorStylePresetClosed(bool isClosed)
        {
            // Stored under midiPartInspectorStylePresetClosed.
            userSettingsCommon.MidiPartInspectorStylePresetClosed = isClosed;
        }

        /// <summary>
        /// 歌声スタイルインスペクタのスタイルが閉じられているかを登録する
        /// </summary>
        public void RegisterMidiPartInspectorStyleClosed(bool isClosed)
        {
            // Stored under midiPartInspectorStyleClosed.
            userSettingsCommon.MidiPartInspectorStyleClosed = isClosed;
        }

        /// <summary>
        /// 編集できるエディタが入っていることを報告するメッセージボックスの「次回から表示しない」にチェックを入れたかどうかを登録する
        /// </summary>
        public void RegisterEditorPaidOffMessageShown(bool shown)
        {
            // Stored under editorPaidOffMessageShown. The default is false.
            userSettingsCommon.EditorPaidOffMessageShown = shown;
        }

        #endregion

        #region unique

        /// <summary>
        /// 最近編集したファイル履歴を登録する
        /// </summary>
        public void RegisterRecentDocuments(ObservableCollection<string> recentDocuments)
        {
            // Filtering and copying are done inside the unique record. A null collection leaves
            // the current history untouched there.
            userSettingsUnique.RegisterRecentDocuments(recentDocuments);
        }

        /// <summary>
        /// アプリケーションウインドウの位置を登録する
        /// </summary>
        public void RegisterMainWindowPosition(double left, double top)
        {
            // Left and top are stored as a pair, with no range check. Both default to 100.
            userSettingsUnique.MainWindowLeft = left;
            // Persisted only to the plugin-specific file, not the common one.
            userSettingsUnique.MainWindowTop = top;
        }

        /// <summary>
        /// アプリケーションウインドウのサイズを登録する
        /// </summary>
        public void RegisterMainWindowSize(double width, double height)
        {
            // Width and height are stored together as given. Their defaults are 800 and 600.
            userSettingsUnique.MainWindowWidth = width;
            // Stored under mainWindowHeight.
            userSettingsUnique.MainWindowHeight = height;
        }

        /// <summary>
        /// アプリケーションウインドウの状態を登録する
        /// </summary>
        public void RegisterMainWindowState(WindowState state)
        {
            // The WindowState enum is stored as an int. MainWindowState returns that int, and its
            // default is the Maximized value.
            userSettingsUnique.MainWindowState = (int)state;
        }

        /// <summary>
        /// オーディオ出力Leftチャンネルを登録する
        /// </summary>
        public void RegisterOutLeftChannel(uint channel)
        {
            // Any channel index is accepted. The default left channel is 0.
            userSettingsUnique.OutLeftChannel = channel;
        }

        /// <summary>
        /// オーディオ出力Rightチャンネルを登録する
        /// </summary>
        public void RegisterOutRightChannel(uint channel)
        {
            // Any channel index is accepted. The default right channel is 1.
            userSettingsUnique.OutRightChannel = channel;
        }

        /// <summary>
        /// オーディオバッファサイズを登録する
        /// </summary>
        public void RegisterAudioBufferSize(string bufferSize)
        {
            // A null or empty buffer size is ignored, so once a size is stored it cannot be
            // cleared through this method.
            if (string.IsNullOrEmpty(bufferSize))
                return;

            // Kept as a string, exactly as given.
            userSettingsUnique.AudioBufferSize = bufferSize;
        }

        /// <summary>
        /// サンプリングレートを登録する
        /// </summary>
        public void RegisterSamplingRate(string samplingRate)
        {
            // A null or empty sampling rate is ignored, and the previous string is kept.
            if (string.IsNullOrEmpty(samplingRate))
                return;

            // Written to the plugin file under the key spelled samplingRage in the attribute on
            // SamplingRate. Existing files are read by that exact key.
            userSettingsUnique.SamplingRate = samplingRate;
        }

        /// <summary>
        /// オーディオデバイスIDを登録する
        /// </summary>
        public void RegisterAudioDeviceID(string deviceID)
        {
            // A null or empty device ID is ignored, and the stored ID is kept.
            if (string.IsNullOrEmpty(deviceID))
                return;

            // Stored as a string, with no check of its format.
            userSettingsUnique.AudioDeviceID = deviceID;
        }

        /// <summary>
        /// オーディオデバイスタイプを登録する
        /// </summary>
        public void RegisterAudioDeviceType(uint deviceType)
        {
            // Any device type number is stored. The default is 0.
            userSettingsUnique.AudioDeviceType = deviceType;
        }

        /// <summary>
        /// 拍頭オフセットを登録する
        /// </summary>
        public void RegisterMeasureOffset(int offset)
        {
            // Any offset, negative included, is stored. The default is 0.
            userSettingsUnique.MeasureOffset = offset;
        }

        /// <summary>
        /// 選択部分の冒頭を再生位置開始とするかを登録する
        /// </summary>
        public void RegisterReturnToStart(bool isReturn)
        {
            // Stored under returnToStart. The default is false.
            userSettingsUnique.ReturnToStart = isReturn;
        }

        /// <summary>
        /// プリロール再生を登録する
        /// </summary>
        public void RegisterPrerollPlayEnabled(bool prerollPlayEnabled)
        {
            // Stored under prerollPlayEnabled. The default is false.
            userSettingsUnique.PrerollPlayEnabled = prerollPlayEnabled;
        }

        /// <summary>
        /// ARA起動時に冒頭に戻す設定を登録する
        /// </summary>
        public void RegisterReturnToStartARA(bool isReturn)
        {
            // Stored under returnToStartARA. The default is false.
            userSettingsUnique.ReturnToStartARA = isReturn;
        }

        /// <summary>
        /// キャッシュ容量を登録する
        /// </summary>
        public void RegisterCacheCapacityOption(int cacheCapacityOption)
        {
            // The option is stored as an int without a range check. The default is 1.
            userSettingsUnique.CacheCapacityOption = cacheCapacityOption;
        }

        /// <summary>
        /// ARAクライアントを登録する
        /// </summary>
        public void RegisterARAClientEnabled(bool araClientEnabled)
        {
            // Stored under araClientEnabled. The default is false.
            userSettingsUnique.ARAClientEnabled = araClientEnabled;
        }

        /// <summary>
        /// 自動保存を登録する
        /// </summary>
        public void RegisterAutoSaveEnabled(bool autoSaveEnabled)
        {
            // Stored under autoSaveEnabled. The default is true.
            userSettingsUnique.AutoSaveEnabled = autoSaveEnabled;
        }

        /// <summary>
        /// 起動時の動作モードを登録する
        /// </summary>
        public void RegisterStartMode(int startMode)
        {
            // Any integer is accepted. The default start mode is 0.
            userSettingsUnique.StartMode = startMode;
        }

        #endregion

        #endregion

        #region common設定

        /// <summary>ユーザ設定</summary>
        private class UserSettings_Common
        {
            #region プロパティ

            #region private

            /// <summary>
            /// ファイル名
            /// </summary>
            private static string userSettingsFileName => "preferences_common.json";

            /// <summary>
            /// シリアライズ・デシリアライズのオプション
            /// </summary>
            private static JsonSerializerOptions jsonSerializeOption => new JsonSerializerOptions() { WriteIndented = true };

            /// <summary>セーブ時のバージョン情報</summary>
            private Version SaveVersion => new Version();

            #endregion

            #endregion

            #region メソッド

            #region public

            /// <summary>ユーザ設定を読み込む</summary>
            public static UserSettings_Common Load()
            {
                // Every failure path returns null, so the constructor falls back to a
                // default-filled record. That record is later written out by Save, replacing a
                // file that could not be read.
                try
                {
                    // The path is built from the shared settings directory and the common file
                    // name.
                    string filePath = Path.Combine(UserSettings.DirectoryPath, userSettingsFileName);
                    // A missing file, as on a first run, is reported as null rather than as an
                    // error.
                    if (!File.Exists(filePath))
                        return null;

                    // The whole file is read at once. An I/O error here lands in the catch and
                    // yields null.
                    string userSettingsStr = File.ReadAllText(filePath);
                    // An empty file is treated the same as a missing one.
                    if (string.IsNullOrEmpty(userSettingsStr))
                        return null;

                    // System.Text.Json matches keys against the JsonPropertyName attributes
                    // case-sensitively by default. Keys absent from the file keep the defaults
                    // from the property initializers. Malformed JSON throws, and the catch turns
                    // that into null.
                    return JsonSerializer.Deserialize<UserSettings_Common>(userSettingsStr, jsonSerializeOption);
                }
                catch (Exception)
                {
                    // Swallowing the exception means corrupt or unreadable settings silently
                    // become defaults.
                    return null;
                }
            }

            /// <summary>ユーザ設定をjsonファイルに出力する</summary>
            public void Save()
            {
                // Any exception during directory creation, serialization or writing is swallowed.
                // A failed save leaves the old file, or none, and nothing tells the caller.
                try
                {
                    // The directory is created on demand, so the first Save on a machine without
                    // it still succeeds.
                    string directoryPath = UserSettings.DirectoryPath;
                    if (true != Directory.Exists(directoryPath))
                        Directory.CreateDirectory(directoryPath);

                    // The version object is stamped just before writing. Version has only getters
                    // that return the class constants, so the file records 6, 0, 0 whatever was
                    // read.
                    UserSettingsVersion = SaveVersion;

                    // Serializes every public property with indented output, including the nested
                    // version and default lyric objects.
                    string jsonString = JsonSerializer.Serialize(this, jsonSerializeOption);
                    // Same path as Load uses, so a save followed by a load round-trips through one
                    // file.
                    string filePath = Path.Combine(directoryPath, userSettingsFileName);
                    // Skips the write when serialization produced nothing, leaving any existing
                    // file untouched.
                    if (string.IsNullOrEmpty(jsonString) || string.IsNullOrEmpty(filePath))
                        return;

                    // WriteAllText replaces the whole file in one call, so values present only in
                    // the previous file are not kept.
                    File.WriteAllText(filePath, jsonString);
                }
                catch (Exception) { }
            }

            #endregion

            #endregion

            #region user setting json

            /// <summary>バージョン情報</summary>
            [JsonPropertyName("version")]
            public Version UserSettingsVersion { get; set; } = new Version();

            /// <summary>最後にアクセスしたフォルダのパス</summary>
            [JsonPropertyName("lastAccessDir")]
            public string LastAccessDir { get; set; } = UserSettings.DefaultLastAccessDir;

            /// <summary>SMFインポートで使われる文字コード</summary>
            [JsonPropertyName("encodingOfSMFImport")]
            public CodePage EncodingOfSmfImport { get; set; } = UserSettings.DefaultEncodingOfSmfImport;

            /// <summary>SMFエクスポートで使われる文字コード</summary>
            [JsonPropertyName("encodingOfSMFExport")]
            public VSM.VSMEncoding EncodingOfSmfExport { get; set; } = UserSettings.DefaultEncodingOfSmfExport;

            /// <summary>SMFインポート時にテンポ・拍子をインポートするか</summary>
            [JsonPropertyName("shouldImportTempoAndTimeSig")]
            public bool ShouldImportTempoAndTimeSig { get; set; } = UserSettings.DefaultShouldImportTempoAndTimeSig;

            /// <summary>SMFインポートでのトラックタイプ</summary>
            [JsonPropertyName("importMidiTrackType")]
            public MidiImportTrackType MidiImportTrackType { get; set; } = UserSettings.DefaultMidiImportTrackType;

            /// <summary>API接続タイムアウト</summary>
            [JsonPropertyName("apiTimeout")]
            public int ApiTimeout { get; set; } = UserSettings.DefaultApiTimeout;

            /// <summary>ファイルからの読み込み時に、V2以前のVSQXにVelocity、Accent、Decayを付与するか</summary>
            [JsonPropertyName("controlParametersV2Compatible")]
            public bool ControlParametersV2Compatible { get; set; } = UserSettings.DefaultControlParametersV2Compatible;

            /// <summary>起動時に最新バージョンを確認するか</summary>
            [JsonPropertyName("checkForUpdatesOnLaunching")]
            public bool CheckForUpdatesOnLaunching { get; set; } = UserSettings.DefaultCheckForUpdatesOnLaunching;

            /// <summary>起動時に全てのClipFileの読み込みを行うか</summary>
            [JsonPropertyName("loadAllClipFilesOnLaunching")]
            public bool LoadAllClipFilesOnLaunching { get; set; } = UserSettings.DefaultLoadAllClipFilesOnLaunching;

            /// <summary>マウスホイールによる水平スクロールの方向を逆にするか</summary>
            [JsonPropertyName("reverseHorizontalScrollDirectionWithMouseWheel")]
            public bool ReverseHorizontalScrollDirectionWithMouseWheel { get; set; } = UserSettings.DefaultReverseHorizontalScrollDirectionWithMouseWheel;

            /// <summary>起動時にホームを表示するか</summary>
            [JsonPropertyName("showHomeOnLaunching")]
            public bool ShowHomeOnLaunching { get; set; } = UserSettings.DefaultShowHomeOnLaunching;

            /// <summary>更新日時</summary>
            [JsonPropertyName("time")]
            public long Time { get; set; } = UserSettings.DefaultTime;

            /// <summary>歌声合成用音声ライブラリ</summary>
            [JsonPropertyName("defaultVoiceCompID")]
            public string DefaultVoiceCompID { get; set; } = UserSettings.DefaultDefaultVoiceCompID;

            /// <summary>AI用音声ライブラリ</summary>
            [JsonPropertyName("defaultAiVoiceCompID")]
            public string DefaultAiVoiceCompID { get; set; } = UserSettings.DefaultDefaultAiVoiceCompID;

            /// <summary>VOCALOIDトラックのトラック色</summary>
            [JsonPropertyName("VOCALOIDTrackColor")]
            public int VocaloidTrackColor { get; set; } = Design.UI.Track.defaultMidiTrackColor;

            /// <summary>VOCALOIDAiトラックのトラック色</summary>
            [JsonPropertyName("VOCALOIDAiTrackColor")]
            public int VocaloidAiTrackColor { get; set; } = Design.UI.Track.defaultMidiAiTrackColor;

            /// <summary>オーディオトラックのトラック色</summary>
            [JsonPropertyName("audioTrackColor")]
            public int AudioTrackColor { get; set; } = Design.UI.Track.defaultAudioTrackColor;

            /// <summary>クオンタイズ</summary>
            [JsonPropertyName("trackQuantize")]
            public int TrackQuantize { get; set; } = UserSettings.DefaultTrackQuantize;

            /// <summary>クオンタイズ</summary>
            [JsonPropertyName("musicalQuantize")]
            public int MusicalQuantize { get; set; } = UserSettings.DefaultMusicalQuantize;

            /// <summary>トラック表示のペイン切替ツールグループのフォアグラウンド</summary>
            [JsonPropertyName("trackPaintToolGroupForeground")]
            public EditMode TrackPaintToolGroupForeground { get; set; } = UserSettings.DefaultTrackPaintToolGroupForeground;

            /// <summary>グリッド表示のペイン切替ツールグループのフォアグラウンド</summary>
            [JsonPropertyName("musicalPaintToolGroupForeground")]
            public EditModeME MusicalPaintToolGroupForeground { get; set; } = UserSettings.DefaultMusicalPaintToolGroupForeground;

            /// <summary>グリッド表示のピッチ編集のペイン切替ツールグループのフォアグラウンド</summary>
            [JsonPropertyName("musicalPitchToolGroupForeground")]
            public EditModeME MusicalPitchToolGroupForeground { get; set; } = UserSettings.DefaultMusicalPitchToolGroupForeground;

            /// <summary>トラック表示領域のズーム</summary>
            [JsonPropertyName("trackHorizontalZoom")]
            public double TrackHorizontalZoom { get; set; } = UserSettings.DefaultTrackHorizontalZoom;

            /// <summary>トラック表示領域のズーム</summary>
            [JsonPropertyName("trackVerticalZoom")]
            public double TrackVerticalZoom { get; set; } = UserSettings.DefaultTrackVerticalZoom;

            /// <summary>グリッドの横方向のズーム</summary>
            [JsonPropertyName("musicalHorizontalZoom")]
            public double MusicalHorizontalZoom { get; set; } = UserSettings.DefaultMusicalHorizontalZoom;

            /// <summary>グリッドの縦方向のズーム</summary>
            [JsonPropertyName("musicalVerticalZoom")]
            public double MusicalVerticalZoom { get; set; } = UserSettings.DefaultMusicalVerticalZoom;

            /// <summary>波形の横方向のズーム</summary>
            [JsonPropertyName("waveHorizontalZoom")]
            public double WaveHorizontalZoom { get; set; } = UserSettings.DefaultWaveHorizontalZoom;

            /// <summary>下段ゾーンの高さ</summary>
            [JsonPropertyName("lowerZoneHeihgt")]
            public double LowerZoneHeight { get; set; } = UserSettings.DefaultLowerZoneHeight;

            /// <summary>コントロールパラメータ領域が畳まれているか</summary>
            [JsonPropertyName("controlParameterAreaFolded")]
            public bool ControlParameterAreaFolded { get; set; } = UserSettings.DefaultControlParameterAreaFolded;

            /// <summary>コントロールパラメータ領域の高さ</summary>
            [JsonPropertyName("controlParameterAreaHeight")]
            public double ControlParameterAreaHeight { get; set; } = UserSettings.DefaultControlParameterAreaHeight;

            /// <summary>現在選択しているコントロールパラメータ</summary>
            [JsonPropertyName("controlParameterType")]
            public int ControlParameterType { get; set; } = UserSettings.DefaultControlParameterType;

            /// <summary>音色表示出力を実行するか</summary>
            [JsonPropertyName("mediaPreview")]
            public bool MediaPreview { get; set; } = UserSettings.DefaultMediaPreview;

            /// <summary>音色表示出力の音量</summary>
            [JsonPropertyName("mediaPreviewVolume")]
            public int MediaPreviewVolume { get; set; } = UserSettings.DefaultMediaPreviewVolume;

            /// <summary>ショートカットキーのプリセットID</summary>
            [JsonPropertyName("shortcutKeysPresetID")]
            public string ShortcutKeysPresetID { get; set; } = UserSettings.DefaultShortcutKeysPresetID;

            /// <summary>Partの長さ</summary>
            [JsonPropertyName("defaultPartDuration")]
            public ulong DefaultPartDuration { get; set; } = UserSettings.DefaultDefaultPartDuration;

            /// <summary>設定歌詞</summary>
            [JsonPropertyName("defaultLyric")]
            public DefaultLyrics DefaultLyric { get; set; } = new DefaultLyrics();

            /// <summary>言語優先度リスト</summary>
            [JsonPropertyName("languagePriorityList")]
            public List<G2PALangParam> G2PALangPriorityList { get; set; } = UserSettings.DefaultG2PALangPriorityList;

            /// <summary>アナリティクスのクライアントID</summary>
            [JsonPropertyName("analyticsClientId")]
            public string AnalyticsClientId { get; set; } = UserSettings.DefaultAnalyticsClientId;

            /// <summary>データ使用確認フラグ</summary>
            [JsonPropertyName("dataUseAsked")]
            public bool DataUseAsked { get; set; } = UserSettings.DefaultDataUseAsked;

            /// <summary>オーディオミックスダウン</summary>
            [JsonPropertyName("audioMixdownType")]
            public AudioMixdownType AudioMixdownType { get; set; } = UserSettings.DefaultAudioMixdownType;

            /// <summary>オーディオミックスダウンの対象トラック全選択状態</summary>
            [JsonPropertyName("audioMixdownIsAllTrackChecked")]
            public bool AudioMixdownIsAllTrackChecked { get; set; } = UserSettings.DefaultAudioMixdownIsAllTrackChecked;

            /// <summary>オーディオミックスダウンの対象トラック</summary>
            [JsonPropertyName("audioMixdownUnselectedTrackIndices")]
            public List<int> AudioMixdownUnselectedTrackIndices { get; set; } = new List<int>();

            /// <summary>オーディオミックスダウンのトラックのサンプリングレート</summary>
            [JsonPropertyName("audioMixdownTrackSampleRate")]
            public MixdownSampleRate AudioMixdownTrackSampleRate { get; set; } = UserSettings.DefaultAudioMixdownSampleRate;

            /// <summary>オーディオミックスダウンのトラックの量子化ビット数</summary>
            [JsonPropertyName("audioMixdownTrackBitDepth")]
            public MixdownBitDepth AudioMixdownTrackBitDepth { get; set; } = UserSettings.DefaultAudioMixdownBitDepth;

            /// <summary>オーディオミックスダウンのトラックのチャンネル</summary>
            [JsonPropertyName("audioMixdownTrackChannel")]
            public ChannelType AudioMixdownTrackChannel { get; set; } = UserSettings.DefaultAudioMixdownTrackChannel;

            /// <summary>オーディオミックスダウンのトラックのオーディオエフェクトバイパス</summary>
            [JsonPropertyName("audioMixdownTrackEffectBypass")]
            public bool AudioMixdownTrackEffectBypass { get; set; } = UserSettings.DefaultAudioMixdownTrackEffectBypass;

            /// <summary>オーディオミックスダウンのトラックのエクスプローラを開く/開くかどうか</summary>
            [JsonPropertyName("audioMixdownTrackOpenExplorer")]
            public bool AudioMixdownTrackOpenExplorer { get; set; } = UserSettings.DefaultAudioMixdownTrackOpenExplorer;

            /// <summary>オーディオミックスダウンのパートのサンプリングレート</summary>
            [JsonPropertyName("audioMixdownPartSampleRate")]
            public MixdownSampleRate AudioMixdownPartSampleRate { get; set; } = UserSettings.DefaultAudioMixdownSampleRate;

            /// <summary>オーディオミックスダウンのパートの量子化ビット数</summary>
            [JsonPropertyName("audioMixdownPartBitDepth")]
            public MixdownBitDepth AudioMixdownPartBitDepth { get; set; } = UserSettings.DefaultAudioMixdownBitDepth;

            /// <summary>オーディオミックスダウンのパートのチャンネル</summary>
            [JsonPropertyName("audioMixdownPartChannel")]
            public ChannelType AudioMixdownPartChannel { get; set; } = UserSettings.DefaultAudioMixdownPartChannel;

            /// <summary>オーディオミックスダウンのパートのオーディオエフェクトバイパス</summary>
            [JsonPropertyName("audioMixdownPartEffectBypass")]
            public bool AudioMixdownPartEffectBypass { get; set; } = UserSettings.DefaultAudioMixdownPartEffectBypass;

            /// <summary>オーディオミックスダウンのパートのエクスプローラを開く/開くかどうか</summary>
            [JsonPropertyName("audioMixdownPartOpenExplorer")]
            public bool AudioMixdownPartOpenExplorer { get; set; } = UserSettings.DefaultAudioMixdownPartOpenExplorer;

            /// <summary>トランスポーズする音高</summary>
            [JsonPropertyName("MusicalTransposeNote")]
            public int MusicalTransposeNote { get; set; } = UserSettings.DefaultMusicalTransposeNote;

            /// <summary>スタッカート化する長さ</summary>
            [JsonPropertyName("MusicalStaccatoNote")]
            public StaccatoInfo.Type MusicalStaccatoNote { get; set; } = UserSettings.DefaultMusicalStaccatoNote;

            /// <summary>ノート分割する基準長</summary>
            [JsonPropertyName("musicalSplitNoteLength")]
            public SplitNoteInfo.NoteSplittingLength MusicalSplitLength { get; set; } = UserSettings.DefaultMusicalSplitNoteLength;

            /// <summary>ノート分割の起点</summary>
            [JsonPropertyName("musicalSplitNoteBasePosition")]
            public SplitNoteInfo.NoteSplittingBasePosition MusicalSplitNoteBasePosition { get; set; } = UserSettings.DefaultMusicalSplitNoteBasePosition;

            /// <summary>ノート分割する発音記号単位</summary>
            [JsonPropertyName("musicalSplitNoteSymbolSplit")]
            public SplitNoteInfo.PhoneticSymbolsSplittingStrategy MusicalSplitNoteSymbolSplit { get; set; } = UserSettings.DefaultMusicalSplitNoteSymbolSplit;

            /// <summary>ノート分割する指定発音記号</summary>
            [JsonPropertyName("musicalSplitNoteSpecificSymbol")]
            public string MusicalSplitNoteSpecificSymbol { get; set; } = UserSettings.DefaultMusicalSplitNoteSpecificSymbol;

            /// <summary>ノート分割後の歌詞・発音記号を先頭ノートにのみ残す/残さないかどうか</summary>
            [JsonPropertyName("musicalSplitNoteProtection")]
            public bool MusicalSplitNoteProtection { get; set; } = UserSettings.DefaultMusicalSplitNoteProtection;

            /// <summary>ノート分割後にトランスポーズするかどうか</summary>
            [JsonPropertyName("musicalSplitNoteTranspose")]
            public int MusicalSplitNoteTranspose { get; set; } = UserSettings.DefaultMusicalSplitNoteTranspose;

            /// <summary>「貼り付け(ノート単位)」コマンドで貼り付け対象としているノートのプロパティの設定値</summary>
            [JsonPropertyName("pasteNoteProperty")]
            public int PasteNoteProperty { get; set; } = UserSettings.DefaultPasteNoteProperty;

            /// <summary>「貼り付け(Part単位)」コマンドで貼り付け対象としているPartのプロパティの設定値</summary>
            [JsonPropertyName("pastePartProperty")]
            public int PastePartProperty { get; set; } = UserSettings.DefaultPastePartProperty;

            /// <summary>再生ガイド音を鳴らすかどうかの設定値</summary>
            [JsonPropertyName("playbackGuideSound")]
            public bool PlaybackGuideSound { get; set; } = UserSettings.DefaultPlaybackGuideSound;

            /// <summary>スタイルプリセット選択変更モード</summary>
            [JsonPropertyName("stylePresetChangeMode")]
            public StylePresetChangeMode StylePresetChangeMode { get; set; } = UserSettings.DefaultStylePresetChangeMode;

            /// <summary>歌声スタイルインスペクタの音声が閉じられているか</summary>
            [JsonPropertyName("midiPartInspectorVoiceClosed")]
            public bool MidiPartInspectorVoiceClosed { get; set; } = UserSettings.DefaultMidiPartInspectorVoiceClosed;

            /// <summary>歌声スタイルインスペクタのスタイルプリセットが閉じられているか</summary>
            [JsonPropertyName("midiPartInspectorStylePresetClosed")]
            public bool MidiPartInspectorStylePresetClosed { get; set; } = UserSettings.DefaultMidiPartInspectorStylePresetClosed;

            /// <summary>歌声スタイルインスペクタのスタイルが閉じられているか</summary>
            [JsonPropertyName("midiPartInspectorStyleClosed")]
            public bool MidiPartInspectorStyleClosed { get; set; } = UserSettings.DefaultMidiPartInspectorStyleClosed;

            /// <summary>編集できるエディタが入っていることを報告するメッセージボックスの「次回から表示しない」にチェックが入っているかどうか</summary>
            [JsonPropertyName("editorPaidOffMessageShown")]
            public bool EditorPaidOffMessageShown { get; set; } = UserSettings.DefaultEditorPaidOffMessageShown;

            #endregion

            /// <summary>バージョン情報</summary>
            public class Version
            {
                /// <summary>メジャーバージョン</summary>
                [JsonPropertyName("major")]
                public int Major => MajorVersion;
                /// <summary>マイナーバージョン</summary>
                [JsonPropertyName("minor")]
                public int Minor => MinorVersion;
                /// <summary>リビジョンバージョン</summary>
                [JsonPropertyName("revision")]
                public int Revision => RevisionVersion;
            }

            /// <summary>設定歌詞</summary>
            public class DefaultLyrics
            {
                /// <summary>歌詞(Japanese)</summary>
                [JsonPropertyName("lyricJapanese")]
                public string LyricJapanese { get; set; } = DefaultDefaultLyricJapanese;
                /// <summary>発音記号(Japanese)</summary>
                [JsonPropertyName("phonemeJapanese")]
                public string PhonemeJapanese { get; set; } = DefaultDefaultPhonemeJapanese;

                /// <summary>歌詞(English)</summary>
                [JsonPropertyName("lyricEnglish")]
                public string LyricEnglish { get; set; } = DefaultDefaultLyricEnglish;
                /// <summary>発音記号(English)</summary>
                [JsonPropertyName("phonemeEnglish")]
                public string PhonemeEnglish { get; set; } = DefaultDefaultPhonemeEnglish;

                /// <summary>歌詞(Korean)</summary>
                [JsonPropertyName("lyricKorean")]
                public string LyricKorean { get; set; } = DefaultDefaultLyricKorean;
                /// <summary>発音記号(Korean)</summary>
                [JsonPropertyName("phonemeKorean")]
                public string PhonemeKorean { get; set; } = DefaultDefaultPhonemeKorean;

                /// <summary>歌詞(Spanish)</summary>
                [JsonPropertyName("lyricSpanish")]
                public string LyricSpanish { get; set; } = DefaultDefaultLyricSpanish;
                /// <summary>発音記号(Spanish)</summary>
                [JsonPropertyName("phonemeSpanish")]
                public string PhonemeSpanish { get; set; } = DefaultDefaultPhonemeSpanish;

                /// <summary>歌詞(中文)</summary>
                [JsonPropertyName("lyricChinese")]
                public string LyricChinese { get; set; } = DefaultDefaultLyricChinese;
                /// <summary>発音記号(中文)</summary>
                [JsonPropertyName("phonemeChinese")]
                public string PhonemeChinese { get; set; } = DefaultDefaultPhonemeChinese;
            }
        }

        #endregion

        /// <summary>プラグイン固有のユーザ設定</summary>
        private class UserSettings_Unique
        {
            /// <summary>
            /// ファイル名
            /// </summary>
            private static string userSettingsFileName => "preferences_plugin.json";

            /// <summary>
            /// シリアライズ・デシリアライズのオプション
            /// </summary>
            private static JsonSerializerOptions jsonSerializeOption => new JsonSerializerOptions() { WriteIndented = true };

            #region メソッド

            #region public

            /// <summary>ユーザ設定を読み込む</summary>
            public static UserSettings_Unique Load()
            {
                // Mirrors the common loader: a missing file, an empty file, a JSON null or any
                // exception yields null, and the constructor then keeps defaults.
                try
                {
                    // Plugin-specific settings sit next to the common file in the same directory.
                    string filePath = Path.Combine(UserSettings.DirectoryPath, userSettingsFileName);

                    // No file means no plugin-specific settings yet. The caller uses defaults.
                    if (!File.Exists(filePath))
                        return null;

                    // Read errors end in the catch below.
                    string userSettingsStr = File.ReadAllText(filePath);
                    // An empty file is treated like a missing one.
                    if (string.IsNullOrEmpty(userSettingsStr))
                        return null;

                    // Keys are matched by their attribute names. Absent keys keep initializer
                    // defaults, such as an empty RecentDocuments list.
                    return JsonSerializer.Deserialize<UserSettings_Unique>(userSettingsStr, jsonSerializeOption);
                }
                catch (Exception)
                {
                    // Parse and I/O failures are hidden, and the record falls back to defaults.
                    return null;
                }
            }

            /// <summary>ユーザ設定をjsonファイルに出力する</summary>
            public void Save()
            {
                // Like the common Save, every exception is swallowed, so a failed write is silent.
                try
                {
                    // Creates the shared settings directory if it does not exist yet.
                    string directoryPath = UserSettings.DirectoryPath;
                    if (!Directory.Exists(directoryPath))
                        Directory.CreateDirectory(directoryPath);

                    // Unlike the common record, no version object is written to this file.
                    string jsonString = JsonSerializer.Serialize(this, jsonSerializeOption);
                    // Writes to preferences_plugin.json, the same path Load reads.
                    string filePath = Path.Combine(directoryPath, userSettingsFileName);

                    // Nothing is written when serialization yields an empty string.
                    if (string.IsNullOrEmpty(jsonString) || string.IsNullOrEmpty(filePath))
                        return;

                    // Overwrites the plugin file in full with the current in-memory values.
                    File.WriteAllText(filePath, jsonString);
                }
                catch (Exception) { }
            }

            /// <summary>最近編集したファイル履歴</summary>
            [JsonPropertyName("recentDocuments")]
            public List<string> RecentDocuments { get; set; } = new List<string>();

            /// <summary>最近編集したファイル履歴を登録する</summary>
            public void RegisterRecentDocuments(ObservableCollection<string> recentDocuments)
            {
                // A null collection leaves the stored history exactly as it was. An empty
                // collection gets past this check and clears the history.
                if (null == recentDocuments)
                    return;

                // The history is rebuilt from scratch, so its order follows the argument's order
                // after filtering.
                this.RecentDocuments.Clear();
                foreach (var item in recentDocuments)
                {
                    // File.Exists returns false for null, empty or inaccessible paths, so those
                    // entries are dropped. Example: given ["a.vpr" present, "b.vpr" deleted], only
                    // "a.vpr" is kept.
                    if (File.Exists(item))
                    {
                        // Localファイルのみ格納
                        RecentDocuments.Add(item);
                    }
                }
            }
            /// <summary>アプリケーションウインドウの左方向</summary>
            [JsonPropertyName("mainWindowLeft")]
            public double MainWindowLeft { get; set; } = UserSettings.DefaultMainWindowLeft;
            /// <summary>アプリケーションウインドウの上方向</summary>
            [JsonPropertyName("mainWindowTop")]
            public double MainWindowTop { get; set; } = UserSettings.DefaultMainWindowTop;
            /// <summary>アプリケーションウインドウの幅</summary>
            [JsonPropertyName("mainWindowWidth")]
            public double MainWindowWidth { get; set; } = UserSettings.DefaultMainWindowWidth;
            /// <summary>アプリケーションウインドウの高さ</summary>
            [JsonPropertyName("mainWindowHeight")]
            public double MainWindowHeight { get; set; } = UserSettings.DefaultMainWindowHeight;
            /// <summary>アプリケーションウインドウの状態</summary>
            [JsonPropertyName("mainWindowState")]
            public int MainWindowState { get; set; } = UserSettings.DefaultMainWindowState;

            /// <summary>オーディオ出力Leftチャンネル</summary>
            [JsonPropertyName("outLeftChannel")]
            public uint OutLeftChannel { get; set; } = UserSettings.DefaultOutLeftChannel;
            /// <summary>オーディオ出力Rightチャンネル</summary>
            [JsonPropertyName("outRightChannel")]
            public uint OutRightChannel { get; set; } = UserSettings.DefaultOutRightChannel;
            /// <summary>オーディオバッファサイズ</summary>
            [JsonPropertyName("audioBufferSize")]
            public string AudioBufferSize { get; set; } = UserSettings.DefaultAudioBufferSize;
            /// <summary>サンプリングレート</summary>
            [JsonPropertyName("samplingRage")]
            public string SamplingRate { get; set; } = UserSettings.DefaultSamplingRate;
            /// <summary>オーディオデバイスID</summary>
            [JsonPropertyName("audioDeviceID")]
            public string AudioDeviceID { get; set; } = UserSettings.DefaultAudioDeviceID;
            /// <summary>オーディオデバイスタイプ</summary>
            [JsonPropertyName("audioDeviceType")]
            public uint AudioDeviceType { get; set; } = UserSettings.DefaultAudioDeviceType;

            /// <summary>拍頭オフセット</summary>
            [JsonPropertyName("measureOffset")]
            public int MeasureOffset { get; set; } = UserSettings.DefaultMeasureOffset;
            /// <summary>選択部分の冒頭を再生位置開始とするか</summary>
            [JsonPropertyName("returnToStart")]
            public bool ReturnToStart { get; set; } = UserSettings.DefaultReturnToStart;
            /// <summary>プリロール再生</summary>
            [JsonPropertyName("prerollPlayEnabled")]
            public bool PrerollPlayEnabled { get; set; } = UserSettings.DefaultPrerollPlayEnabled;
            /// <summary>ARA起動時に冒頭に戻す設定</summary>
            [JsonPropertyName("returnToStartARA")]
            public bool ReturnToStartARA { get; set; } = UserSettings.DefaultReturnToStartARA;
            /// <summary>キャッシュ容量</summary>
            [JsonPropertyName("cacheCapacityOption")]
            public int CacheCapacityOption { get; set; } = UserSettings.DefaultCacheCapacityOption;
            /// <summary>ARAクライアント</summary>
            [JsonPropertyName("araClientEnabled")]
            public bool ARAClientEnabled { get; set; } = UserSettings.DefaultARAClientEnabled;
            /// <summary>自動保存</summary>
            [JsonPropertyName("autoSaveEnabled")]
            public bool AutoSaveEnabled { get; set; } = UserSettings.DefaultAutoSaveEnabled;
            /// <summary>起動時の動作モード</summary>
            [JsonPropertyName("startMode")]
            public int StartMode { get; set; } = UserSettings.DefaultStartMode;

            #endregion

            #endregion
        }
    }
}
