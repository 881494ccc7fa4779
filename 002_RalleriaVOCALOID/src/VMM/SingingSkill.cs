/*
 * Wraps a native singing skill attached to a note and adds only navigation to that note on top of
 * SingingSkillBase.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
  /// <summary>
  /// 歌唱スキル。
  /// </summary>
  public class SingingSkill : SingingSkillBase
  {
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_SingingSkill_parent(
      IntPtr singingSkill);

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    internal SingingSkill(
      IntPtr pSingingSkill)
      : base(
          pSingingSkill)
    {
    }

    /// <summary>
    /// コピーコンストラクタ。
    /// </summary>
    /// <param name="singingSkill"></param>
    public SingingSkill(
      SingingSkill singingSkill)
      : base(
          singingSkill)
    {
    }

    /// <summary>
    /// 親の取得。
    /// </summary>
    /// <returns>NullもしくはNote</returns>
    public Note? Parent
    {
      get
      {
        var parent = VIS_VMM_SingingSkill_parent(
          CppObjPtr);
        // Zero means the skill belongs to no note; checking first matters because the Note
        // constructor, through NoteBase, throws ArgumentException on a zero pointer.
        if (parent != IntPtr.Zero)
        {
          return new Note(parent);
        }
        return null;
      }
    }
  }
}
