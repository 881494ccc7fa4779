/*
 * Wraps a native take effect that also behaves as a MIDI effect. The constructor asks the vsm
 * library for the MIDI-effect handle that belongs to the take effect and passes it to the base
 * class. It keeps the take-effect handle itself for the lane calls. Lane and LaneSetting query the
 * native side on every read, and nothing is cached.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
  // テイクのMIDIエフェクト
  public class WIVSMTakeEffect : WIVSMMidiEffect {
		#region DLL Import
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
		private static extern nint VIS_VSM_WIVSMTakeEffect_midiEffectHandle(nint takeEffectHandle);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
		private static extern int VIS_VSM_WIVSMTakeEffect_lane(nint takeEffectHandle);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
		private static extern VSMMidiEffectSetting VIS_VSM_WIVSMTakeEffect_laneSetting (nint takeEffectHandle);

		/// <summary>
		/// The bool crosses as one byte (U1) rather than the four-byte default used for bool
		/// returns.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMTakeEffect_setLane(nint takeEffectHandle, int lane);
		#endregion

		#region property
		/// <summary>
		/// テイクエフェクトハンドル
		/// </summary>
		private nint TakeEffectHandle { get; init; }

		/// <summary>
		/// レーン値
		/// </summary>
		public int Lane { get { return VIS_VSM_WIVSMTakeEffect_lane(this.TakeEffectHandle); } }

		/// <summary>
		/// レーンの配置位置情報
		/// </summary>
		public VSMMidiEffectSetting LaneSetting { get { return VIS_VSM_WIVSMTakeEffect_laneSetting(this.TakeEffectHandle); } }
    #endregion

    /// <summary>
    /// The base initializer runs before this body, so the native lookup receives the raw
    /// take-effect handle before TakeEffectHandle is assigned.
    /// </summary>
    public WIVSMTakeEffect(nint takeEffectHandle)
			: base(VIS_VSM_WIVSMTakeEffect_midiEffectHandle(takeEffectHandle)) {
			this.TakeEffectHandle = takeEffectHandle;
    }

		/// <summary>
		/// レーン値を設定する
		/// </summary>
		/// <param name="lane">レーン値</param>
		/// <returns>成否</returns>
		public bool SetLane(int lane) {
			// No exception is raised on failure; the caller must check the returned flag.
			return VIS_VSM_WIVSMTakeEffect_setLane(this.TakeEffectHandle, lane);
		}
	}
}
