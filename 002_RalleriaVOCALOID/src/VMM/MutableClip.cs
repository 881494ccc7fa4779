/*
 * Wraps a native clip object from the "vmm" library so it can be read and edited from C#, using
 * the pointer held by ClipBase as CppObjPtr. Each member passes that pointer to one native call.
 * Calls that return a pointer are turned into a new managed wrapper, or null when the native side
 * gives back a zero pointer. Destroy clears the pointer only when the native call succeeds, so
 * wrapper calls made afterwards pass a zero pointer.
 */
namespace Ralleria.VOCALOID.VMM;
using System;
using System.Runtime.InteropServices;

public class MutableClip : ClipBase
{
    /// <summary>
    /// Native bool results are marshalled as a single byte (U1) instead of the default four-byte
    /// BOOL, and the library is looked up only in user directories.
    /// </summary>
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VMM_MutableClip_destroy(IntPtr mutableClip);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VMM_MutableClip_setVendorName(IntPtr mutableClip, [In, MarshalAs(UnmanagedType.LPWStr)] string vendorName);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VMM_MutableClip_setPartKey(IntPtr mutableClip, Key partKey);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VMM_MutableClip_setPartTempo(IntPtr mutableClip, int tempo);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VMM_MutableClip_filter(IntPtr mutableClip);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VMM_MutableClip_createAudioPart(IntPtr mutableClip);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VMM_MutableClip_audioPart(IntPtr mutableClip);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VMM_MutableClip_hasAudioPart(IntPtr mutableClip, IntPtr mutableAudioPart);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VMM_MutableClip_createMidiAiPart(IntPtr mutableClip);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VMM_MutableClip_createMidiPart(IntPtr mutableClip);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VMM_MutableClip_midiPart(IntPtr mutableClip);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VMM_MutableClip_hasMidiPart(IntPtr mutableClip, IntPtr mutableMidiPart);

    /// <summary>
    /// The name goes across as a UTF-16 LPWStr and prettify as a single byte; the native side fills
    /// error through the out parameter.
    /// </summary>
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VMM_MutableClip_save(IntPtr mutableClip, [In, MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.U1)] bool prettify, out VMMError error);


    /// <summary>
    /// Adopts a pointer the native library has already produced, such as one returned by another
    /// native call.
    /// </summary>
    internal MutableClip(IntPtr pMutableClip) : base(pMutableClip)
    {
    }

    /// <summary>
    /// Passes the other wrapper straight to ClipBase, which decides what gets shared with the
    /// source clip.
    /// </summary>
    public MutableClip(MutableClip mutableClip) : base(mutableClip) { }

    /// <summary>
    /// Every read makes a fresh native call and builds a new MutableFilter, so two reads return two
    /// separate wrapper objects.
    /// </summary>
    public MutableFilter? Filter
    {
        get
        {
            IntPtr pFilter = VIS_VMM_MutableClip_filter(this.CppObjPtr);
            
            if (pFilter != IntPtr.Zero)
            {
                return new MutableFilter(pFilter);
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// This is a property, yet every read calls VIS_VMM_MutableClip_createAudioPart again. Reading
    /// it twice, for example from a debugger watch, makes two native calls.
    /// </summary>
    public MutableAudioPart? CreateAudioPart
    {
        get
        {
            IntPtr pMutableAudioPart = VIS_VMM_MutableClip_createAudioPart(this.CppObjPtr);

            if (pMutableAudioPart != IntPtr.Zero)
            {
                return new MutableAudioPart(pMutableAudioPart);
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Unlike CreateAudioPart, this only fetches the part; it returns null when the native side
    /// reports a zero pointer.
    /// </summary>
    public MutableAudioPart? AudioPart
    {
        get
        {
            IntPtr pMutableAudioPart = VIS_VMM_MutableClip_audioPart(this.CppObjPtr);

            if (pMutableAudioPart != IntPtr.Zero)
            {
                return new MutableAudioPart(pMutableAudioPart);
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Has the same per-read behaviour as CreateAudioPart, but calls the MidiAi create function and
    /// wraps the result in MutableMidiPart.
    /// </summary>
    public MutableMidiPart? CreateMidiAiPart
    {
        get
        {
            IntPtr pMutableMidiPart = VIS_VMM_MutableClip_createMidiAiPart(this.CppObjPtr);

            if (pMutableMidiPart != IntPtr.Zero)
            {
                return new MutableMidiPart(pMutableMidiPart);
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Each read calls VIS_VMM_MutableClip_createMidiPart once.
    /// </summary>
    public MutableMidiPart? CreateMidiPart
    {
        get
        {
            IntPtr pMutableMidiPart = VIS_VMM_MutableClip_createMidiPart(this.CppObjPtr);

            if (pMutableMidiPart != IntPtr.Zero)
            {
                return new MutableMidiPart(pMutableMidiPart);
            }
            else
            {
                return null;
            }
        }
    }

    public MutableMidiPart? MidiPart
    {
        get
        {
            IntPtr pMutableMidiPart = VIS_VMM_MutableClip_midiPart(this.CppObjPtr);

            if (pMutableMidiPart != IntPtr.Zero)
            {
                return new MutableMidiPart(pMutableMidiPart);
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// If the native destroy returns false, CppObjPtr is kept as it was. The pointer is zeroed only
    /// after a reported success.
    /// </summary>
    public bool Destroy()
    {
        if (VIS_VMM_MutableClip_destroy(CppObjPtr))
        {
            this.CppObjPtr = IntPtr.Zero;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The new modifier hides a ClipBase member with the same name, so a call made through a
    /// ClipBase reference does not reach this version. The explicit IntPtr cast depends on a
    /// conversion operator defined on MutableAudioPart.
    /// </summary>
    public new bool HasAudioPart(MutableAudioPart mutableAudioPart)
    {
        bool result = VIS_VMM_MutableClip_hasAudioPart(this.CppObjPtr, (IntPtr)mutableAudioPart);

        return result;
    }

    /// <summary>
    /// Hides the ClipBase member in the same way as HasAudioPart, and converts the part with an
    /// explicit IntPtr cast.
    /// </summary>
    public new bool HasMidiPart(MutableMidiPart mutableMidiPart)
    {
        bool result = VIS_VMM_MutableClip_hasMidiPart(this.CppObjPtr, (IntPtr)mutableMidiPart);

        return result;
    }

    /// <summary>
    /// The out parameter error is assigned whether or not saving succeeds. The method returns null
    /// when the native result is a zero pointer, and the caller should then read error.
    /// </summary>
    public UserClip? Save(string name, bool prettify, out VMMError error)
    {

        IntPtr pUserClip = VIS_VMM_MutableClip_save(this.CppObjPtr, name, prettify, out error);

        if (pUserClip != IntPtr.Zero)
        {
            return new UserClip(pUserClip);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Key is passed by value in the layout the native function expects; the native bool result is
    /// returned unchanged.
    /// </summary>
    public bool SetPartKey(Key partKey)
    {
        bool result = VIS_VMM_MutableClip_setPartKey(this.CppObjPtr, partKey);

        return result;
    }

    /// <summary>
    /// The tempo is sent as a raw int with no range check at this level, so any validation happens
    /// on the native side and shows up only as a false result.
    /// </summary>
    public bool SetPartTempo(int tempo)
    {
        bool result = VIS_VMM_MutableClip_setPartTempo(this.CppObjPtr, tempo);

        return result;
    }
}
