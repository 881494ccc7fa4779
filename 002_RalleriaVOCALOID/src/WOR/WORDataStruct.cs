using System;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WOR
{
    /// <summary>
    /// Implicit numbering from None = 0, so append new codes at the end. Range errors come in
    /// TooSmall and TooLarge pairs for stretch, pitch shift and gain.
    /// </summary>
    [System.CLSCompliant(false)]
    public enum WORError
    {
        // none.
        None = 0,

        // 使用できるレンダラがない.
        HaveNoUseRenderer,

        // 不正な引数.
        InvalidArguments,

        // メモリー不足.
        OutOfMemory,

        // ファイルパスが空.
        EmptyFilePath,

        // 重複するファイルパス.
        DuplicateFilePath,

        // ファイルのオープンに失敗した.
        FailedToOpenFile,

        // ファイルのクローズに失敗した.
        FailedToCloseFile,

        // ファイルのリードに失敗した.
        FailedToReadFile,

        // ファイルのライトに失敗した.
        FailedToWriteFile,

        // ファイルのポインタ移動に失敗した.
        FailedToSeekFile,

        // 不正な Wave フォーマット.
        InvalidWaveFormat,

        // 不正な Wave エンディアン.
        InvalidWaveDataEndian,

        // 不正な Wave チャンネル数.
        InvalidWaveChannel,

        // 不正な Wave サンプルレート.
        InvalidWaveSampleRate,

        // 不正な Wave ビット数.
        InvalidWaveBit,

        // フレーム数の取得に失敗した.
        FailedToGetNumFrames,

        // バッファの作成に失敗した.
        FailedToCreateAudioBuffer,

        // バッファがアクセス不可.
        CannotAccessBuffer,

        // 不正な添字.
        InvalidIndex,

        // DSP インスタンスの作成失敗.
        FailedToCreateKSPX,

        // 引き伸ばし倍率が小さすぎる.
        StretchRatioTooSmall,

        // 引き伸ばし倍率が大きすぎる.
        StretchRatioTooLarge,

        // ピッチシフト量が小さすぎる.
        PitchShiftTooSmall,

        // ピッチシフト量が大きすぎる.
        PitchShiftTooLarge,

        // ゲイン(dB)が小さすぎる.
        GainDBTooSmall,

        // ゲイン(dB)が大きすぎる.
        GainDBTooLarge,

        // リサンプラ関連のエラー
        Resampler,

        // インスタンスの作成に失敗
        FailedToCreateInstance,

        // モジュールの読み込みに失敗
        FailedToLoadLibrary,

        // model.vppm ファイルの読み込みに失敗
        FailedToLoadModelFile,

        // 古い vppm モデル
        OldModelFile,

        // 非対応 vppm モデル
        InvalidModelFile,

        // 関数の取得に失敗
        FailedToGetFunctionPtr,

        // レンダリングがキャンセルされた
        RendererCancelled,

        // ファイルのフォーマットが不正
        ContentUnknown
    }

    //-------------------------
    // 各種デリゲート.

    // 完了イベント.
    [System.CLSCompliant(false)]
    public delegate void RendererObserverCompleteHandler(RendererObserverCompleteEventArgs args);

    // 進捗イベント.
    [System.CLSCompliant(false)]
    public delegate void RendererObserverProgressHandler(RendererObserverProgressEventArgs args);
}
