/*
 * Wraps one native tempo event through a pointer, and the constructor refuses a zero pointer.
 * Every property forwards to a vsm library function with that pointer. Sequence, Parent, Next and
 * Prev wrap each nonzero result in a new managed object, so Equals and GetHashCode judge identity
 * by pointer. Tempo events are walked through Next and Prev. Each event reports its owning
 * sequence, tick position, value and selection state, and LastError holds the most recent native
 * error.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
  public class WIVSMTempo : IBreakPoint {
    #region field
    /// <summary>
    /// C++側 IVSMTempoへのポインタ
    /// </summary>
    protected nint CppObjPtr { get; set; } = System.IntPtr.Zero;
    #endregion

    #region const
    /// <summary>
    /// 最小値
    /// </summary>
    public static int MinValue {
      // The range and default are constants in managed code; reading them makes no native call.
      get { return 2000; }
    }

    /// <summary>
    /// 最大値
    /// </summary>
    public static int MaxValue {
      get { return 30000; }
    }

    /// <summary>
    /// デフォルト値
    /// </summary>
    public static int DefaultValue {
      get { return 12000; }
    }
    #endregion

    #region operator
    /// <summary>
    /// キャスト演算子のオーバーロード
    /// </summary>
    /// <returns>対象となるオブジェクト</returns>
    public static explicit operator nint(WIVSMTempo obj) {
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
      // The as cast yields null for any type that is not WIVSMTempo, so such objects compare
      // unequal.
      WIVSMTempo? other = obj as WIVSMTempo;
      if (other is null) {
        return false;
      }
      return this.CppObjPtr == other.CppObjPtr;
    }

    /// <summary>
    /// Hashcode オーバーライド
    /// </summary>
    /// <returns>C++側 IVSMTempoへのポインタを返す</returns>
    public override int GetHashCode() {
      // The pointer is truncated to its low 32 bits; equal pointers still hash alike, which keeps
      // it consistent with Equals.
      return (int)this.CppObjPtr.ToInt64();
    }
    #endregion

    #region constructor
    /// <summary>
    /// Rejecting zero means every later native call gets a real object. Next and Prev test for zero
    /// first, so reaching either end of the chain returns null instead of raising this exception.
    /// </summary>
    internal WIVSMTempo(nint pTempo) {
      if (pTempo == System.IntPtr.Zero) {
        throw new ArgumentException("アンマネージオブジェクトではない");
      }
      this.CppObjPtr = pTempo;
    }
    #endregion

    #region method
    /// <summary>
    /// Each import uses Cdecl and searches for the vsm library only in directories the process has
    /// added to the DLL search path.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMResult VIS_VSM_WIVSMTempo_lastError(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMTempo_sequence(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMTempo_parent(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMTempo_next(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMTempo_prev(nint cppobjptr);

    /// <summary>
    /// The bool crosses as one byte (U1) rather than the four-byte default.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMTempo_isSelected(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void VIS_VSM_WIVSMTempo_select(nint cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMTempo_posTick(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMTempo_value(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMTempo_setValue(nint cppobjptr, int value);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMTempo_minValue();

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMTempo_maxValue();

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMTempo_defaultValue();

    /// <summary>
    /// ラスト発生エラー情報
    /// </summary>
    public VSMResult LastError {
      get { return VIS_VSM_WIVSMTempo_lastError(this.CppObjPtr); }
    }

    /// <summary>
    /// 相対位置(tick単位)
    /// </summary>
    public VSMRelTick RelPosTick {
      // The native tick count is wrapped in VSMRelTick rather than returned as a bare int.
      get { return new VSMRelTick(VIS_VSM_WIVSMTempo_posTick(this.CppObjPtr)); }
    }

    /// <summary>
    /// 親シーケンスの取得
    /// </summary>
    public WIVSMSequence? Sequence {
      get {
        nint obj = VIS_VSM_WIVSMTempo_sequence(this.CppObjPtr);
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
      // This uses a separate native entry from Sequence but yields the same wrapper type, and a
      // zero pointer maps to null.
      get {
        nint obj = VIS_VSM_WIVSMTempo_parent(this.CppObjPtr);
        if (obj != nint.Zero) {
          return new WIVSMSequence(obj, false);
        }
        return null;
      }
    }

    /// <summary>
    /// 一つ後
    /// </summary>
    public WIVSMTempo? Next {
      get {
        nint nextPtr = VIS_VSM_WIVSMTempo_next(this.CppObjPtr);
        // A zero pointer means there is no following tempo event, so null is returned before the
        // constructor can reject it.
        return nextPtr != nint.Zero ? new WIVSMTempo(nextPtr) : null;
      }
    }

    /// <summary>
    /// 1つ前
    /// </summary>
    public WIVSMTempo? Prev {
      get {
        nint prevPtr = VIS_VSM_WIVSMTempo_prev(this.CppObjPtr);
        return prevPtr != nint.Zero ? new WIVSMTempo(prevPtr) : null;
      }
    }

    /// <summary>
    /// テンポ値の取得と設定
    /// </summary>
    public int Value {
      // Each read asks the native side again; MinValue and MaxValue are not applied here in either
      // direction.
      get { return VIS_VSM_WIVSMTempo_value(this.CppObjPtr); }
      // The native success flag is discarded, so a rejected value raises nothing;
      // WIVSMTimeSig.Value, by contrast, throws.
      set { VIS_VSM_WIVSMTempo_setValue(this.CppObjPtr, value); }
    }

    /// <summary>
    /// 現状テンポイベントが選択されているかどうかの問い合わせ
    /// </summary>
    public bool IsSelected {
      get { return VIS_VSM_WIVSMTempo_isSelected(this.CppObjPtr); }
      // Selection is not held in managed state: the setter passes the flag to the native select
      // call, and the getter queries it again.
      set { VIS_VSM_WIVSMTempo_select(this.CppObjPtr, value); }
    }
    #endregion
  }
}
