namespace Ralleria.VOCALOID.Design {
    /// <summary>
    /// Static readonly rather than const, so other assemblies read the current value at run time
    /// instead of a copy fixed when they were built.
    /// </summary>
    public static class Authorization {
        /// <summary>
        /// 表示するボイスバンクアイコンの最大数
        /// </summary>
        public static readonly int maxDisplayingUnauthorizedVoices = 5;
    }


    /// <summary>
    /// Static readonly fields initialize in textual order, so values derived from resolution must
    /// stay below it. Moved above, they would read 0. With resolution 480 per quarter note,
    /// DefaultBarDuration is 480 × 4 = 1920 ticks and defaultLoopRange spans 0 to 480 × 4 × 4 =
    /// 7680 ticks, four 4/4 bars. minLoopDuration is one quarter note, 480 ticks. The input
    /// patterns accept empty and partial text such as "4/" or "12.", so a field can be valid while
    /// it is still being typed. Each pattern is paired with a length cap. For example,
    /// maxSongPositionTextLength 12 is sign 1 + 4 + separator 1 + 3 + separator 1 + 2. The Air
    /// pattern accepts -100 to 100 or a lone "-", so its cap of 4 fits "-100". DefaultTempoValue
    /// stores tempo × 100, so 12000 means 120.00.
    /// </summary>
    public static class Sequence {
        /// <summary>
        /// 編集ファイルの拡張子
        /// </summary>
        public const string FileExtensionV5 = ".vpr";
        /// <summary>
        /// Keeps the leading dot, the same form as FileExtensionV5 and FileExtensionPpsf. Being
        /// const, its value is copied into any assembly that uses it.
        /// </summary>
        public const string FileExtensionV34 = ".vsqx";

        /// <summary>
        /// VOCALOID5ファイルと共通オブジェクトを含むインスペクタからのコピー時のみの拡張子。
        /// Ctrl-Vによるインスペクタへのペースト時にはsfinドロップ扱いに変換して処理を行う。なお、n3は保存してないので<b>ペーストに失敗</b>する。
        /// </summary>
        public const string FileExtensionPpsf = ".ppsf";

        /// <summary>
        /// 歌唱合成生成のために、編集終了している曲が「まだ編集中なのかさらに待つ必要があるのか」という事を尋ねるポーリング時間間隔（単位：秒）
        /// </summary>
        public static readonly float invokeRendererObserverInterval = 30;

        /// <summary>
        /// ４分音符あたりの解像度
        /// </summary>
        public static readonly int resolution = 480;

        /// <summary>
        /// デフォルトのループ再生の対象範囲
        /// </summary>
        public static readonly Ralleria.VOCALOID.VSM.VSMTickRange defaultLoopRange = new Ralleria.VOCALOID.VSM.VSMTickRange(0, Sequence.resolution * 4 * 4);

        /// <summary>
        /// ループ再生の対象範囲の最小長さ
        /// </summary>
        public static readonly int minLoopDuration = Sequence.resolution;

        /// <summary>
        /// １小節あたりの４分音符の数
        /// </summary>
        public static readonly int DefaultBarQuarterDuration = 4;

        /// <summary>
        /// 小節全体の解像度
        /// </summary>
        public static readonly int DefaultBarDuration = Sequence.resolution * DefaultBarQuarterDuration;

        /// <summary>
        /// パートの最小長さ
        /// </summary>
        public static readonly int minPartTick = 20;

        /// <summary>
        /// ノートの最小長さ
        /// </summary>
        public static readonly int minNoteTick = 8;

        /// <summary>
        /// Midiトラックの最大数
        /// </summary>
        public static readonly uint maxNumMidiTrackStd = 32;
        /// <summary>
        /// Lite limit paired with maxNumMidiTrackStd (32). Both are uint.
        /// </summary>
        public static readonly uint maxNumMidiTrackLite = 1;

        /// <summary>
        /// オーディオトラックの最大数
        /// </summary>
        public static readonly uint maxNumAudioTrackStd = 32;
        /// <summary>
        /// Lite limit paired with maxNumAudioTrackStd (32).
        /// </summary>
        public static readonly uint maxNumAudioTrackLite = 1;

        /// <summary>
        /// 最大小節数
        /// </summary>
        public static readonly int MaxBarCount = 999;

        /// <summary>
        /// 最大トラック名文字数
        /// </summary>
        public static readonly int maxTrackNameLength = 100;

