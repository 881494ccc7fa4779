/*
 * Defines option enums for project import, mixdown, monitor and DPI queries, path checks, theme
 * and quantizing. It also defines two flag sets naming per-note and per-part properties, which a
 * caller can combine with bitwise OR to select several at once.
 */
using System;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Midi/Wavトラックの取り込みタイプ
    /// </summary>
    public enum MidiImportTrackType
    {
        AI,
        VOCALOID,
        None
    }

    /// <summary>
    /// The members are ordinals 0 and 1, not bit counts; the depth appears only in the name.
    /// </summary>
    public enum MixdownBitDepth
    {
        BD16,
        BD24,
    }

    public enum MixdownMode
    {
        NotMixdownMode,
        Master,
        MultiTrack,
        Part,
        VST
    }

    /// <summary>
    /// The values are indices 0 to 3, so casting SR48000 gives 1, not 48000.
    /// </summary>
    public enum MixdownSampleRate
    {
        SR44100,
        SR48000,
        SR96000,
        SR192000,
    }

    /// <summary>
    /// Declaration order gives 0, 1 and 2, the same numbers Win32 uses for the MONITOR_DEFAULTTO
    /// flags of MonitorFromWindow.
    /// </summary>
    public enum MonitorDefaultTo
    {
        MONITOR_DEFAULTTONULL,
        MONITOR_DEFAULTTOPRIMARY,
        MONITOR_DEFAULTTONEAREST,
    }

    /// <summary>
    /// MonitorDpiTypeの値を格納する列挙型
    /// </summary>
    public enum MonitorDpiType
    {
        /// <summary>
        /// モニターの実効DPIを表し、ユーザーが直接参照した際のセンチメートル単位の画像サイズを決定する。
        /// これはOSが現在アプリケーションの実行を許可しているDPIであり、ユーザーによって設定されたテキスト拡大率の割合を示す。
        /// </summary>
        EffectiveDpi = 0,
        /// <summary>
        /// <para>モニターの角度のDPI(DPIの単位は１インチあたりのドットの数を表示する。)を表し、
        ///     画面上での相対的な距離に基づいてアイコンやメニュー項目などのオブジェクトの視覚的なサイズを決定する。
        /// </para>
        /// <para>角度のDPIは画面のヴィジュアル部分と見る人の目の角度に直接関連する数値的な量である。自身が知覚するDPIから見る人の目までの角度を決定する。
        /// 上記の計算(使用者の角度と距離＊ヴィジュアル部分)により、画面上で４０ピクセル幅のラベルは、ラベルと角度ごとに見る人の目の位置関係に基づく異なる距離でも、デバイスに関係なく、同じように見える。
        /// 一方、サイズ設定のテキストは丸みを帯びたラベルでも、見る人の目の位置関係に基づく異なる距離では大きく見える。
        /// </para>
        /// </summary>
        AngularDpi = 1,
        /// <summary>
        /// モニターのピクセル密度に関する物理的な測定に基づいて、特定のデバイスに固有のDPIを表す。
        /// 角度毎のDPIと同様に、同じ物理的DPIの2つのデバイスは同じ大きさのオブジェクトを表示する。
        /// データ内部のグラフィックの精細レベルを表し、ユーザーによるすべてのスケーリングから独立している。
        /// </summary>
        RawDpi = 2,
        /// <summary>
        /// Alias of EffectiveDpi, so Default and EffectiveDpi both equal 0 and compare equal.
        /// </summary>
        Default = EffectiveDpi,
    }

    /// <summary>
    /// Each member is a single bit, so members combine with OR and are tested with a mask or
    /// HasFlag.
    /// </summary>
    [Flags]
    public enum NoteProperty
    {
        LyricsAndPhonemes = 1 << 0,
        PitchFine = 1 << 1,
        PitchDriftStart = 1 << 2,
        PitchDriftEnd = 1 << 3,
        PitchScalingOrigin = 1 << 4,
        PitchTransitionStart = 1 << 5,
        PitchTransitionEnd = 1 << 6,
        AmplitudeWhole = 1 << 7,
        AmplitudeStart = 1 << 8,
        AmplitudeEnd = 1 << 9,
        VibratoLeadingDepth = 1 << 10,
        VibratoFollowingDepth = 1 << 11,
        VibratoRate = 1 << 12,
        VibratoDepth = 1 << 13,
        VibratoDuration = 1 << 14,
        Attack = 1 << 15,
        Release = 1 << 16,
        DirectPitch = 1 << 17,
        AiVibratoAssist = 1 << 18,
        /// <summary>
        /// The literal is eighteen ones, bits 0 through 17, which is 262143.
        /// </summary>
        All = 0b111111111111111111,
        /// <summary>
        /// Combines bits 1 to 11, giving 0b111111111110 or 4094; LyricsAndPhonemes and every bit
        /// from VibratoRate upward are left out.
        /// </summary>
        AiExpressionAll = PitchFine | PitchDriftStart | PitchDriftEnd | PitchScalingOrigin | PitchTransitionStart | PitchTransitionEnd |
            AmplitudeWhole | AmplitudeStart | AmplitudeEnd | VibratoLeadingDepth | VibratoFollowingDepth,
        /// <summary>
        /// Bits 12, 13 and 14 together give 28672.
        /// </summary>
        StandardVibratoAll = VibratoDepth | VibratoRate | VibratoDuration,
        /// <summary>
        /// Bits 15 and 16 together give 98304.
        /// </summary>
        AttackReleaseAll = Attack | Release,
    }

    [Flags]
    public enum PartProperty
    {
        Note = 1 << 0,
        VoiceBank = 1 << 1,
        Style = 1 << 2,
        RobotVoice = 1 << 3,
        Breath = 1 << 4,
        SingingSkill = 1 << 5,
        VoiceColor = 1 << 6,
        Take = 1 << 7,
        AudioEffect = 1 << 8,
        VoiceChanger = 1 << 9,
        PitchShift = 1 << 10,
        Reverse = 1 << 11,
        /// <summary>
        /// Twelve ones cover bits 0 to 11, exactly Note through Reverse, giving 4095.
        /// </summary>
        All = 0b111111111111,
    }

    public enum PartScrollType
    {
        PartHeadLeft,
        ExactPartHeadLeft,
        ViewCenter,
    }

    /// <summary>
    /// Valid is 0 and every error is negative, so a test for less than zero catches any failure.
    /// </summary>
    public enum PathError
    {
        Valid = 0,   // パスが有効
        Empty = -1,  // パスが空
        ContainsInvalidCharacter = -2, // パス部分に不正文字が含まれている
        NotSecure = -3, // パスに問題がある
        ContainsInvalidColon = -4, // パスに:が含まれていた（ドライブ名以外では使用できない）
        TooLongName = -5, // PATH_MAXで使用可能文字列長を超えた
    }

    public enum PlatformTheme
    {
        Dark,
        Light,
    }

    /// <summary>
    /// 丸め目戦略を格納する列挙型
    /// </summary>
    public enum QuantizeStrategy
    {
        None,
        Up,
        Down,
        Nearest,
    }
}
