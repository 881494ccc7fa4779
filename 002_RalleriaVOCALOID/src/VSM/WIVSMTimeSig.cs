/*
 * Wraps one native time-signature event through a pointer, following the same pattern as the tempo
 * wrapper. A zero pointer is refused at construction, each member forwards to the vsm library, and
 * navigation returns new wrappers that are compared by pointer. The signature can be read whole
 * through Value, which the native side fills as a VSMTimeSigEvent, or in parts through Numer and
 * Denom. It can be changed through the Value setter, which throws when the native call reports
 * failure, or through SetTimeSig, which returns that flag instead. Position is given in bars.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
  public class WIVSMTimeSig {
    #region field
    /// <summary>
    /// C++側 IVSMTimeSigへのポインタ
    /// </summary>
    protected nint CppObjPtr { get; set; } = System.IntPtr.Zero;
    #endregion

    #region operator
    /// <summary>
    /// キャスト演算子のオーバーロード
    /// </summary>
    /// <returns>対象となるオブジェクト</returns>
    public static explicit operator nint(WIVSMTimeSig obj) {
      // A null wrapper converts to a zero pointer instead of throwing.
      return (obj is null) ? nint.Zero : obj.CppObjPtr;
    }

    /// <summary>
    /// Equalsオーバーライド
    /// </summary>
    /// <param name="obj">対象になるオブジェクト</param>
    /// <returns>一致したかどうかの判定</returns>
    public override bool Equals(object? obj) {
      if (obj is null) {
        return false;
      }
      // Any object that is not a WIVSMTimeSig yields null here and compares unequal.
      WIVSMTimeSig? other = obj as WIVSMTimeSig;
      if (other is null) {
        return false;
      }
      return this.CppObjPtr == other.CppObjPtr;
    }

    /// <summary>
    /// Hashcode オーバーライド
    /// </summary>
    /// <returns>C++側 IVSMTimeSigへのポインタを返す</returns>
    public override int GetHashCode() {
      // Only the low 32 bits of the pointer are used; equal pointers still give equal hashes,
      // matching Equals.
      return (int)this.CppObjPtr.ToInt64();
    }
    #endregion

    #region constructor
    /// <summary>
    /// A zero pointer is refused so that every native call gets a real object; Next and Prev check
    /// for zero before they construct.
    /// </summary>
    internal WIVSMTimeSig(nint pIVSMTimeSig) {
      if (pIVSMTimeSig == System.IntPtr.Zero) {
        throw new ArgumentException("アンマネージオブジェクトではない");
      }
      this.CppObjPtr = pIVSMTimeSig;
    }
    #endregion

    #region method
    /// <summary>
    /// Each import uses Cdecl and looks for the vsm library only in user-added DLL directories.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMResult VIS_VSM_WIVSMTimeSig_lastError(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMTimeSig_sequence(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMTimeSig_parent(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMTimeSig_next(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMTimeSig_prev(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void VIS_VSM_WIVSMTimeSig_value(nint cppobjptr, out VSMTimeSigEvent pVSMTimeSig);

    /// <summary>
    /// The bool result crosses as one byte (U1), and both the Value setter and SetTimeSig rely on
    /// it.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMTimeSig_setTimeSig(nint cppobjptr, int numer, int denom);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMTimeSig_isSelected(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void VIS_VSM_WIVSMTimeSig_select(nint cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMTimeSig_posBar(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMTimeSig_numer(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMTimeSig_denom(nint cppobjptr);

    /// <summary>
    /// ラスト発生エラー情報
    /// </summary>
    public VSMResult LastError {
      get { return VIS_VSM_WIVSMTimeSig_lastError(this.CppObjPtr); }
    }

    /// <summary>
    /// 親シーケンスの取得
    /// </summary>
    public WIVSMSequence? Sequence {
      get {
        // Sequence and Parent use different native entries, but both return a WIVSMSequence or
        // null when the pointer is zero.
        nint obj = VIS_VSM_WIVSMTimeSig_sequence(this.CppObjPtr);
        if (obj != nint.Zero) {
          return new WIVSMSequence(obj, false);
        }
        return null;
      }
    }

    /// <summary>
    /// 親
    /// </summary>
    public WIVSMSequence? Parent {
      get {
        nint obj = VIS_VSM_WIVSMTimeSig_parent(this.CppObjPtr);
        if (obj != nint.Zero) {
          return new WIVSMSequence(obj, false);
        }
        return null;
      }
    }

    /// <summary>
    /// 一つ後
    /// </summary>
    public WIVSMTimeSig? Next {
      get {
        // A zero pointer ends the chain and becomes null rather than reaching the throwing
        // constructor.
        nint nextPtr = VIS_VSM_WIVSMTimeSig_next(this.CppObjPtr);
        return nextPtr != nint.Zero ? new WIVSMTimeSig(nextPtr) : null;
      }
    }

    /// <summary>
    /// 1つ前
    /// </summary>
    public WIVSMTimeSig? Prev {
      get {
        nint prevPtr = VIS_VSM_WIVSMTimeSig_prev(this.CppObjPtr);
        return prevPtr != nint.Zero ? new WIVSMTimeSig(prevPtr) : null;
      }
    }

    /// <summary>
    /// 拍子値の取得と設定
    /// </summary>
    public VSMTimeSigEvent Value {
      get {
        // The native call writes the out struct directly, and the struct is returned without
        // consulting LastError.
        VIS_VSM_WIVSMTimeSig_value(this.CppObjPtr, out VSMTimeSigEvent result);
        return result;
      }
      set {
        // Only Numer and Denom of the assigned event reach the native call; for example, assigning
        // a 3/4 event calls setTimeSig with the pointer, 3 and 4.
        if (!VIS_VSM_WIVSMTimeSig_setTimeSig(this.CppObjPtr, value.Numer, value.Denom)) {
          // A property setter cannot return the native flag, so a rejected assignment is reported
          // by throwing.
          throw new ApplicationException("拍子イベント値設定に失敗した");
        }
      }
    }

    /// <summary>
    /// 現状拍子イベントが選択されているかどうかの問い合わせ
    /// </summary>
    public bool IsSelected {
      get { return VIS_VSM_WIVSMTimeSig_isSelected(this.CppObjPtr); }
      // Selection is not held in managed state: the setter passes the flag to the native select
      // call, and the getter reads it back.
      set { VIS_VSM_WIVSMTimeSig_select(this.CppObjPtr, value); }
    }

    /// <summary>
    /// 小節での位置
    /// </summary>
    public int PosBar {
      // The position is counted in bars, unlike tempo events, which report ticks.
      get { return VIS_VSM_WIVSMTimeSig_posBar(this.CppObjPtr); }
    }

    /// <summary>
    /// 拍分子
    /// </summary>
    public int Numer {
      get { return VIS_VSM_WIVSMTimeSig_numer(this.CppObjPtr); }
    }

    /// <summary>
    /// 拍分母
    /// </summary>
    public int Denom {
      get { return VIS_VSM_WIVSMTimeSig_denom(this.CppObjPtr); }
    }

    /// <summary>
    /// 拍子値の設定
    /// </summary>
    public bool SetTimeSig(int numer, int denom) {
      // This is the same native call as the Value setter, but the caller receives the success flag
      // instead of an exception.
      return VIS_VSM_WIVSMTimeSig_setTimeSig(this.CppObjPtr, numer, denom);
    }
    #endregion
  }
}