        /// <summary>
        /// 最大パート名文字数
        /// </summary>
        public static readonly int maxPartNameLength = 100;

        /// <summary>
        /// 最大歌詞入力文字列長
        /// </summary>
        public static readonly int maxLyricTextLength = 1000;

        /// <summary>
        /// 最大発音記号入力文字列長
        /// </summary>
        public static readonly int maxPhonemeTextLength = 100;

        /// <summary>
        /// 拍子入力用正規表現
        /// </summary>
        public static readonly string timeSigTextRegexPattern = @"^[0-9]{0,3}$|^[0-9]{0,3}/[0-9]{0,2}$";

        /// <summary>
        /// 最大拍子入力文字列長
        /// </summary>
        public static readonly int maxTimeSigTextLength = 6;

        /// <summary>
        /// 小節位置入力用正規表現
        /// </summary>
        public static readonly string songPositionTextRegexPattern = @"^[+-]?[0-9]{0,4}$|^[+-]?[0-9]{1,4}[:;.,/' ][0-9]{0,3}$|^[+-]?[0-9]{1,4}[:;.,/' ][0-9]{1,3}[:;.,/' ][0-9]{0,2}$";

        /// <summary>
        /// 小節位置最大文字数
        /// </summary>
        public static readonly int maxSongPositionTextLength = 12;   // NNNN[:;.,/' ]MMM[:;.,/' ]mm

        /// <summary>
        /// テンポ入力用正規表現
        /// </summary>
        public static readonly string tempoTextRegexPattern = @"^[0-9]{0,3}$|^[0-9]{0,3}\.[0-9]{0,2}$";

        /// <summary>
        /// テンポ最大入力文字数
        /// </summary>
        public static readonly int maxTempoTextLength = 6;

        /// <summary>
        /// メディア名最大入力文字数
        /// </summary>
        public static readonly int maxMediaNameLength = 100;

        /// <summary>
        /// メディアタグ名最大入力文字数
        /// </summary>
        public static readonly int maxMediaTagTextLength = 100;

        /// <summary>
        /// スタイル名最大入力文字数
        /// </summary>
        public static readonly int maxStyleNameLength = 100;

        /// <summary>
        /// スタイルタグ名最大入力文字数
        /// </summary>
        public static readonly int maxStyleTagTextLength = 100;

        /// <summary>
        /// ピッチベンド入力用正規表現
        /// </summary>
        public static readonly string pitchBendControlParameterTextRegexPattern = @"^-[0-9]{0,4}$|^[0-9]{0,4}$";

        /// <summary>
        /// ピッチベンド最大入力文字数
        /// </summary>
        public static readonly int maxPitchBendControlParameterTextLength = 5;

        /// <summary>
        /// ピッチベンドセンシティビティ入力用正規表現
        /// </summary>
        public static readonly string pitchBendSensControlParameterTextRegexPattern = @"^-+$|^[0-9]{0,2}$";

        /// <summary>
        /// ピッチベンドセンシティビティ最大入力文字数
        /// </summary>
        public static readonly int maxPitchBendSensControlParameterTextLength = 2;

        /// <summary>
        /// パン入力用正規表現
        /// </summary>
        public static readonly string controlParameterPanTextRegexPattern = @"^-[0-9]{0,2}$|^[0-9]{0,2}$";

        /// <summary>
        /// パン最大入力文字数
        /// </summary>
        public static readonly int maxControlParameterPanTextLength = 3;

        /// <summary>
        /// ブレス・クレッシェンド入力用正規表現
        /// </summary>
        public static readonly string controlParameterTextRegexPattern = @"^-+$|^^[0-9]{0,3}$";

        /// <summary>
        /// ブレス・クレッシェンド最大入力文字数
        /// </summary>
        public static readonly int maxControlParameterTextLength = 3;

        /// <summary>
        /// Air入力用正規表現
        /// </summary>
        public static readonly string controlParameterS5AirTextRegexPattern = @"^-?$|^-?[0-9]$|^-?[1-9][0-9]$|^-?100$";

        /// <summary>
        /// Air最大入力文字数
        /// </summary>
        public static readonly int maxControlParameterS5AirTextLength = 4;

        /// <summary>
        /// トラック数入力用正規表現
        /// </summary>
        public static readonly string trackCountTextRegexPattern = @"^[0-9]{0,2}$";

