/*
 * Defines the value types shared by the managed sequence model and its native engine. These are
 * enums for vibrato, tracks, effects, controllers, languages, notifications, results and
 * render-cancel reasons, plus structs passed across the native boundary. Struct field order, and
 * the numbers of any enum that crosses that boundary, make up the layout the native side reads, so
 * reordering either changes what arrives. Part rendering reports back through five Cdecl
 * delegates, each taking a client pointer and a part handle first, and VSMRendererObserverContext
 * bundles them with that client pointer. The breakpoint, score and sample interfaces give
 * read-only views over controller points, rendered scores and audio samples.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    ///<summary>
    /// ビブラートタイプ
    ///</summary>
    [System.CLSCompliant(false)]
    public enum VSMVibratoType
    {
        /// <summary>
        /// None is 0 and the sixteen named types take 1 to 16 in the same order as the VMM and VDM
        /// vibrato enums, so the three can be cast to each other by value even though these names
        /// put an underscore before the digit.
        /// </summary>
        None = 0,
        Normal_1,
        Normal_2,
        Normal_3,
        Normal_4,
        Extreme_1,
        Extreme_2,
        Extreme_3,
        Extreme_4,
        Fast_1,
        Fast_2,
        Fast_3,
        Fast_4,
        Slight_1,
        Slight_2,
        Slight_3,
        Slight_4
    };

    ///<summary>
    /// ビブラートのパラメータタイプ
    ///</summary>
    [System.CLSCompliant(false)]
    public enum VSMVibratoEventType
    {
        // ビブラートの深さ
        Depth = 0,

        // ビブラートの速さ
        Rate
    };

    // トラックタイプ
    [System.CLSCompliant(false)]
    public enum VSMTrackType
    {
        // MIDI
        Midi = 0,
        // 音声
        Audio,
        //AI歌唱
        MidiAi
    };

    /// <summary>
    /// The attribute still applies to VSMPartType even though the comment sits between them. Midi
    /// is 0 and Audio is 1, so this enum has no counterpart for the MidiAi value 2 in VSMTrackType.
    /// </summary>
    [System.CLSCompliant(false)]
    // パートの種類
    public enum VSMPartType
    {
        // MIDI
        Midi = 0,
        // 音声
        Audio
    };

    // エフェクトのタイプ
    [System.CLSCompliant(false)]
    public enum VSMEffectType
    {
        /// <summary>
        /// SingingSkill through Take take 0 to 4 and match VSMMidiEffectType value for value, so a
        /// MIDI effect type casts to this enum unchanged. Audio, at 5, has no MIDI counterpart.
        /// </summary>
        SingingSkill = 0,
        VoiceColor,
        RobotVoice,
        Breath,
        Take,
        // オーディオエフェクト
        Audio
    };

    // エフェクトのタイプ
    [System.CLSCompliant(false)]
    public enum VSMMidiEffectType
    {
        /// <summary>
        /// These are the same five names and values, 0 to 4, as the start of VSMEffectType.
        /// </summary>
        SingingSkill = 0,
        VoiceColor,
        RobotVoice,
        Breath,
        Take
    };

    // MIDIエフェクトのタイミング
    [System.CLSCompliant(false)]
    public enum VSMMidiEffectTiming
    {
        // 不正
        Undefined,
        // 補完前
        BeforeCommitting,
        // 補完後
        BeforeRendering
    }

    //エフェクトパラメーターのタイプ
    [System.CLSCompliant(false)]
    public enum VSMEffectValueType
    {
        // 整数型
        Int,

        // 実数型
        Float,

        // 文字列型
        String
    };

    // 歌唱スキル
    [System.CLSCompliant(false)]
    public enum VSMSingingSkillEffectParameter
    {
        // 整数型.
        Skill = 0,
        // 実数型.
        Amount = 1,
        // 文字列型.
        PluginID = 2
    }

    // ロボットボイス
    [System.CLSCompliant(false)]
    public enum VSMRobotVoiceMode
    {
        // HARD
        Hard = 0,
        // NORMAL
        Normal,
        // SOFT
        Soft
    }

    /// <summary>
    /// Mode is the only member, at 0.
    /// </summary>
    [System.CLSCompliant(false)]
    public enum VSMRobotVoiceParameterType
    {
        // ロボット声モード.
        Mode = 0,
    }

    // ブレスモード
    [System.CLSCompliant(false)]
    public enum VSMBreathMode
    {
        // おおい
        Often = 0,
        // ときどき
        Sometimes,
        // すこし
        Rarely
    }

    // ブレスの種類
    [System.CLSCompliant(false)]
    public enum VSMBreathType
    {
        /// <summary>
        /// Female is 0 and Male is 1, by declaration order.
        /// </summary>
        Female = 0,
        Male
    }

    /// <summary>
    /// Mode is 0, Exhalation is 1 and Type is 2, so adding a member anywhere but the end renumbers
    /// the ones after it.
    /// </summary>
    [System.CLSCompliant(false)]
    public enum VSMBreathParameterType
    {
        // ブレスモード.
        Mode = 0,

        // ブレス振幅.
        Exhalation,

        // ブレスタイプ.
        Type
    };

    // 声質タイプ
    [System.CLSCompliant(false)]
    public enum VSMVoiceColor
    {
        // 強さ
        Exciter = 0,
        // しゃがれ
        Growl,
        // 息成分
        Breathiness,
        // 気配成分
        Air,
        // 口の深さ
        Mouth,
        // 性格
        Character,

        // S5表現力
        S5Expression,
        // S5気配成分
        S5Air,
        // S5キャラクター
        S5Character
    };

    // コントローラーの種類
    [System.CLSCompliant(false)]
    public enum VSMControllerType
    {
        /// <summary>
        /// DynamicsHmm through XSynth run 0 to 14 in order. This order differs from
        /// VMMMidiControllerType, where Portamento is 1 rather than 9, so values cannot be cast
        /// between the two enums.
        /// </summary>
        DynamicsHmm = 0,
        Dynamics,
        PitchBendSens,
        PitchBendHmm,
        PitchBend,
        WeightHmm,
        Breathiness,
        Brightness,
        Clearness,
        Portamento,
        Growl,
        Exciter,
        Air,
        Character,
        XSynth,
        /// <summary>
        /// The value is pinned at 16, so 15 has no name. S5Air and S5Character follow at 17 and 18,
        /// and without this initializer they would have been 16 and 17.
        /// </summary>
        Expression = 16,
        S5Air,
        S5Character
    };

    /// <summary>
    /// ピッチ推定で求めたピッチカーブの種別
    /// </summary>
    public enum PitchCurveType
    {
        /// <summary>
        /// 表情付けカーブ
        /// </summary>
        Expression,

        /// <summary>
        /// PBendカーブ
        /// </summary>
        PitchBend,

        /// <summary>
        /// ビブラートカーブ
        /// </summary>
        Vibrato
    }

    /// <summary>
    /// Each value is the rate in hertz, so casting gives the rate directly; for example,
    /// (int)VSMSamplingRate._48000 is 48000. The leading underscore is needed because an identifier
    /// cannot start with a digit. This enum is the first field of VSMSequenceData, so its number is
    /// what the native side receives.
    /// </summary>
    [System.CLSCompliant(false)]
    public enum VSMSamplingRate
    {
        _44100 = 44100,
        _48000 = 48000,
        _96000 = 96000
    };

    // エンコーディングタイプ
    [System.CLSCompliant(false)]
    public enum VSMEncoding
    {
        // UTF-8
        Utf8,
        // Shift-JIS
        ShiftJIS
    };

    /// <summary>
    /// The values match VSMLanguageID member for member, from Japanese 0 to Chinese 4, so one enum
    /// can be cast to the other.
    /// </summary>
    [System.CLSCompliant(false)]
    public enum VSMDefaultLyricParameterType
    {
        Japanese     = 0,
        English      = 1,
        Korean       = 2,
        Spanish      = 3,
        Chinese      = 4
    }

    // 言語ID
    [System.CLSCompliant(false)]
    public enum VSMLanguageID
    {
        // ja-JP
        Japanese     = 0,
        // en-US
        English      = 1,
        // ko-KR
        Korean       = 2,
        // es-US
        Spanish      = 3,
        // zh-CN
        Chinese      = 4
    };

    // Notifyのタイプ
    [System.CLSCompliant(false)]
    public enum VSMNotifyType
    {
        // 不明
        Unknown = 0,

        // 追加.
        DidInsert,

        // 削除.
        DidRemove,

        // 位置の更新.
        DidUpdatePos,

        // プロパティの更新.
        DidUpdateValue,

        // 名前の更新.
        DidUpdateName,

        // Colorの更新
        DidUpdateColor,

        // 長さの更新
        DidUpdateDuration,

        // スタイル名の更新.
        DidUpdateStyleName,

        // スタイルプリセットIDの更新
        DidUpdateStylePresetID,

        // MidiInの更新.
        DidUpdateMidiIn,

        // ピッチ補正モード更新.
        DidUpdatePitchSnapMode,

        // 歌手をアップデート.
        DidUpdateSinger,

        // 副歌手の更新.
        DidUpdateSecondarySinger,

        // VOCALOIDノートナンバーの更新.
        DidUpdateNoteNumber,

        // ノート ベロシティの更新.
        DidUpdateNoteVelocity,

        // 保護フラグの更新
        DidUpdateNoteProtection,

        // AIビブラート有効フラグの更新
        DidUpdateNoteAiVibratoEnabled,

        // ノート表情付けのアップデート
        DidUpdateNoteExpression,

        // AIノート表情付けのアップデート
        DidUpdateAiNoteExpression,

        // 歌詞の更新.
        DidUpdateLyric,

        // 音素の更新.
        DidUpdatePhonemes,

        // 音素の位置の更新.
        DidUpdatePhonemePosition,

        // 直接ピッチの更新.
        DidUpdateDirectPitch,

        // 言語IDの更新.
        DidUpdateLangID,

        // 歌唱スキルの時間幅の更新(HMM).
        DidUpdateHmmWeightDuration,

        // 歌唱スキルの量の更新(HMM).
        DidUpdateHmmWeight,

        // 原音オフセットの更新.
        DidUpdateConsonantOffset,

        // ビブラートのタイプの更新.
        DidUpdateVibratoType,

        // ビブラートの時間幅の更新.
        DidUpdateVibratoDuration,

        // 波形ファイルの更新
        DidUpdateWaveFile,

        // DVQM IDの更新
        DidUpdateDvqmID,

        // DVQM 名の更新
        DidUpdateDvqmName,

        // DVQM DBIDの更新
        DidUpdateDvqmDBID,

        // DVQM 名前IDの更新
        DidUpdateDvqmNameID,

        // DVQM 速度の更新
        DidUpdateDvqmSpeed,

        // DVQM トップファクターの更新
        DidUpdateDvqmTopFactor,

        // エフェクトのバイパスの更新
        DidUpdateEffectBypass,

        // テンポモードの更新
        DidUpdateTempoMode,

        // グローバルテンポの更新
        DidUpdateGlobalTempo,

        // ARAテンポへの移行中かの更新
        DidUpdateARATempoEnabled,

        // 凍結中かの更新
        DidUpdateIsFrozen,

        // メインチューニングの更新
        DidUpdateMainTuning,
        // 全ての解除.
        DidUnsetAll
    };

    // ミキサーに登録するAudioEffectの初期化を行うメソッド名
    [System.CLSCompliant(false)]
    public enum YVS
    {
        // SingingSkillEffect
        A91D77BC1F12 = 0,
        // VoiceColorEffect
        E9413638C757,
        // RobotVoiceEffect
        CCAD9AC02E2B
    };

    // YVS の処理結果
    [System.CLSCompliant(false)]
    public enum YVSResult
    {
        // 変更なし
        NoChange = 0,
        // トラック数の制限によりトラックを削除した
        LimitedTrackDeletion
    };

    /// <summary>
    /// アップデートオブザーヴァのコールバック関数
    /// </summary>
    /// <param name="args">アップデートオブザーヴァイベントの引数</param>
    public delegate void UpdateObserverNotifyEventHandler(UpdateObserverNotifyEventArgs args);

    // エラーコード
    [System.CLSCompliant(false)]
    public enum VSMResult
    {
        // エラーなし
        NoError = 0,

        // メモリ不足
        OutOfMemory = 1,

        // 無効な引数
        InvalidArgument = 2,

        // EditCommand の生成失敗
        FailedToCreateEditCommand = 3,

        // 指定した ID のオブジェクトが見つからない
        ObjectNotFound = 4,

        // 親が見つからない
        ParentNotFound = 5,

        // パスが見つからない
        InvalidPath = 6,

        // ファイルのコピーに失敗
        FailedToCopyFile = 7,

        // 既にパスが存在している
        FileAlreadyExists = 8,

        // プロテクトされているオブジェクト
        ObjectIsProtected = 9,

        // VSM の load に失敗
        FailedToLoadVSM = 10,

        // UID が見つからなかった。(署名されていない)
        CannotFindUid = 11,

        // HOME ディレクトリのパス取得失敗
        FailedToGetHomeDir = 12,

        // "Program Files (x86)\Steinberg" のパス取得に失敗
        FailedToGetProgramFilesCommonDir = 13,
        /// <summary>
        /// Every VSMResult value is written out explicitly, so each code keeps its number if a
        /// member is moved or one is inserted elsewhere.
        /// </summary>
        FailedToCreateTempDir = 14,
        FailedToCreateCachesDir = 15,
        FailedToDuplicateSequence = 16,
        FailedToCreateTempProject = 17,
        FailedToMoveTempProject = 18,
        FailedToCreateOutputDir = 19,
        FailedToCreateSequenceUUID = 20,
        FailedToCreateSequenceTempDir = 21,

        // サンプリングレートが不正
        InvalidSamplingRate = 22,
        FailedToRemoveSameTimeEvent = 23,
        MaxNumTrack = 24,

        // 指定したトラックタイプと違う
        InvalidTrackType = 25,

        // トラック名が不正
        InvalidTrackName = 26,

        // 開始位置のパートの絶対位置が制限を超過
        MidiPartStartAbsolutePosTooSmall = 27,

        // 開始位置のパートの絶対位置が制限を超過
        MidiPartStartAbsolutePosTooLarge = 28,

        // 終了位置のパートの絶対位置を超過
        MidiPartEndAbsolutePosTooLarge = 29,

        // パートの長さが短かすぎる
        MidiPartDurationTooShort = 30,

        // パートの長さが長くすぎる
        MidiPartDurationTooLong = 31,

        // 分割するパート位置が不正
        InvalidDivideMidiPartPos = 32,

        // 異なる親を持つパートを結合しようとした
        JoinMidiPartOfDifferentParent = 33,

        // 編集コマンド Staging 中
        EditCommandsStaging = 34,

        // パート名が不正
        InvalidPartName = 35,

        // 制御変化の相対的な位置が制限を超過
        ControllerRelativePosTooSmall = 36,

        // 制御変化の相対的な位置が制限を超過
        ControllerRelativePosTooLarge = 37,

        // 制御変化の絶対的な位置が制限を超過
        ControllerAbsolutePosTooSmall = 38,

        // 制御変化の絶対的な位置が制限を超過
        ControllerAbsolutePosTooLarge = 39,

        // ターゲットのトラックが見つからない
        CannotFindTargetTrack = 40,

        // 制御変化の代表点が見つからない
        CannotFindTopController = 41,

        // 制御変化の種類が不正
        InvalidControllerType = 42,

        // ノートの開始位置の相対的な値が制限を超過
        NoteStartRelativePosTooSmall = 43,

        // ノートの開始位置の相対的な値が制限を超過
        NoteStartRelativePosTooLarge = 44,

        // ノートの開始位置の絶対的な値が制限を超過
        NoteStartAbsolutePosTooSmall = 45,

        // ノートの開始位置の絶対的な値が制限を超過
        NoteStartAbsolutePosTooLarge = 46,

        // ノートの終了位置の相対的を超過
        NoteEndRelativePosTooLarge = 47,

        // ノートの終了位置の絶対的を超過
        NoteEndAbsolutePosTooLarge = 48,

        // ノートの長さが短かすぎる
        NoteDurationTooShort = 49,

        // ノートの長さが長すぎる
        NoteDurationTooLong = 50,

        // ノートナンバーが不正
        InvalidNoteNumber = 51,

        // ノートのベロシティが不正
        InvalidNoteVelocity = 52,

        // 歌詞が不正
        InvalidLyric = 53,

        // 音素が不正
        InvalidPhoneme = 54,

        // 言語IDが不正
        InvalidLangID = 55,

        // ビブラートの時間長が制限の<最小値>を超過
        VibratoDurationTooShort = 56,

        // ビブラートの時間長が制限の<最大値>を超過
        VibratoDurationTooLong = 57,

        // ビブラートイベントの相対的な位置が制限を超過
        VibratoEventRelativePosTooSmall = 58,

        // ビブラートイベントの相対的な位置が制限を超過
        VibratoEventRelativePosTooLarge = 59,

        // ビブラートのタイプが不正
        InvalidVibratoEventType = 60,

        // ノートイベントが見つからない
        NoteEventsNotFound = 61,

        // midi part が無効
        MidiPartIsDisable = 62,

        // シーケンスが見つからない
        SequenceNotFound = 63,

        // シーケンスの出力先ディレクトリのパスが見つからない
        SequenceTempDirPathNotFound = 64,

        // データベース マネージャが見つからない
        DatabaseManagerNotFound = 65,

        // 声言語 ID に対応した VoiceBank が見つからない
        VoiceBankNotFound = 66,
        // VVoiceTable の作成に失敗
        FailedToCreateVVoiceTable = 67,

        // DSE の取得に失敗
        FailedToGetDseModule = 68,

        // DSE の作成に失敗
        FailedToCreateDSE = 69,

        // DSE の開始に失敗
        FailedToStartDSE = 70,

        // DSE の出力を開くのに失敗
        FailedToOpenRenderedFile = 71,

        // DSE の MIDIイベントバッファの作成に失敗
        FailedToCreateDseMidiEventsBuffer = 72,

        // DSE の WAVEバッファの作成に失敗
        FailedToCreateDseWaveBuffer = 73,

        // DSE の バーチャルシンガー処理に失敗
        FailedToDseDoStepSynthesis = 74,

        // DSE の バーチャルシンガー処理に失敗
        FailedToDseDoExportScore = 75,

        // NRPN Singer イベント作成に失敗
        FailedToCreateNRPN_Singer = 76,

        // パーシャル レンダラ が作成されていない
        PartialRendererNotCreated = 77,

        // DSE パーシャル シンセシスが開始されていない
        DsePartialSynthNotStarted = 78,

        // DSE パーシャル シンセシスのリセットに失敗
        FailedToResetDsePartialSynth = 79,

        // 重複エフェクト ID
        DuplicatedEffectID = 80,

        // 重複エフェクト値の名前
        DuplicatedEffectValueName = 81,

        // MIDIエフェクトが無効
        MidiEffectIsDisabled = 82,

        /// <summary>
        /// The numbers stay contiguous from NoError at 0 through UnsupportedBinaryFileVersion at
        /// 102, so every integer in that range has a name.
        /// </summary>
        FailedToInitVsqParserModule = 83,
        FailedToCreateVsqParser = 84,
        InvalidVsqxSchemaDirPath = 85,
        FailedToParseVsqx = 86,
        VsqObjTreeNotFound = 87,
        InvalidVsqFormat = 88,
        VsqRootNodeNotFound = 89,
        VsqSequenceNotFound = 90,
        VsqMasterTrackNotFound = 91,
        VsqTempoNotFound = 92,
        VsqTimeSigNotFound = 93,
        VsqMixerNotFound = 94,

        FailedToCreateJsonDoc = 95,
        FailedToOpenJsonFile = 96,
        FailedToParseJson = 97,
        InvalidJsonDocRootType = 98,

        ExportSMFError = 99,

        FailedToOpenBinaryFile = 100,
        FailedToReadBinaryFile = 101,
        UnsupportedBinaryFileVersion = 102,

    };

    /// <summary>
    /// Because this is a flags enum, warnings combine with bitwise OR. InvalidTrackName is 1,
    /// InvalidPartName is 4 and FailedToAddUpperLimitTrack is 8, and bit value 2 has no name. For
    /// example, both name warnings together give 5: HasFlag(InvalidPartName) on it is true, and
    /// ToString lists both names.
    /// </summary>
    [System.FlagsAttribute]
    [System.CLSCompliant(false)]
    public enum VSMWarning
    {
        // エラー無し
        None                        = 0,

        // トラック名不正
        InvalidTrackName            = 1 << 0,

        // パート名不正
        InvalidPartName             = 1 << 2,

        // 最大トラック数オーバによりアッパートラックの挿入失敗
        FailedToAddUpperLimitTrack  = 1 << 3
    };

    /// <summary>
    /// This is the reason the Canceled render callback receives. The values are implicit, so they
    /// follow declaration order: Paused is 20 and S5ModelLocked is 27. Inserting a member shifts
    /// every later value. The numbers also differ from same-named VSMResult codes (OutOfMemory is 2
    /// here but 1 there), so the two enums cannot be cast to each other.
    /// </summary>
    [System.CLSCompliant(false)]
    public enum VSMRenderCancelReason
    {
        NoError = 0,
        UserCanceled,
        OutOfMemory,
        ObjectNotFound,
        ParentNotFound,
        SequenceNotFound,
        NoteEventsNotFound,
        FailedToCreateVocaloidMidi,
        FailedToGetTempDirPath,
        DatabaseManagerNotFound,
        VoiceBankNotFound,
        InvalidVoiceBank,
        FailedToCreateVVoiceTable,
        DseNotFound,
        FailedToCreateDSE,
        FailedToSetVVoiceTableToDse,
        FailedToCreateDseWaveBuffer,
        FailedToStartDSE,
        FailedToOpenRenderingFile,
        FailedToWriteWaveHeader,

        // 歌声合成が一時的に中断された（DSEリアルタイム停止コマンドの実行が返ってきた）
        Paused,
        FailedToLoadS5API,
        FailedToLoadS5Model,
        InvalidS5Model,
        InvalidSetting,
        FailedToCreateS5Sequence,
        FailedToInitSpeexResampler,

        // 選択されたモデルがロックされている
        S5ModelLocked,
    }

    /// <summary>
    /// シーケンスを作る/開くときの設定。ネイティブ側に参照渡しするので並びを変えないこと。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMSequenceData
    {
        /// <summary>
        /// In sequential layout, SamplingRate comes first as an int-backed enum and is followed by
        /// the two Int32 limits, and the native side reads them in that order.
        /// </summary>
        public VSMSamplingRate SamplingRate;
        public Int32 MaxNumTracks;
        public Int32 MaxUndoCount;
    };

    /// <summary>
    /// 拍子(分子/分母)。ネイティブ側と受け渡すので並びを変えないこと。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMTimeSigEvent
    {
        public Int32 Numer;
        public Int32 Denom;

        /// <summary>
        /// Copies both arguments without checks, so new VSMTimeSigEvent(6, 8) stores Numer 6 and
        /// Denom 8, and a zero or negative value is kept as given.
        /// </summary>
        public VSMTimeSigEvent(int numer, int denom)
        {
            this.Numer = numer;
            this.Denom = denom;
        }
    };

    /// <summary>
    /// ノートの長さ[Tick]、ノートナンバー、ベロシティ。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMNoteEvent
    {
        public Int32 Duration;
        public Int32 Number;
        public Int32 Velocity;

        /// <summary>
        /// Assigns the arguments in field order and checks none of them.
        /// </summary>
        public VSMNoteEvent(int duration, int number, int velocity)
        {
            this.Duration = duration;
            this.Number = number;
            this.Velocity = velocity;
        }
    };

    /// <summary>
    /// ノート表情付け。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMNoteExpression
    {
        /// <summary>
        /// Five Int32 settings fill the first twenty bytes and are followed by the two one-byte
        /// flags, and native code reads them in that order.
        /// </summary>
        public Int32 Accent;
        public Int32 Decay;
        public Int32 BendDepth;
        public Int32 BendLength;
        public Int32 Opening;
        /// <summary>
        /// U1 marshals the flag as a single byte. Without it, a struct bool field marshals as a
        /// four-byte BOOL, which would grow the struct and move FallPort.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool RisePort;
        [MarshalAs(UnmanagedType.U1)]
        public bool FallPort;
    };

    /// <summary>
    /// AI ノート表情付け(ピッチ、振幅、ビブラート)。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMAiNoteExpression
    {
        /// <summary>
        /// The struct holds twelve floats in a fixed order: seven pitch values, then three
        /// amplitude values, then two vibrato depths. Inserting a field shifts every later one on
        /// the native side.
        /// </summary>
        public float PitchFine;
        public float PitchDriftStart;
        public float PitchDriftEnd;
        public float PitchScalingCenter;
        public float PitchScalingOrigin;
        public float PitchTransitionStart;
        public float PitchTransitionEnd;
        public float AmplitudeWhole;
        public float AmplitudeStart;
        public float AmplitudeEnd;
        public float VibratoLeadingDepth;
        public float VibratoFollowingDepth;
    };

    /// <summary>
    /// ノート内の相対位置[Tick]とダイレクトピッチの値。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMDirectPitchData
    {
        /// <summary>
        /// An Int32 followed by a float makes each point eight bytes with no padding between the
        /// fields.
        /// </summary>
        public Int32 Tick;
        public float Value;
    };

    /// <summary>
    /// MIDI エフェクトのパラメータが取り得る値の範囲。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMMidiEffectSetting
    {
        /// <summary>
        /// The lower bound comes first, then the upper, and nothing here enforces that lower is not
        /// greater than upper.
        /// </summary>
        public Int32 LowerBoundValue;
        public Int32 UpperBoundValue;
    };

    /// <summary>
    /// オーディオパートが波形のどこを鳴らすか(波形先頭からの Tick)。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMAudioPartRegion
    {
        public Int32 TickBegin;
        public Int32 TickEnd;

        /// <summary>
        /// Stores both ticks as given and does not require TickBegin to be less than or equal to
        /// TickEnd.
        /// </summary>
        public VSMAudioPartRegion(int tickBegin, int tickEnd)
        {
            this.TickBegin = tickBegin;
            this.TickEnd = tickEnd;
        }

        /// <summary>
        /// Computed on each read. The cast makes the subtraction run in 64 bits, so TickEnd =
        /// int.MaxValue with TickBegin = -10 gives 2147483657 instead of wrapping. If TickEnd is
        /// before TickBegin, the result is negative.
        /// </summary>
        public VSMRelTick DurationTick => new VSMRelTick((long)this.TickEnd - this.TickBegin);
    };

    /// <summary>
    /// プロジェクトファイル(vpr)のバージョン。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMVprVersion
    {
        /// <summary>
        /// Three consecutive Int32 fields, twelve bytes in sequential layout.
        /// </summary>
        public Int32 Major;
        public Int32 Minor;
        public Int32 Revision;
    };

    /// <summary>
    /// パートのレンダリング進捗(百分率)。ブロックレンダリング時は [0, FirstEnd) と
    /// [SecondBegin, SecondEnd) の 2 区間、それ以外は SecondEnd だけを使う。
    /// ネイティブ側と値渡しするので並びを変えないこと。
    /// </summary>
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMRendererProgress
    {
        /// <summary>
        /// With block rendering on, FirstEnd 40, SecondBegin 70 and SecondEnd 100 describe the two
        /// ranges 0–40 and 70–100 percent. With it off, only SecondEnd is read, so 55 means 55
        /// percent.
        /// </summary>
        public Int32 FirstEnd;
        public Int32 SecondBegin;
        public Int32 SecondEnd;
        /// <summary>
        /// U1 keeps each flag to one byte after the three Int32 fields, instead of the four-byte
        /// BOOL that a struct bool would get by default.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool BlockRenderingEnabled;
        [MarshalAs(UnmanagedType.U1)]
        public bool IsPaused;
    };

    // C#側で作ったレンダラオブザーバ(パートレンダリング)
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void VSMRendererObserverCallbackBlockRendered(
        IntPtr client,
        IntPtr partHandle,
        [MarshalAs(UnmanagedType.Struct)] VSMRendererProgress progress,
        IntPtr audioBufferListHandle,
        IntPtr scoreListHandle);

    // C#側で作ったレンダラオブザーバ(パートレンダリング)
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void VSMRendererObserverCallbackCanceled(
        IntPtr client,
        IntPtr partHandle,
        VSMRenderCancelReason cancelReason);

    // C#側で作ったレンダラオブザーバ(パートレンダリング)
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void VSMRendererObserverCallbackCompleted(
        IntPtr client,
        IntPtr partHandle,
        [MarshalAs(UnmanagedType.Struct)] VSMRendererProgress progress);

    // C#側で作ったレンダラオブザーバ(パートレンダリング)
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void VSMRendererObserverCallbackProgressed(
        IntPtr client,
        IntPtr partHandle,
        [MarshalAs(UnmanagedType.Struct)] VSMRendererProgress progress);

    // C#側で作ったレンダラオブザーバ(パートレンダリング)
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void VSMRendererObserverCallbackStarted(IntPtr client, IntPtr partHandle);

    /// <summary>
    /// C# structs default to sequential layout, so the native side sees the fields in this order:
    /// Client, Started, BlockRendered, Progressed, Completed, Canceled. Each callback's first
    /// parameter is an IntPtr client, and each FunctionPtr field marshals its delegate as a native
    /// function pointer. Those delegate instances must stay referenced from managed code for as
    /// long as native code can call them, because a collected delegate leaves the pointer dangling.
    /// </summary>
    [System.CLSCompliant(false)]
    public struct VSMRendererObserverContext
    {
        public IntPtr Client;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public VSMRendererObserverCallbackStarted Started; 
        /// <summary>
        /// BlockRendered is the only callback that also passes raw handles to an audio buffer list
        /// and a score list along with the progress.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public VSMRendererObserverCallbackBlockRendered BlockRendered;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public VSMRendererObserverCallbackProgressed Progressed;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public VSMRendererObserverCallbackCompleted Completed;
        /// <summary>
        /// The cancel reason arrives as an int-backed enum, so its numbering must agree with the
        /// native side.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public VSMRendererObserverCallbackCanceled Canceled;
    }

    // オーディオの代表値
    [System.CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMAudioThumb
    {
        /// <summary>
        /// Both values are Int16, so each lies in the range -32768 to 32767.
        /// </summary>
        public Int16 Min;
        public Int16 Max;
    };

    /// <summary>
    /// A read-only point: a tick position relative to its parent, plus an Int32 value.
    /// </summary>
    public interface IBreakPoint
    {
        // 相対 Pos[Tick].
        VSMRelTick RelPosTick
        {
            get;
        }

        // 値.
        Int32 Value
        {
            get;
        }
    };

    // スコアのシーケンス
    public interface IVSMScoreEnumerator
    {
        // スコアの数.
        Int64 NumScores
        {
            // This is an Int64, matching the index type taken by ScoreAtIndex and State.
            get;
        }

        // index番目のスコアを取得
        VSMScore ScoreAtIndex(Int64 index);

        // index番目のスコアのステートを取得
        int State(Int64 index);

    }; // class IVSMScoreEnumerator

    // サンプルシーケンス
    public interface IVSMSampleEnumerator
    {

        // チャンネルの数.
        Int32 ChannelCount
        {
            get;
        }

        // サンプル数.
        Int64 NumSamples
        {
            // An Int64 holds counts beyond int.MaxValue. At 48000 samples per second, an Int32
            // count would reach that limit after about 44739 seconds.
            get;
        }

        // サンプルレート.
        Int32 SampleRate
        {
            // This is a plain Int32 rather than VSMSamplingRate, so rates outside that enum can be
            // reported.
            get;
        }

        // 長さ(sec).
        Double TimeLength
        {
            get;
        }

        // 範囲指定でサンプルの代表点を取得.
        IList<VSMAudioThumb?> ThumbWithRange(Int64 beginSample, Int64 endSample);

    }; // class IVSMSampleEnumerator

    // グローバルミュート状態
    [System.CLSCompliant(false)]
    public enum VSMGlobalMuteState
    {
        // 無し
        None = 0,
        // ON
        On,
        // OFF
        Off
    };

    // グローバルソロ状態
    [System.CLSCompliant(false)]
    public enum VSMGlobalSoloState
    {
        // 無し
        None = 0,
        // ON
        On,
        // OFF
        Off
    };

    public interface IVSMMidiEffectLua
    {
        // スクリプトファイルを参照して補完する形式のVSMMidiEffectかどうか
        Boolean ComplementScriptFilePath();
    }
}
