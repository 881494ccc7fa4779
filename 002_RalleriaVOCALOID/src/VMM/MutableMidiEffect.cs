/*
 * Wraps a changeable native MIDI effect and adds only a link to the MIDI part that holds it;
 * removal, parameters and moving come from MutableEffect.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MutableMidiEffect : MutableEffect
    {
        internal MutableMidiEffect(IntPtr pMutableMidiEffect) : base(pMutableMidiEffect) { }

        public MutableMidiEffect(MutableMidiEffect mutableMidiEffect) : base(mutableMidiEffect) { }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MutableMidiEffect_parent(IntPtr mutableMidiEffect);
        public MidiPart Parent
        {
            get
            {
                IntPtr ptr = VIS_VMM_MutableMidiEffect_parent(this.CppObjPtr);
                if (ptr != IntPtr.Zero)
                {
                    // A new MidiPart wrapper on each read, or null when no parent pointer comes
                    // back.
                    return new MidiPart(ptr);
                }
                return null;
            }
        }
    }

}