        /// <summary>
        /// トラック数最大入力文字数
        /// </summary>
        public static readonly int maxTrackCountTextLength = 2;

        /// <summary>
        /// パート長さ入力用正規表現
        /// </summary>
        public static readonly string partDurationTextRegexPattern= @"^[0-9]{0,3}$";

        /// <summary>
        /// パート長さ最大入力文字数
        /// </summary>
        public static readonly int maxPartDurationTextLength = 3;

        /// <summary>
        /// インサートダイアログ用の歌詞最大入力文字数
        /// </summary>
        public static readonly int maxInsertLyricsTextLength = 1000;

        /// <summary>
        /// エフェクトコントロール用のエディットボックス最大入力文字数
        /// </summary>
        public static readonly int maxEffectControlTextLength = 10;

        /// <summary>
        /// ボリューム入力用正規表現
        /// </summary>
        public static readonly string volumeTextRegexPattern = @"^-[0-9]{0,2}$|^[0-9]{0,2}$|^-[0-9]{0,2}\.[0-9]{0,1}$|^[0-9]{0,2}\.[0-9]{0,1}$";

        /// <summary>
        /// ボリューム最大入力文字数
        /// </summary>
        public static readonly int maxVolumeTextLength = 5;

        /// <summary>
        /// パン入力用正規表現
        /// </summary>
        public static readonly string panTextRegexPattern = @"^-[0-9]{0,2}$|^[0-9]{0,2}$|^C$|^L[0-9]{0,2}$|^R[0-9]{0,2}$";

        /// <summary>
        /// パン最大入力文字数
        /// </summary>
        public static readonly int maxPanpotTextLength = 3;

        /// <summary>
        /// AI表情入力用正規表現
        /// </summary>
        public static readonly string aiParameterRegexPattern = @"^[0-9]{0,3}$";

        /// <summary>
        /// AI表情最大入力文字数
        /// </summary>
        public static readonly int maxAiParameterTextLength = 3;

        /// <summary>
        /// アタック・リリース入力用正規表現
        /// </summary>
        public static readonly string attackReleaseRegexPattern = @"^[0-9]{0,1}$|^[0-9]{0,1}\.[0-9]{0,1}$";

        /// <summary>
        /// アタック・リリース最大入力文字数
        /// </summary>
        public static readonly int maxAttackReleaseTextLength = 3;

        /// <summary>
        /// 歌唱スキル入力用正規表現
        /// </summary>
        public static readonly string singingSkillRegexPattern = @"^[0-9]{0,2}$";

        /// <summary>
        /// 歌唱スキル最大入力文字数
        /// </summary>
        public static readonly int maxSingingSkillTextLength = 2;

        /// <summary>
        /// ボイスカラー入力用正規表現
        /// </summary>
        public static readonly string voiceColorTextRegexPattern = @"^[0-9]{0,3}$";

        /// <summary>
        /// ボイスカラー最大入力文字数
        /// </summary>
        public static readonly int maxVoiceColorTextLength = 3;

        /// <summary>
        /// ボイスカラーパン入力用正規表現
        /// </summary>
        public static readonly string voiceColorPanTextRegexPattern = @"^-[0-9]{0,2}$|^[0-9]{0,2}$";

        /// <summary>
        /// ボイスカラーパン最大入力文字数
        /// </summary>
        public static readonly int maxVoiceColorPanTextLength = 3;

        /// <summary>
        /// ボイスカラー口調入力用正規表現
        /// </summary>
        public static readonly string voiceColorMouthTextRegexPattern = @"^-[0-9]{0,4}$|^[0-9]{0,1}$";

        /// <summary>
        /// ボイスカラー口調最大入力文字数
        /// </summary>
        public static readonly int maxVoiceColorMouthTextLength = 4;

        /// <summary>
        /// ブレシネス入力用正規表現
        /// </summary>
        public static readonly string exhalationTextRegexPattern = @"^[0-9]{0,2}$";

        /// <summary>
        /// ブレシネス最大入力文字数
        /// </summary>
        public static readonly int maxExhalationTextLength = 2;

        /// <summary>
        /// ピッチシフト入力用正規表現
        /// </summary>
        public static readonly string pitchShiftTextRegexPattern = @"^-[0-9]{0,2}$|^[0-9]{0,2}$";

        /// <summary>
        /// ピッチシフト最大入力文字数
        /// </summary>
        public static readonly int maxPitchShiftTextLength = 3;

