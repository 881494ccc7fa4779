/*
 * Wraps a native effect parameter and adds a lookup of the effect that owns it.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class EffectParameter : EffectParameterBase
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_EffectParameter_parent(nint effect);

    internal EffectParameter(nint pEffectParameter) : base(pEffectParameter)
    {
    }

    public EffectParameter(EffectParameter effectParameter) : base(effectParameter)
    {
    }

    public Effect? Parent
    {
        get
        {
            var ptr = VIS_VMM_EffectParameter_parent(CppObjPtr);
            // A missing owner is returned as null. Each call builds a new Effect, and Effect keeps
            // reference equality, so two results are never equal under ==.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            return new Effect(ptr);
        }
    }
}
