/*
 * Declares the style layer's enums: parameter and effect kinds, error codes, JSON parse errors,
 * and the system, user and mutable style kinds. The values count up from 0 in declaration order.
 * The one exception is VSStyleError.Unknown, which is pinned at -1, outside the range of codes the
 * native functions return.
 */
namespace Ralleria.VOCALOID.VSStyle
{
    // エフェクトパラメーターのタイプ.
    [System.CLSCompliant(false)]
    public enum VSStyleEffectParameterType
    {
        // 整数型.
        Int = 0,

        // 実数型.
        Float,

        // 文字列型.
        String
    };

    // エフェクトのタイプ.
    [System.CLSCompliant(false)]
    public enum VSStyleEffectType
    {
        // 音声
        Audio = 0,

        // MIDI
        Midi
    };

    // エラーコード
    [System.CLSCompliant(false)]
    public enum VSStyleError
    {
        None = 0,
        InvalidArguments,
        InvalidHandle,
        OutOfMemory,
        ParentNotFound,
        TargetNotFound,
        UnmanagedObject,
        PathNotFound,
        FailedToOpenFile,
        FailedToRemoveFile,
        FailedToOverwriteFile,
        FailedToLoadModule,
        SymbolNotFound,
        ModuleNotLoaded,
        InvalidAppID,
        InvalidSysStyleDir,
        InvalidUserStyleDir,

        // スタイル定義ファイル関連のエラー
        SDFFailedToParseJson,
        /// <summary>
        /// SDFFailedToParseJson follows InvalidUserStyleDir (16) at 17, so this group of
        /// definition-file errors runs from 18 up to SDFInvalidAudioEffectObj at 29.
        /// </summary>
        SDFInvalidStyle,
        SDFValueNotFound,
        SDFInvalidValue,
        SDFValueIsEmpty,
        SDFDuplicatedID,
        SDFEffectsNotFound,
        SDFInvalidStyleID,
        SDFInvalidStyleName,
        SDFInvalidJsonDoc,
        SDFInvalidFilterObj,
        SDFInvalidAudioEffectsObj,
        SDFInvalidAudioEffectObj,

        /// <summary>
        /// DuplicatedName takes 30, and the explicit -1 on Unknown after it does not change that.
        /// </summary>
        DuplicatedName,

        // 管理側だけで使う値: ネイティブ関数が結果を返す前に失敗した
        Unknown = -1
    };

    // JSON 解析エラー
    [System.CLSCompliant(false)]
    public enum VSStyleJsonParseError
    {
        /// <summary>
        /// None is 0 and the seventeen failure kinds take 1 to 17 in order; for example,
        /// NumberTooBig is 13 and UnspecificSyntaxError is 17.
        /// </summary>
        None = 0,
        DocumentEmpty,
        DocumentRootNotSingular,
        ValueInvalid,
        ObjectMissName,
        ObjectMissColon,
        ObjectMissCommaOrCurlyBracket,
        ArrayMissCommaOrSquareBracket,
        StringUnicodeEscapeInvalidHex,
        StringUnicodeSurrogateInvalid,
        StringEscapeInvalid,
        StringMissQuotationMark,
        StringInvalidEncoding,
        NumberTooBig,
        NumberMissFraction,
        NumberMissExponent,
        Termination,
        UnspecificSyntaxError
    };

    // スタイルの種類
    [System.CLSCompliant(false)]
    public enum VSStyleType
    {
        // システム
        System = 0,
        // ユーザ
        User,
        // 変更可能
        Mutable
    };
}
