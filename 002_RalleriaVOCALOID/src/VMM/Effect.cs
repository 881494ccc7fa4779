/*
 * Adds parameter access to the common effect wrapper: fetching a parameter by index, and asking
 * the library whether a parameter belongs to this effect.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class Effect : EffectBase
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_Effect_parameter(nint effect, nuint index);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_Effect_hasParameter(nint effect, nint effectParameter);

    internal Effect(nint pEffect) : base(pEffect)
    {
    }

    public Effect(Effect effect) : base(effect)
    {
    }

    public EffectParameter? GetParameter(UInt64 index)
    {
        // The index is cast to the native size type before the call. A zero result is returned as
        // null because EffectParameter rejects a zero pointer.
        var ptr = VIS_VMM_Effect_parameter(CppObjPtr, (nuint)index);
        if (ptr == IntPtr.Zero)
        {
            return null;
        }
        return new EffectParameter(ptr);
    }

    /// <summary>
    /// A null parameter is passed as IntPtr.Zero through EffectParameterBase's explicit conversion
    /// rather than throwing.
    /// </summary>
    public bool HasParameter(EffectParameter parameter)
        => VIS_VMM_Effect_hasParameter(CppObjPtr, (nint)(EffectParameterBase)parameter);
}
