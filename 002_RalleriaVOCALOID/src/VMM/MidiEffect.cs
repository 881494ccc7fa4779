using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

/// <summary>
/// MIDI effects belong to a MidiPart instead of the generic part type.
/// </summary>
public class MidiEffect : Effect
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_MidiEffect_parent(nint effect);

    internal MidiEffect(nint pEffect) : base(pEffect)
    {
    }

    public MidiEffect(MidiEffect effect) : base(effect)
    {
    }

    /// <summary>
    /// Each read builds a new MidiPart wrapper, and a zero pointer gives null.
    /// </summary>
    public MidiPart? Parent
    {
        get
        {
            var ptr = VIS_VMM_MidiEffect_parent(CppObjPtr);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            return new MidiPart(ptr);
        }
    }
}
