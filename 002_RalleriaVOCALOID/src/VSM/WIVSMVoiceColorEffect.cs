/*
 * Wraps a native voice color effect and reads or writes the value of each voice color inside it.
 * As with the take effect, the constructor converts the handle it is given into a MIDI-effect
 * handle for the base class. It keeps the original handle for its own calls. Each method casts the
 * VSMVoiceColor argument to int and forwards it with the stored handle to the vsm library, so the
 * enum's numeric values must match what the native side expects.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
  // ボイスカラー
  public class WIVSMVoiceColorEffect : WIVSMMidiEffect {
    #region DLL Import
    /// <summary>
    /// Each import uses Cdecl and looks for the vsm library only in directories added to the
    /// process DLL search path.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMVoiceColorEffect_midiEffectHandle(nint voiceColorEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMVoiceColorEffect_voiceColorValue(
        nint voiceColorEffectHandle, int voiceColor);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMMidiEffectSetting VIS_VSM_WIVSMVoiceColorEffect_voiceColorSetting(
       nint voiceColorEffectHandle, int voiceColor);

    /// <summary>
    /// The bool result crosses as one byte (U1) rather than the four-byte default.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMVoiceColorEffect_setVoiceColorValue(
        nint voiceColorEffectHandle, int voiceColor, int value);
    #endregion

    #region property
    /// <summary>
    /// ボイスカラーエフェクトハンドル
    /// </summary>
    private nint VoiceColorEffectHandle { get; init; }
    #endregion

    /// <summary>
    /// The native lookup runs in the base initializer, before VoiceColorEffectHandle is assigned,
    /// and takes the raw handle passed in.
    /// </summary>
    public WIVSMVoiceColorEffect(nint voiceColorEffectHandle)
        : base(VIS_VSM_WIVSMVoiceColorEffect_midiEffectHandle(voiceColorEffectHandle)) {
      this.VoiceColorEffectHandle = voiceColorEffectHandle;
    }

    /// <summary>
    /// 指定ボイスカラーの現在値
    /// </summary>
    /// <param name="voiceColor">ボイスカラー種類</param>
    /// <returns>ボイスカラー値</returns>
    public int VoiceColorValue(VSMVoiceColor voiceColor) {
      // The enum is passed by its numeric value, and each call reads the current native value
      // without caching it.
      return VIS_VSM_WIVSMVoiceColorEffect_voiceColorValue(this.VoiceColorEffectHandle, (int)voiceColor);
    }

    /// <summary>
    /// 指定ボイスカラーの配置位置情報取得
    /// </summary>
    /// <param name="voiceColor">対象ボイスカラー</param>
    /// <returns>配置位置情報</returns>
    public VSMMidiEffectSetting VoiceColorSetting(VSMVoiceColor voiceColor) {
      return VIS_VSM_WIVSMVoiceColorEffect_voiceColorSetting(this.VoiceColorEffectHandle, (int)voiceColor);
    }

    /// <summary>
    /// ボイスカラー値設定
    /// </summary>
    /// <param name="voiceColor">ボイスカラー種類</param>
    /// <param name="value">設定値</param>
    /// <returns>成否</returns>
    public bool SetVoiceColorValue(VSMVoiceColor voiceColor, int value) {
      // The value is not range-checked here, and the native success flag is returned unchanged
      // instead of throwing.
      return VIS_VSM_WIVSMVoiceColorEffect_setVoiceColorValue(this.VoiceColorEffectHandle, (int)voiceColor, value);
    }
  }
}
