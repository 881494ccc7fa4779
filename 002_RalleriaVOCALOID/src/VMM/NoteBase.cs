/*
 * Base wrapper for a native note: it holds the note's native pointer and reads every property
 * through its own vmm import, so each getter is a live native call with no caching. Constructors
 * take either a raw pointer, which must be non-zero, or another wrapper whose pointer is copied,
 * leaving both wrappers on the same native note; this class does no cleanup of that object. Int,
 * float and bool properties return the native value directly, string properties decode a UTF-16
 * pointer, and direct pitch points are read by count and index, one at a time or lazily through
 * DirectPitches.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
  /// <summary>
  /// 音符ベースクラス
  /// </summary>
  public class NoteBase
  {
    /// <summary>
    /// All imports below use the C calling convention and look for vmm only in directories added to
    /// the process DLL search path; bool results are marshalled as one byte instead of the
    /// four-byte default.
    /// </summary>
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_NoteBase_isMutable(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_NoteBase_lyric(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern IntPtr VIS_VMM_NoteBase_phoneme(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_langID(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_NoteBase_isProtected(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_NoteBase_isAiVibratoEnabled(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_pos(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_duration(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_number(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_velocity(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_accent(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_bendDepth(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_bendLength(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_decay(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_NoteBase_fallPort(
      IntPtr note);
    
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_NoteBase_risePort(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_NoteBase_opening(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_pitchFine(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_pitchDriftStart(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_pitchDriftEnd(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_pitchScalingCenter(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_pitchScalingOrigin(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_pitchTransitionStart(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_pitchTransitionEnd(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_amplitudeWhole(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_amplitudeStart(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_amplitudeEnd(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_vibratoLeadingDepth(
      IntPtr note);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern float VIS_VMM_NoteBase_vibratoFollowingDepth(
      IntPtr note);

    /// <summary>
    /// The count is pointer-sized, so its width follows the process bitness; NumDirectPitches
    /// widens it to 64 bits.
    /// </summary>
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern UIntPtr VIS_VMM_NoteBase_numDirectPitches(
      IntPtr cppobjptr);

    /// <summary>
    /// The bool return is marshalled as a one-byte value, like the other bool imports in this file.
    /// </summary>
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_NoteBase_directPitchData(
      IntPtr cppobjptr,
      UIntPtr index,
      out VMMDirectPitchData pitchData);


    /// <summary>
    /// IntPtrへの明示的キャスト
    /// </summary>
    public static explicit operator IntPtr(
      NoteBase obj)
    {
      // A null wrapper converts to a zero pointer rather than throwing, so callers can pass an
      // absent note straight to a native parameter.
      if (obj != null)
      {
        return obj.CppObjPtr;
      }
      else
      {
        return IntPtr.Zero;
      }
    }

    /// <summary>
    /// C++オブジェクトポインタ
    /// </summary>
    protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;


    /// <summary>
    /// コンストラクタ
    /// </summary>
    internal NoteBase(
      IntPtr pNote)
    {
      // Rejecting zero up front means every instance holds a non-zero pointer; code that gets a
      // possibly-zero pointer from native calls must check before constructing, as the Parent
      // getters do.
      if (pNote == IntPtr.Zero)
      {
        throw new ArgumentException("アンマネージオブジェクトではない");
      }
      CppObjPtr = pNote;
    }

    /// <summary>
    /// コピーコンストラクタ。
    /// </summary>
    /// <param name="note"></param>
    protected NoteBase(
      NoteBase note)
    {
      // A null source throws ArgumentNullException naming the note parameter.
      if (note == null)
      {
        throw new ArgumentNullException(
          paramName: nameof(note), message: "オブジェクトがnull");
      }
      // Only the pointer is copied, so the new wrapper and the source share the same native note.
      CppObjPtr = note.CppObjPtr;
    }

    /// <summary>
    /// 編集、プロパティの設定可能かどうか。
    /// <see cref="MutableNote"/>と<see cref="ConstNote"/>で
    /// 値が変わります。
    /// </summary>
    public bool IsMutable
    {
      get
      {
        return VIS_VMM_NoteBase_isMutable(CppObjPtr);
      }
    }

    /// <summary>
    /// 歌詞
    /// </summary>
    public string Lyric
    {
      get
      {
        // PtrToStringUni copies the null-terminated UTF-16 text at the returned pointer into a
        // managed string and gives null for a zero pointer, which is mapped to an empty string so
        // Lyric never returns null.
        var ptrRes = VIS_VMM_NoteBase_lyric(CppObjPtr);
        var str = Marshal.PtrToStringUni(ptrRes);
        return (str ?? string.Empty);
      }
    }

    /// <summary>
    /// フォネーム
    /// </summary>
    public string Phoneme
    {
      get
      {
        var ptr = VIS_VMM_NoteBase_phoneme(CppObjPtr);
        // Same decoding as Lyric: a zero pointer from native code gives an empty string instead of
        // null.
        return Marshal.PtrToStringUni(ptr) ?? string.Empty;
      }
    }

    /// <summary>
    /// ISO639に基づく言語IDを返す。
    /// </summary>
    public int LangID
    {
      get
      {
        return VIS_VMM_NoteBase_langID(CppObjPtr);
      }
    }

    /// <summary>
    /// ユーザーの編集を保護するかどうか
    /// </summary>
    public bool IsProtected
    {
      get
      {
        return VIS_VMM_NoteBase_isProtected(CppObjPtr);
      }
    }

    /// <summary>
    /// AIビブラートがオンかどうか
    /// </summary>
    public bool IsAiVibratoEnabled
    {
      get
      {
        return VIS_VMM_NoteBase_isAiVibratoEnabled(CppObjPtr);
      }
    }

    /// <summary>
    /// ノートの開始位置
    /// </summary>
    public int Position
    {
      get
      {
        // Position, Duration and the other int getters pass the native int through with no range
        // check or unit conversion.
        return VIS_VMM_NoteBase_pos(CppObjPtr);
      }
    }

    /// <summary>
    /// ノートの長さ
    /// </summary>
    public int Duration
    {
      get
      {
        var duration = VIS_VMM_NoteBase_duration(CppObjPtr);

        return duration;
      }
    }

    /// <summary>
    /// ノートの音程値 0 - 127
    /// </summary>
    public int Number
    {
      get
      {
        // The 0 to 127 range in the summary is not enforced in this getter.
        return VIS_VMM_NoteBase_number(CppObjPtr);
      }
    }

    /// <summary>
    /// ノートの速さ 0 - 127
    /// </summary>
    public int Velocity
    {
      get
      {
        return VIS_VMM_NoteBase_velocity(CppObjPtr);
      }
    }

    /// <summary>
    /// アクセント
    /// </summary>
    public int Accent
    {
      get
      {
        return VIS_VMM_NoteBase_accent(CppObjPtr);
      }
    }

    /// <summary>
    /// ベンド深さ
    /// </summary>
    public int BendDepth
    {
      get
      {
        return VIS_VMM_NoteBase_bendDepth(CppObjPtr);
      }
    }

    /// <summary>
    /// ベンドの長さ
    /// </summary>
    public int BendLength
    {
      get
      {
        return VIS_VMM_NoteBase_bendLength(CppObjPtr);
      }
    }

    /// <summary>
    /// ディケイ
    /// </summary>
    public int Decay
    {
      get
      {
        return VIS_VMM_NoteBase_decay(CppObjPtr);
      }
    }

    /// <summary>
    /// フォールポートがオンかどうか
    /// </summary>
    public bool IsFallPort
    {
      get
      {
        return VIS_VMM_NoteBase_fallPort(CppObjPtr);
      }
    }

    /// <summary>
    /// ライズポートがオンかどうか
    /// </summary>
    public bool IsRisePort
    {
      get
      {
        return VIS_VMM_NoteBase_risePort(CppObjPtr);
      }
    }

    /// <summary>
    /// オープニング
    /// </summary>
    public int Opening
    {
      get
      {
        return VIS_VMM_NoteBase_opening(CppObjPtr);
      }
    }

    /// <summary>
    /// ピッチファイン
    /// </summary>
    public float PitchFine
    {
      get
      {
        // The float getters return the native single-precision value as is; no scaling or rounding
        // happens in managed code.
        return VIS_VMM_NoteBase_pitchFine(CppObjPtr);
      }
    }

    /// <summary>
    /// ピッチドリフトスタート
    /// </summary>
    public float PitchDriftStart
    {
      get
      {
        return VIS_VMM_NoteBase_pitchDriftStart(CppObjPtr);
      }
    }

    /// <summary>
    /// ピッチドリフトエンド
    /// </summary>
    public float PitchDriftEnd
    {
      get
      {
        return VIS_VMM_NoteBase_pitchDriftEnd(CppObjPtr);
      }
    }

    /// <summary>
    /// ピッチスケーリングセンター
    /// </summary>
    public float PitchScalingCenter
    {
      get
      {
        return VIS_VMM_NoteBase_pitchScalingCenter(CppObjPtr);
      }
    }

    /// <summary>
    /// ピッチスケーリングオリジン
    /// </summary>
    public float PitchScalingOrigin
    {
      get
      {
        return VIS_VMM_NoteBase_pitchScalingOrigin(CppObjPtr);
      }
    }

    /// <summary>
    /// ピッチトランジションスタート
    /// </summary>
    public float PitchTransitionStart
    {
      get
      {
        return VIS_VMM_NoteBase_pitchTransitionStart(CppObjPtr);
      }
    }

    /// <summary>
    /// ピッチトランジションエンド
    /// </summary>
    public float PitchTransitionEnd
    {
      get
      {
        return VIS_VMM_NoteBase_pitchTransitionEnd(CppObjPtr);
      }
    }

    /// <summary>
    /// 音量全体
    /// </summary>
    public float AmplitudeWhole
    {
      get
      {
        return VIS_VMM_NoteBase_amplitudeWhole(CppObjPtr);
      }
    }

    /// <summary>
    /// 音量スタート
    /// </summary>
    public float AmplitudeStart
    {
      get
      {
        return VIS_VMM_NoteBase_amplitudeStart(CppObjPtr);
      }
    }

    /// <summary>
    /// 音量エンド
    /// </summary>
    public float AmplitudeEnd
    {
      get
      {
        return VIS_VMM_NoteBase_amplitudeEnd(CppObjPtr);
      }
    }

    /// <summary>
    /// ビブラート先行ビブラートディプス
    /// </summary>
    public float VibratoLeadingDepth
    {
      get
      {
        return VIS_VMM_NoteBase_vibratoLeadingDepth(CppObjPtr);
      }
    }

    /// <summary>
    /// ビブラートフォローイングビブラートディプス
    /// </summary>
    public float VibratoFollowingDepth
    {
      get
      {
        return VIS_VMM_NoteBase_vibratoFollowingDepth(CppObjPtr);
      }
    }

    /// <summary>
    /// ダイレクトピッチ数
    /// </summary>
    public UInt64 NumDirectPitches
    {
      get
      {
        var num =  VIS_VMM_NoteBase_numDirectPitches(CppObjPtr);
        // In a 32-bit process the UIntPtr holds 32 bits, so it is taken as UInt32 and widened; in
        // a 64-bit process it converts to UInt64 directly. Both give the same count, for example a
        // native count of 12 yields 12 in either branch.
        if (UIntPtr.Size == 4)
        {
          return (UInt64)(UInt32)num;
        }
        return (UInt64)num;
      }
    }

    /// <summary>
    /// ダイレクトピッチデータ
    /// </summary>
    public VMMDirectPitchData? DirectPitchData(
      UInt64 index)
    {
      // The native call fills pitchData through the out parameter and returns a success flag; on
      // false the filled value is ignored and null is returned.
      if (VIS_VMM_NoteBase_directPitchData(
          CppObjPtr, (UIntPtr)index, out VMMDirectPitchData pitchData))
      {
        return pitchData;
      }
      return null;
    }

    public IEnumerable<VMMDirectPitchData> DirectPitches
    {
      get
      {
        // Nothing runs until the sequence is enumerated, and NumDirectPitches is re-read with a
        // native call on every loop test, so each enumeration makes its own round of native calls.
        for (UInt64 i = 0; i < NumDirectPitches; ++i)
        {
          var pitchData = DirectPitchData(index: i);
          // Indices whose fetch fails are skipped rather than ending the loop: with a count of 3
          // and a failure at index 1, the sequence yields the points at 0 and 2.
          if (pitchData != null)
          {
            // The cast unwraps the nullable value, which the check above has shown to be present.
            yield return (VMMDirectPitchData)pitchData;
          }
        }
      }
    }
  }
}
