using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

/// <summary>
/// Non-owning handle over a native clip: what every clip kind (system, user, mutable) shares.
/// </summary>
public class ClipBase
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_ClipBase_id(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_ClipBase_name(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_ClipBase_vendorName(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern VMMPartType VIS_VMM_ClipBase_partType(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern Key VIS_VMM_ClipBase_partKey(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_ClipBase_partTempo(nint clip);

    /// <summary>
    /// Null casts to a zero pointer so that an absent clip can be forwarded to native calls.
    /// </summary>
    public static explicit operator nint(ClipBase? obj) =>
        obj == null ? IntPtr.Zero : obj.CppObjPtr;

    protected nint CppObjPtr { get; set; } = IntPtr.Zero;

    internal ClipBase(nint pClip)
    {
        if (pClip == IntPtr.Zero)
        {
            throw new ArgumentException(@"アンマネージオブジェクトではない");
        }

        this.CppObjPtr = pClip;
    }

    protected ClipBase(ClipBase clip)
    {
        if (clip == null)
        {
            throw new ArgumentNullException(nameof(clip), @"オブジェクトがnull");
        }

        this.CppObjPtr = clip.CppObjPtr;
    }

    /// <summary>
    /// Native strings are read without being freed here; a null pointer becomes an empty string.
    /// </summary>
    public string ID => Marshal.PtrToStringUni(VIS_VMM_ClipBase_id(CppObjPtr)) ?? string.Empty;

    public string Name => Marshal.PtrToStringUni(VIS_VMM_ClipBase_name(CppObjPtr)) ?? string.Empty;

    public string VendorName => Marshal.PtrToStringUni(VIS_VMM_ClipBase_vendorName(CppObjPtr)) ?? string.Empty;

    public VMMPartType PartType => VIS_VMM_ClipBase_partType(CppObjPtr);

    public Key PartKey => VIS_VMM_ClipBase_partKey(CppObjPtr);

    public int PartTempo => VIS_VMM_ClipBase_partTempo(CppObjPtr);
}

/// <summary>
/// A clip stored in a clip file (system or user). Its part is read from the file on demand by
/// ReadPart; until then AudioPart and MidiPart are null.
/// </summary>
public class Clip : ClipBase
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern VMMClipType VIS_VMM_Clip_clipType(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_Clip_clipPath(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_Clip_filter(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_Clip_audioPart(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_Clip_midiPart(nint clip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_Clip_readPart(nint clip);

    internal Clip(nint pClip) : base(pClip)
    {
    }

    public Clip(Clip clip) : base(clip)
    {
    }

    public VMMClipType ClipType => VIS_VMM_Clip_clipType(CppObjPtr);

    public string ClipPath => Marshal.PtrToStringUni(VIS_VMM_Clip_clipPath(CppObjPtr)) ?? string.Empty;

    /// <summary>
    /// Each read builds a new wrapper; null when the clip has no filter.
    /// </summary>
    public Filter? Filter
    {
        get
        {
            nint ptr = VIS_VMM_Clip_filter(CppObjPtr);
            return ptr == IntPtr.Zero ? null : new Filter(ptr);
        }
    }

    /// <summary>
    /// Null until the part has been read, or when the clip holds a MIDI part.
    /// </summary>
    public AudioPart? AudioPart
    {
        get
        {
            nint ptr = VIS_VMM_Clip_audioPart(CppObjPtr);
            return ptr == IntPtr.Zero ? null : new AudioPart(ptr);
        }
    }

    /// <summary>
    /// Null until the part has been read, or when the clip holds an audio part.
    /// </summary>
    public MidiPart? MidiPart
    {
        get
        {
            nint ptr = VIS_VMM_Clip_midiPart(CppObjPtr);
            return ptr == IntPtr.Zero ? null : new MidiPart(ptr);
        }
    }

    /// <summary>
    /// Reads the part from the clip file; false when the file could not be read.
    /// </summary>
    public bool ReadPart()
        => VIS_VMM_Clip_readPart(CppObjPtr);
}
