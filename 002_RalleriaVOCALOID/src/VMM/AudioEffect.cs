/*
 * Wraps a native audio effect pointer and adds a lookup of the part that owns it, building a new
 * PartBase wrapper from the pointer the library returns.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class AudioEffect : Effect
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_AudioEffect_parent(nint effect);

    internal AudioEffect(nint pEffect) : base(pEffect)
    {
    }

    public AudioEffect(AudioEffect effect) : base(effect)
    {
    }

    public PartBase? Parent
    {
        get
        {
            var ptr = VIS_VMM_AudioEffect_parent(CppObjPtr);
            // A zero pointer means there is no owning part, so it is returned as null instead of
            // being wrapped.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            return new PartBase(ptr);
        }
    }
}