        /// <summary>
        /// Smf のファイル拡張子
        /// </summary>
        public static readonly string[] FileExtensionsSmf = new string[] {
            ".mid",
            ".midi"
        };

        /// <summary>
        /// 最近使ったファイルの最大表示数
        /// </summary>
        public static readonly int maxRecentFiles = 30;

        /// <summary>
        /// メインチューニング入力用正規表現
        /// </summary>
        public static readonly string mainTuningTextRegexPattern = @"^[0-9]{0,3}$|^[0-9]{1,3}\.[0-9]{0,1}$";

        /// <summary>
        /// メインチューニング最大入力文字数
        /// </summary>
        public static readonly int maxMainTuningTextLength = 5;

        /// <summary>
        /// デフォルトのテンポ値 = 120.00
        /// </summary>
        public static readonly int DefaultTempoValue = 12000;
    }

    /// <summary>
    /// PresetNameRegexPattern matches names ending in "(n)" with one or two digits. For "Preset
    /// (1)" it gives baseName "Preset " (trailing space kept by the greedy .*) and number "1". Two
    /// digits matches MaxSequentialNumber 99. Appending DuplicatedPresetNameSuffix yields a name
    /// this pattern matches. The doubled braces in the interpolated string produce a literal {1,2}.
    /// The pattern must stay below the two group-name fields, or it would interpolate them as
    /// empty.
    /// </summary>
    public static class Shortcut {

        /// <summary>
        /// プリセット編集の入力制限文字数
        /// </summary>
        public static readonly int maxPresetNameTextLength = 100;

        /// <summary>
        /// 既存のプリセット名との重複が疑われるようなプリセット名を入力したときに、重複を指摘するための直後につけるサフィックス
        /// </summary>
        public static readonly string DuplicatedPresetNameSuffix = " (1)";

        /// <summary>
        /// プリセットの番号の最大値の上限
        /// </summary>
        public static readonly int MaxSequentialNumber = 99;

        /// <summary>
        /// プリセット名の番号抜きの基本名部分の正規表現上のグループ名
        /// </summary>
        public static readonly string PresetNameRegexBaseNameGroupName = "baseName";

        /// <summary>
        /// プリセット名の番号部分の正規表現上のグループ名
        /// </summary>
        public static readonly string PresetNameRegexNumberGroupName = "number";

        /// <summary>
        /// プリセット名の正規表現
        /// </summary>
        public static readonly string PresetNameRegexPattern = $@"^(?<{PresetNameRegexBaseNameGroupName}>.*)\((?<{PresetNameRegexNumberGroupName}>\d{{1,2}})\)$";
    }

    /// <summary>
    /// TickLengthSearchingNotesEditedVowelTiming = 1920 × 32 = 61440 ticks, i.e. 32 bars of 4/4 at
    /// 480 per quarter. It depends on Sequence.DefaultBarDuration and on
    /// BarLengthSearchingNotesEditedVowelTiming, which must stay declared above it.
    /// </summary>
    public static class Analytics {
        /// <summary>
        /// 「編集された音素」として解析するのが望ましい編集かどうかを、この解像度単位で判定する（歌詞変更といえる編集だったかを判定するため、4分音符より細かく指定すると意味がなくなる）
        /// </summary>
        public static readonly int BarLengthSearchingNotesEditedVowelTiming = 32;

        /// <summary>
        /// 「編集された音素」として解析するのが望ましい編集かどうかを、この解像度単位で判定する（歌詞変更といえる編集だったかを判定するため、4分音符より細かく指定すると意味がなくなる）
        /// </summary>
        public static readonly Ralleria.VOCALOID.VSM.VSMRelTick TickLengthSearchingNotesEditedVowelTiming = (Ralleria.VOCALOID.VSM.VSMRelTick)(Sequence.DefaultBarDuration) * BarLengthSearchingNotesEditedVowelTiming;
    }

    /// <summary>
    /// A class named Style also exists in Design.UI. References from a namespace that sees both
    /// need qualification. The ID is a literal string, not a Guid, so any comparison with it is
    /// textual.
    /// </summary>
    public static class Style {
        /// <summary>
        /// エフェクトなしスタイルのID
        /// </summary>
        public static readonly string NoEffectID = "0c29827a-4289-495d-94d2-e23602d346c6";
    }
}
