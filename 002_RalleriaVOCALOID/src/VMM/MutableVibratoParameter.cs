/*
 * Wraps a native vibrato parameter of the manipulation area and forwards removal, moving and value
 * changes to the vmm library. Each call passes the base class's native pointer; the edit members
 * return the library's success flag unchanged, and Parent wraps a non-zero parent pointer in a new
 * MutableVibrato or returns null.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
  /// <summary>
  /// マニピュレーション領域のビブラートパラメータ
  /// </summary>
  public class MutableVibratoParameter : VibratoParameterBase
  {
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_MutableVibratoParameter_parent(
      IntPtr mutableVibratoParameter);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableVibratoParameter_remove(
      IntPtr mutableVibratoParameter);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableVibratoParameter_move(
      IntPtr mutableVibratoParameter,
      int pos);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableVibratoParameter_setValue(
      IntPtr mutableVibratoParameter,
      int value);


    /// <summary>
    /// コンストラクタ
    /// </summary>
    internal MutableVibratoParameter(
      IntPtr pMutableVibratoParameter)
      : base(
          pMutableVibratoParameter)
    {
    }

    /// <summary>
    /// コピーコンストラクタ
    /// </summary>
    /// <param name="mutableVibratoParameter"></param>
    public MutableVibratoParameter(
      MutableVibratoParameter mutableVibratoParameter)
      : base(
        mutableVibratoParameter)
    {
    }


    /// <summary>
    /// 親を取得。
    /// </summary>
    /// <returns>親が取得しない場合はnull</returns>
    public MutableVibrato? Parent
    {
      get
      {
        var parent = VIS_VMM_MutableVibratoParameter_parent(CppObjPtr);
        // Zero means the parameter is attached to no vibrato; each non-zero read builds a new
        // MutableVibrato around the same native object.
        if (parent != IntPtr.Zero)
        {
          return new MutableVibrato(parent);
        }
        return null;
      }
    }

    /// <summary>
    /// ビブラートパラメータを削除する
    /// </summary>
    public bool Remove
    {
      get
      {
        // The removal runs inside a property getter, so every read of Remove, including one made
        // by a debugger watch or tooltip evaluating the property, calls the native remove again
        // and returns its success flag.
        return VIS_VMM_MutableVibratoParameter_remove(CppObjPtr);
      }
    }

    /// <summary>
    /// ビブラートパラメータの先頭からの位置を変更する
    /// </summary>
    /// <returns>成功したらtrue;失敗したらfalse</returns>
    public bool Move(
      int pos)
    {
      // pos goes to the native call unchanged as the new offset from the start; no range check
      // happens here.
      return VIS_VMM_MutableVibratoParameter_move(CppObjPtr, pos);
    }

    /// <summary>
    /// ビブラートパラメータの値を変更する
    /// </summary>
    /// <param name="value"></param>
    /// <returns>成功したらtrue;失敗したらfalse</returns>
    public bool SetValue(
      int value)
    {
      // The value goes straight to the native call; a false result means the change was not
      // applied.
      return VIS_VMM_MutableVibratoParameter_setValue(CppObjPtr, value);
    }
  }
}
