/*
 * Wraps a native master-volume object, known only by its pointer, and exposes its place in the
 * native structure. Parent, Next and Prev each call into the vsm library with the held pointer and
 * wrap any nonzero result in a new managed object. Two wrappers of the same native object are
 * therefore distinct instances, which is why Equals and GetHashCode compare pointers rather than
 * references.
 */
using System.Runtime.InteropServices;
 
namespace Ralleria.VOCALOID.VSM {
  /// <summary>
  /// マスターボリュームのラッパークラス
  /// </summary>
  public class WIVSMMasterVolume : WIVSMVolume {
    // DLL エントリポイント宣言

    #region DLL Import
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMasterVolume_parent(nint cppobjptr);

    /// <summary>
    /// Each import is Cdecl and looks for the vsm library only in directories the process has added
    /// to the DLL search path, as DllImportSearchPath.UserDirectories specifies.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMasterVolume_next(nint cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMasterVolume_prev(nint cppobjptr);
    #endregion

    /// <summary>
    /// キャスト演算子のオバーロード
    /// </summary>
    /// <param name="obj">WIVSMMasterVolume オブジェクト</param>
    /// <returns>IntPtr</returns>
    public static explicit operator nint(WIVSMMasterVolume obj) {
      // A null wrapper becomes a zero pointer, so the cast never throws.
      return (obj is null) ? nint.Zero : obj.CppObjPtr;
    }

    /// <summary>
    /// Equals オーバーライド
    /// </summary>
    /// <param name="obj">オブジェクト</param>
    /// <returns>結果</returns>
    public override bool Equals(object? obj) {
      if (obj is null) {
        return false;
      }
      // The as cast gives null for any other type, including a plain WIVSMVolume over the same
      // pointer, so such a pair is never equal.
      WIVSMMasterVolume? other = obj as WIVSMMasterVolume;
      if (other is null) {
        return false;
      }
      return this.CppObjPtr == other.CppObjPtr;
    }

    /// <summary>
    /// Hashcode オーバーライド
    /// </summary>
    /// <returns>C++ のポインタ情報</returns>
    public override int GetHashCode() {
      // The pointer is narrowed to its low 32 bits, so two different pointers may share a hash,
      // but equal pointers always give equal hashes, which is what Equals requires.
      return (int)this.CppObjPtr.ToInt64();
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    internal WIVSMMasterVolume(nint pMasterVolume)
      : base(pMasterVolume) {
    }

    /// <summary>
    /// 親
    /// </summary>
    public WIVSMSequence? Parent {
      get {
        nint obj = VIS_VSM_WIVSMMasterVolume_parent(this.CppObjPtr);
        if (obj != nint.Zero) {
          return new WIVSMSequence(obj, false);
        }
        return null;
      }
    }

    /// <summary>
    /// 一つ後
    /// </summary>
    public WIVSMMasterVolume? Next {
      get {
        nint nextPtr = VIS_VSM_WIVSMMasterVolume_next(this.CppObjPtr);
        // A zero pointer marks the end of the chain and becomes null rather than a wrapper over
        // nothing.
        return nextPtr != nint.Zero ? new WIVSMMasterVolume(nextPtr) : null;
      }
    }

    /// <summary>
    /// 1つ前
    /// </summary>
    public WIVSMMasterVolume? Prev {
      get {
        nint prevPtr = VIS_VSM_WIVSMMasterVolume_prev(this.CppObjPtr);
        return prevPtr != nint.Zero ? new WIVSMMasterVolume(prevPtr) : null;
      }
    }
  }
}
