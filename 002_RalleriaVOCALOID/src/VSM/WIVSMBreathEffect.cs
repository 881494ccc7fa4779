/*
 * Managed view over a native breath effect. The primary constructor asks the native side for the
 * matching MIDI-effect handle and passes it to WIVSMMidiEffect, while keeping the breath handle
 * for breath-specific calls. Nothing is cached, so each getter reads the current native value.
 * Enums cross the boundary as int, and each setter returns the native one-byte success flag as
 * bool.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM;

public class WIVSMBreathEffect(IntPtr breathEffectHandle) 
    : WIVSMMidiEffect(VIS_VSM_WIVSMBreathEffect_midiEffectHandle(breathEffectHandle))
{
    /// <summary>
    /// Converts the breath handle to the MIDI-effect handle the base class works with; it runs
    /// before any field is set.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_WIVSMBreathEffect_midiEffectHandle(IntPtr breathEffectHandle);

    /// <summary>
    /// Current and default mode and type come back as int and are cast to the managed enums in the
    /// properties below.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMBreathEffect_breathMode(IntPtr breathEffectHandle);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMBreathEffect_defaultBreathMode(IntPtr breathEffectHandle);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMBreathEffect_setBreathMode(IntPtr breathEffectHandle, int breathMode);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMBreathEffect_breathType(IntPtr breathEffectHandle);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMBreathEffect_defaultBreathType(IntPtr breathEffectHandle);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMBreathEffect_setBreathType(IntPtr breathEffectHandle, int breathType);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMBreathEffect_exhalation(IntPtr breathEffectHandle);
    /// <summary>
    /// The exhalation setting is returned by value as a marshalled struct, not through a pointer.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMMidiEffectSetting VIS_VSM_WIVSMBreathEffect_exhalationSetting(IntPtr breathEffectHandle);
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMBreathEffect_setExhalation(IntPtr breathEffectHandle, int exhalation);

    /// <summary>
    /// Captured from the primary constructor parameter and kept separate from the base class's
    /// MIDI-effect handle.
    /// </summary>
    private IntPtr BreathEffectHandle { get; init; } = breathEffectHandle;

    /// <summary>
    /// Enum casts do not validate, so a native value that is not defined in VSMBreathMode still
    /// comes through as that number.
    /// </summary>
    public VSMBreathMode BreathMode => (VSMBreathMode)VIS_VSM_WIVSMBreathEffect_breathMode(BreathEffectHandle);
    public VSMBreathMode DefaultBreathMode => (VSMBreathMode)VIS_VSM_WIVSMBreathEffect_defaultBreathMode(BreathEffectHandle);
    public VSMBreathType BreathType => (VSMBreathType)VIS_VSM_WIVSMBreathEffect_breathType(BreathEffectHandle);
    public VSMBreathType DefaultBreathType => (VSMBreathType)VIS_VSM_WIVSMBreathEffect_defaultBreathType(BreathEffectHandle);
    public int Exhalation => VIS_VSM_WIVSMBreathEffect_exhalation(BreathEffectHandle);
    /// <summary>
    /// Each read fetches a fresh struct copy; changing that copy does not change the native effect.
    /// </summary>
    public VSMMidiEffectSetting ExhalationSetting => VIS_VSM_WIVSMBreathEffect_exhalationSetting(BreathEffectHandle);

    /// <summary>
    /// The mode is passed as its underlying int; the result is the native success flag.
    /// </summary>
    public bool SetBreathMode(VSMBreathMode mode)
    {
        return VIS_VSM_WIVSMBreathEffect_setBreathMode(BreathEffectHandle, (int)mode);
    }

    /// <summary>
    /// The value is passed through unchanged, with no range check on this side; false means the
    /// native call refused it.
    /// </summary>
    public bool SetExhalation(int exhalation)
    {
        return VIS_VSM_WIVSMBreathEffect_setExhalation(BreathEffectHandle, exhalation);
    }

    /// <summary>
    /// Same pattern as SetBreathMode: the enum is cast to int and the native flag is returned.
    /// </summary>
    public bool SetBreathType(VSMBreathType type)
    {
        return VIS_VSM_WIVSMBreathEffect_setBreathType(BreathEffectHandle, (int)type);
    }
}
