/*
 * Managed view over a native audio-effect handle. The base WIVSMEffect is built from a generic
 * effect handle that the native side derives from the audio-effect handle. Equality and hashing
 * use only the audio-effect handle, because Next and Prev allocate a new wrapper on every access.
 * Two wrappers for the same native effect are therefore equal by Equals but not by reference.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM;

public class WIVSMAudioEffect : WIVSMEffect
{
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMAudioEffect_effectHandle(IntPtr audioEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMResult VIS_VSM_WIVSMAudioEffect_lastError(IntPtr audioEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMAudioEffect_id(IntPtr audioEffectHandle);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern UIntPtr VIS_VSM_WIVSMAudioEffect_numValue(IntPtr audioEffectHandle);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMAudioEffect_valueByIndex(IntPtr audioEffectHandle, UIntPtr size_t_index);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMAudioEffect_valueByName(IntPtr audioEffectHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string name);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMAudioEffect_addValueInt(IntPtr audioEffectHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string name, int value);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMAudioEffect_addValueFloat(IntPtr audioEffectHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string name, float value);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMAudioEffect_addValueString(IntPtr audioEffectHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string name, [In][MarshalAs(UnmanagedType.LPWStr)] string value);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMAudioEffect_removeValue(IntPtr audioEffectHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string name);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMAudioEffect_next(IntPtr audioEffectHandle);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMAudioEffect_prev(IntPtr audioEffectHandle);

    /// <summary>
    /// The identity used by Equals and GetHashCode; init means it cannot change after construction.
    /// </summary>
    public IntPtr AudioEffectHandle { get; init; }

    /// <summary>
    /// Any WIVSMAudioEffect, including a derived instance, with the same handle compares equal;
    /// null or any other type gives false.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (obj is not WIVSMAudioEffect other)
        {
            return false;
        }

        return AudioEffectHandle == other.AudioEffectHandle;
    }

    /// <summary>
    /// Truncates the 64-bit handle to int; equal handles still give equal hashes, as dictionaries
    /// need.
    /// </summary>
    public override int GetHashCode()
    {
        return (int)AudioEffectHandle.ToInt64();
    }

    /// <summary>
    /// The base constructor runs first, so the native effect-handle lookup happens before
    /// AudioEffectHandle is assigned; construction is internal, so wrappers come from code in this
    /// assembly.
    /// </summary>
    internal WIVSMAudioEffect(IntPtr audioEffectHandle) 
        : base(VIS_VSM_WIVSMAudioEffect_effectHandle(audioEffectHandle))
    {
        AudioEffectHandle = audioEffectHandle;
    }

    /// <summary>
    /// Each read makes a native call and a fresh wrapper, returning null at the end of the
    /// sequence, so walk it with a loop until null and compare with Equals.
    /// </summary>
    public WIVSMAudioEffect? Next
    {
        get
        {
            var next = VIS_VSM_WIVSMAudioEffect_next(AudioEffectHandle);
            return next != IntPtr.Zero ? new WIVSMAudioEffect(next) : null;
        }
    }

    /// <summary>
    /// Mirrors Next in the other direction, returning null before the first effect.
    /// </summary>
    public WIVSMAudioEffect? Prev
    {
        get
        {
            var prev = VIS_VSM_WIVSMAudioEffect_prev(AudioEffectHandle);
            return prev != IntPtr.Zero ? new WIVSMAudioEffect(prev) : null;
        }
    }

    /// <summary>
    /// True only when this effect's parent has its own parent, and that grandparent is a
    /// WIVSMMidiPart equal to the given part; a missing parent at either level yields false.
    /// </summary>
    public bool IsChildOfMidiPart(WIVSMMidiPart midiPart)
    {
        return Parent?.Parent is WIVSMMidiPart parentMidiPart && parentMidiPart.Equals(midiPart);
    }
}
