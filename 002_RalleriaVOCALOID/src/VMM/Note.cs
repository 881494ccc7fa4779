/*
 * Wraps a native note and adds navigation to objects tied to it: its parent MIDI part, its
 * vibrato, its singing skill and its attack or release consonant strength. Every member calls into
 * vmm with the pointer kept by NoteBase and wraps a non-zero result in a new managed object,
 * returning null for zero. Nothing is cached, so each read makes a fresh native call and a fresh
 * wrapper.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
  /// <summary>
  /// ノート
  /// </summary>
  public class Note : NoteBase
  {
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_Note_parent(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_Note_vibrato(
      IntPtr note);

    /// <summary>
    /// isAttack is marshalled as one byte to match a one-byte native bool parameter.
    /// </summary>
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_Note_dvqm(
      IntPtr note,
      [MarshalAs(UnmanagedType.U1)] bool isAttack);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_Note_singingSkill(
      IntPtr note);


    /// <summary>
    /// コンストラクタ
    /// </summary>
    internal Note(
      IntPtr pNote)
      : base(
          pNote)
    {
    }

    /// <summary>
    /// コピーコンストラクタ。
    /// </summary>
    /// <param name="note"></param>
    public Note(
      Note note)
      : base(
          note)
    {
    }

    /// <summary>
    /// 親の取得。
    /// </summary>
    /// <returns>NullもしくはMidiPart</returns>
    public MidiPart? Parent
    {
      get
      {
        var parent = VIS_VMM_Note_parent(
          CppObjPtr);
        // Checking for zero first returns null for a note that sits in no part, instead of
        // wrapping a null native object.
        if (parent != IntPtr.Zero)
        {
          return new MidiPart(parent);
        }
        return null;
      }
    }



    /// <summary>
    /// ビブラートを取得。
    /// </summary>
    public Vibrato? Vibrato
    {
      get
      {
        var vibrato = VIS_VMM_Note_vibrato(
          CppObjPtr);
        if (vibrato != IntPtr.Zero)
        {
          return new Vibrato(vibrato);
        }
        return null;
      }
    }

    public SingingSkill? SingingSkill
    {
      get
      {
        var singingSkill = VIS_VMM_Note_singingSkill(
            CppObjPtr);
        if (singingSkill != IntPtr.Zero)
        {
          return new SingingSkill(singingSkill);
        }
        return null;
      }
    }

    /// <summary>
    /// 子音強度を取得。
    /// </summary>
    /// <param name="isAttack">Attack確認の場合はtrue;Release確認の場合はfalse</param>
    /// <returns></returns>
    public Dvqm? Dvqm(
      bool isAttack)
    {
      // true asks for the attack side and false for the release side, so one note can yield two
      // different Dvqm objects, or null for a side the native call reports as zero.
      var param = VIS_VMM_Note_dvqm(
        CppObjPtr, isAttack);
      if (param != IntPtr.Zero)
      {
        return new Dvqm(param);
      }
      return null;
    }
  }
}
