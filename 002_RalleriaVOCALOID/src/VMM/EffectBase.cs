/*
 * Holds a native effect pointer and reads the effect's ID, type and parameter count from it
 * through the vmm library. The copy constructor shares the same native object instead of
 * duplicating it, and nothing in this class frees it.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class EffectBase
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_EffectBase_id(nint effect);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern VMMEffectType VIS_VMM_EffectBase_type(nint effect);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_EffectBase_numParameters(nint effect, out nuint numParameters);

    /// <summary>
    /// Null maps to IntPtr.Zero, so an optional wrapper can be passed straight to a native call.
    /// </summary>
    public static explicit operator nint(EffectBase? obj) =>
        obj == null ? IntPtr.Zero : obj.CppObjPtr;

    protected nint CppObjPtr { get; set; } = IntPtr.Zero;

    internal EffectBase(nint pEffect)
    {
        if (pEffect == IntPtr.Zero)
        {
            throw new ArgumentException(@"アンマネージオブジェクトではない");
        }

        this.CppObjPtr = pEffect;
    }

    protected EffectBase(EffectBase effect)
    {
        if (effect == null)
        {
            throw new ArgumentNullException(nameof(effect), @"オブジェクトがnull");
        }

        this.CppObjPtr = effect.CppObjPtr;
    }

    /// <summary>
    /// The ID is read as a UTF-16 string. PtrToStringUni returns null for a zero pointer, and that
    /// null becomes an empty string.
    /// </summary>
    public string ID => Marshal.PtrToStringUni(VIS_VMM_EffectBase_id(CppObjPtr)) ?? string.Empty;

    public VMMEffectType Type => VIS_VMM_EffectBase_type(CppObjPtr);

    public UInt64 NumParameters
    {
        get
        {
            // A failed query reports 0, the same as an effect with no parameters. Both branches
            // widen the native-sized count to UInt64.
            if (!VIS_VMM_EffectBase_numParameters(CppObjPtr, out var ret))
            {
                return 0;
            }
            if (UIntPtr.Size == 4)
            {
                return ret.ToUInt32();
            }
            return ret.ToUInt64();

        }
    }
}
