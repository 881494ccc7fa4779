/*
 * Wraps a changeable native audio effect and adds only a way to reach the part it belongs to;
 * everything else comes from MutableEffect.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MutableAudioEffect : MutableEffect
    {
        internal MutableAudioEffect(IntPtr pMutableAudioEffect) : base(pMutableAudioEffect) { }

        public MutableAudioEffect(MutableAudioEffect mutableAudioEffect) : base(mutableAudioEffect) { }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MutableAudioEffect_parent(IntPtr mutableAudioEffect);
        public PartBase Parent
        {
            get
            {
                IntPtr ptr = VIS_VMM_MutableAudioEffect_parent(this.CppObjPtr);
                if (ptr != IntPtr.Zero)
                {
                    // A fresh PartBase wrapper on each read; null when the native side returns no
                    // parent pointer.
                    return new PartBase(ptr);
                }
                return null;
            }
        }
    }

}
