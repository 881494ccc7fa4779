namespace Ralleria.VOCALOID.VMM
{
    // 調
    [System.CLSCompliant(false)]
    public enum Key
    {
        // なし
        None         =  0,
        // 変ハ長調
        MajorCFlat   =  1,
        // ハ長調
        MajorC       =  2,
        // 嬰ハ長調
        MajorCSharp  =  3,
        // 変ニ長調
        MajorDFlat   =  4,
        // ニ長調
        MajorD       =  5,
        // 変ホ長調
        MajorEFlat   =  6,
        // ホ長調
        MajorE       =  7,
        // ヘ長調
        MajorF       =  8,
        // 嬰ヘ長調
        MajorFSharp  =  9,
        // 変ト長調
        MajorGFlat   = 10,
        // ト長調
        MajorG       = 11,
        // 変イ長調
        MajorAFlat   = 12,
        // イ長調
        MajorA       = 13,
        // 変ロ長調
        MajorBFlat   = 14,
        // ロ長調
        MajorB       = 15,
        // ハ短調
        MinorC       = 16,
        // 嬰ハ短調
        MinorCSharp  = 17,
        // ニ短調
        MinorD       = 18,
        // 嬰ニ短調
        MinorDSharp  = 19,
        // 変ホ短調
        MinorEFlat   = 20,
        // ホ短調
        MinorE       = 21,
        // ヘ短調
        MinorF       = 22,
        // 嬰ヘ短調
        MinorFSharp  = 23,
        // ト短調
        MinorG       = 24,
        // 嬰ト短調
        MinorGSharp  = 25,
        // 変イ短調
        MinorAFlat   = 26,
        // イ短調
        MinorA       = 27,
        // 嬰イ短調
        MinorASharp  = 28,
        // 変ロ短調
        MinorBFlat   = 29,
        // ロ短調
        MinorB       = 30,
        // 調の数
        sCNT
    };

    //---- VMM Result ----
    [System.CLSCompliant(false)]
    public enum VMMError
    {
        /// <summary>
        /// Numbered by position from None = 0. Add new errors only at the end so the existing
        /// values stay the same.
        /// </summary>
        None = 0,
        OutOfMemory,
        InvalidArgument,
        ModuleNotFound,
        FailedToLoadModule,
        SymbolNotFound,  
        // 無効な appID。リストア中必要なデータが無い場合も含まれる。
        InvalidAppID,
        SysClipDirNotFound,
        FailedToCreateDir,
        UserClipDirNotFound,
        EmptyName,
        DuplicatedName,
        UnmanagedObject,
        PartNotFound,
        WavFileNotFound,
        FailedToCopyFile,
        FailedToOpenFile,
        FailedToSaveMutableClip,               
        EmptyVoiceBankID,
        InvalidLangID,
        EmptyAiVoiceBankID,
        InvalidAiLangIDs,        
        InvalidAiLangID
    };

    /// <summary>
    /// エフェクトのタイプ
    /// </summary>
    [System.CLSCompliant(false)]
    public enum VMMEffectType
    {
        // 音声
        Audio = 0,

        // MIDI
        Midi
    };

    /// <summary>
    /// エフェクトパラメーターのタイプ.
    /// </summary>
    [System.CLSCompliant(false)]
    public enum VMMEffectParameterType
    {
        // 不明.
        Unknown = 0,

        // 整数型.
        Int32,

        // 実数型.
        Float,

        // 文字列型
        String
    };


    //---- VMM Clip Type ----

    // クリップの種類
    [System.CLSCompliant(false)]
    public enum VMMClipType
    {
        // システム
        System = 0,
        // ユーザ
        User = 1
    };



    //---- VMM Part Type ----
    
    // パートの種類
    [System.CLSCompliant(false)]
    public enum VMMPartType
    {
        /// <summary>
        /// システム未対応パート
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 音声パート
        /// </summary>
        Audio = 1,

        /// <summary>
        /// AI歌唱パート
        /// </summary>
        MidiAi = 2,

        /// <summary>
        /// 手動歌唱パート
        /// </summary>
        Midi = 3
    };


    //---- VMM MIDI Controller Type ----
    
    /// <summary>
    /// コントローラーの種類
    /// </summary>
    [System.CLSCompliant(false)]
    public enum VMMMidiControllerType
    {
        /// <summary>
        /// This numbering differs from VSMControllerType. Here Dynamics is 0 and PitchBend is 3,
        /// but in VSMControllerType Dynamics is 1 and PitchBend is 4, so convert between them by
        /// name, never by casting.
        /// </summary>
        Dynamics = 0,
        Portamento,
        PitchBendSens,
        PitchBend,
        Breathiness,
        Brightness,
        Clearness,
        VoiceBlend,
        Growl,
        Exciter,
        Air,
        Character,
        XSynth,
        Expression,
        S5Air,
        S5Character
    };

    // ビブラートタイプ.
    [System.CLSCompliant(false)]
    public enum VMMVibratoType
    {
        /// <summary>
        /// This has the same order as VDMVibratoTemplateType and VSMVibratoType, so the numbers
        /// line up (Slight4 is 16 in all three). Keep the three in step.
        /// </summary>
        None = 0,
        Normal1,
        Normal2,
        Normal3,
        Normal4,
        Extreme1,
        Extreme2,
        Extreme3,
        Extreme4,
        Fast1,
        Fast2,
        Fast3,
        Fast4,
        Slight1,
        Slight2,
        Slight3,
        Slight4
    };

    // ビブラートパラメータタイプ.
    [System.CLSCompliant(false)]
    public enum VMMVibratoParameterType
    {
        // ビブラートの深さ.
        Depth,

        // ビブラートの速度.
        Rate
    }
}
