/*
 * Holds a native effect parameter pointer and reads its name, type and value through the vmm
 * library. The value can be read as an int, a float or a string. Each getter asks the library on
 * its own, and nothing here checks Type before a read.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class EffectParameterBase
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_EffectParameterBase_name(nint effect);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern VMMEffectParameterType VIS_VMM_EffectParameterBase_type(nint effect);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_EffectParameterBase_valueInt32(nint effect, out int value);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_EffectParameterBase_valueFloat(nint effect, out float value);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_EffectParameterBase_valueString(nint effect);

    public static explicit operator nint(EffectParameterBase? obj) =>
        obj == null ? IntPtr.Zero : obj.CppObjPtr;

    /// <summary>
    /// Set once by a constructor and non-zero from then on. The copy constructor shares the same
    /// native parameter.
    /// </summary>
    protected nint CppObjPtr { get; set; } = IntPtr.Zero;

    internal EffectParameterBase(nint pEffectParameter)
    {
        if (pEffectParameter == IntPtr.Zero)
        {
            throw new ArgumentException(@"アンマネージオブジェクトではない");
        }

        this.CppObjPtr = pEffectParameter;
    }

    protected EffectParameterBase(EffectParameterBase effectParameter)
    {
        if (effectParameter == null)
        {
            throw new ArgumentNullException(nameof(effectParameter), @"オブジェクトがnull");
        }

        this.CppObjPtr = effectParameter.CppObjPtr;
    }

    /// <summary>
    /// The name comes from the library as UTF-16 text. A zero pointer comes back from
    /// PtrToStringUni as null and is replaced by an empty string.
    /// </summary>
    public string Name => Marshal.PtrToStringUni(VIS_VMM_EffectParameterBase_name(CppObjPtr)) ?? string.Empty;

    public VMMEffectParameterType Type => VIS_VMM_EffectParameterBase_type(CppObjPtr);
    
    public int ValueInt
    {
        get
        {
            // When the library reports failure, the getter returns 0, so a failed read and a
            // stored zero look the same to the caller.
            if (!VIS_VMM_EffectParameterBase_valueInt32(CppObjPtr, out var ret))
            {
                return 0;
            }

            return ret;
        }
    }

    public float ValueFloat
    {
        get
        {
            // Follows the same rule as ValueInt: a failed read gives 0.0f.
            if (!VIS_VMM_EffectParameterBase_valueFloat(CppObjPtr, out var ret))
            {
                return 0.0f;
            }

            return ret;
        }
    }

    /// <summary>
    /// As with Name, a zero result becomes an empty string, so an empty value and a failed read
    /// cannot be told apart.
    /// </summary>
    public string ValueString => Marshal.PtrToStringUni(VIS_VMM_EffectParameterBase_valueString(CppObjPtr)) ?? string.Empty;
}
