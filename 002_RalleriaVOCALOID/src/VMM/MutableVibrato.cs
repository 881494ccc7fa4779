/*
 * Exposes the editing operations of a native vibrato in the manipulation area by calling into the
 * vmm library. Each member passes the native pointer kept by the base class as the first argument
 * and returns the native result unchanged, so a false from a setter means the library did not make
 * the change. Members that return related objects, the parent note and vibrato parameters, wrap a
 * non-zero pointer in a fresh managed wrapper and turn a zero pointer into null. The class
 * declares no fields, so all state lives on the native side.
 */
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VMM
{
  /// <summary>
  /// マニピュレーション領域のビブラート。
  /// </summary>
  public class MutableVibrato : VibratoBase
  {
    /// <summary>
    /// Every import here uses the C calling convention and limits the search for the vmm library to
    /// directories added to the process DLL search path, so the library must be reachable through
    /// one of those directories when the first call loads it.
    /// </summary>
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_MutableVibrato_parent(
      IntPtr mutableVibrato);

    /// <summary>
    /// The bool result is marshalled as a single byte rather than the four-byte default, matching a
    /// one-byte native bool.
    /// </summary>
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableVibrato_setType(
      IntPtr mutableVibrato,
      VMMVibratoType type);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableVibrato_setDuration(
      IntPtr mutableVibrato,
      int duration);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_MutableVibrato_parameter(
      IntPtr mutableVibrato,
      VMMVibratoParameterType type,
      UIntPtr index);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableVibrato_hasParameter(
      IntPtr mutableVibrato,
      VMMVibratoParameterType type,
      IntPtr mutableVibratoParameter);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_MutableVibrato_insertParameter(
      IntPtr mutableVibrato,
      VMMVibratoParameterType type,
      int pos,
      int value);


    /// <summary>
    /// コンストラクタ
    /// </summary>
    internal MutableVibrato(
      IntPtr pMutableVibrato)
      : base(
          pMutableVibrato)
    {
    }

    /// <summary>
    /// コピーコンストラクタ。
    /// </summary>
    /// <param name="mutableVibrato"></param>
    public MutableVibrato(
      MutableVibrato mutableVibrato)
      : base(
        mutableVibrato)
    {
    }

    /// <summary>
    /// 親ノート
    /// 所属していないならnull
    /// </summary>
    public MutableNote? Parent
    {
      get
      {
        var parent = VIS_VMM_MutableVibrato_parent(CppObjPtr);
        // A zero pointer means the vibrato belongs to no note, reported as null instead of
        // wrapping a null native object; each non-zero read builds a new MutableNote wrapper.
        if (parent != IntPtr.Zero)
        {
          return new MutableNote(parent);
        }
        return null;
      }
    }

    /// <summary>
    /// ビブラートタイプの設定。
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public bool SetType(
      VMMVibratoType type)
    {
      return VIS_VMM_MutableVibrato_setType(
          CppObjPtr,
          type);
    }

    /// <summary>
    /// デュレーションの長さの設定。
    /// </summary>
    /// <param name="durationTick"></param>
    /// <returns></returns>
    public bool SetDuration(
      VSMRelTick durationTick)
    {
      // The tick is converted with an explicit int cast because the native function takes a 32-bit
      // int.
      return VIS_VMM_MutableVibrato_setDuration(
          CppObjPtr,
          (int)durationTick.Value);
    }

    /// <summary>
    /// マニピュレーションビブラートパラメータ
    /// </summary>
    /// <param name="type"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public MutableVibratoParameter? GetParameter(
      VMMVibratoParameterType type,
      UInt64 index)
    {
      // The 64-bit index is cast to the pointer-sized UIntPtr the native call takes; whenever the
      // call yields zero, the caller gets null instead of a wrapper.
      var param = VIS_VMM_MutableVibrato_parameter(
          CppObjPtr,
          type,
          (UIntPtr)index);
      if (param != IntPtr.Zero)
      {
        return new MutableVibratoParameter(param);
      }
      return null;
    }

    /// <summary>
    /// Asks the library whether the given parameter's native object is held by this vibrato under
    /// the given parameter type, passing that object through its explicit IntPtr conversion.
    /// </summary>
    public bool HasParameter(
      VMMVibratoParameterType type,
      MutableVibratoParameter mutableVibratoParameter)
    {
      return VIS_VMM_MutableVibrato_hasParameter(
          CppObjPtr,
          type,
          (IntPtr)mutableVibratoParameter);
    }

    public MutableVibratoParameter? InsertParameter(
      VMMVibratoParameterType type,
      VSMRelTick insertTick,
      Int32 value)
    {
      // The insert tick is narrowed to int and the value passed as is; a non-zero result is
      // wrapped and returned, while zero comes back as null, so callers must check before using
      // the parameter.
      var parameter = VIS_VMM_MutableVibrato_insertParameter(
          CppObjPtr,
          type,
          (int)insertTick.Value,
          value);
      if (parameter != IntPtr.Zero)
      {
        return new MutableVibratoParameter(parameter);
      }
      return null;
    }
  }
}
