// <summary>
//   Provides mutable audio part interface for C# internal use.
// </summary>

#nullable enable

using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{

    /// <summary>
    /// Extends the audio part wrapper with editing calls into the vmm library: setting the WAV
    /// source path and the region, and looking up, checking and inserting audio effects. Each
    /// member forwards CppObjPtr to a single native function and keeps no state of its own. Calls
    /// that return native objects wrap a non-zero pointer in a new MutableClip or
    /// MutableAudioEffect on every call, and return null when the native side gives back a zero
    /// pointer. Setters pass through the native one-byte bool result unchanged.
    /// </summary>
    public class MutableAudioPart : AudioPartBase
    {
        #region (private) DllImport
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MutableAudioPart_parent(IntPtr mutableAudioPart);

        /// <summary>
        /// The path is marshalled as a null-terminated UTF-16 string, and the bool result is read
        /// as a single byte.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableAudioPart_setWavFilePath(IntPtr mutableAudioPart, [In, MarshalAs(UnmanagedType.LPWStr)] string path);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableAudioPart_setRegion(IntPtr mutableAudioPart, int begin, int end);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MutableAudioPart_audioEffect(IntPtr mutableAudioPart, UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableAudioPart_hasAudioEffect(IntPtr mutableAudioPart, IntPtr mutableAudioEffect);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MutableAudioPart_insertAudioEffect(IntPtr mutableAudioPart, UIntPtr index, [In, MarshalAs(UnmanagedType.LPWStr)] string effectID);
        #endregion

        #region (public) Constructor
        /// <summary>
        /// Takes a raw native pointer from other wrappers in this assembly and passes it unchanged
        /// to AudioPartBase.
        /// </summary>
        internal MutableAudioPart(IntPtr pMutableAudioPart) : base(pMutableAudioPart)
        {
            return;
        }

        public MutableAudioPart(MutableAudioPart mutableAudioPart) : base(mutableAudioPart)
        {
            return;
        }
        #endregion

        #region (public) Properties
        public MutableClip? Parent     // @property
        {
            get
            {
                IntPtr pMutableClip = VIS_VMM_MutableAudioPart_parent(this.CppObjPtr);
                // A new MutableClip wrapper is built on every read, so two reads give distinct
                // objects even when they refer to the same native clip.
                return pMutableClip != IntPtr.Zero ? new MutableClip(pMutableClip) : null;
            }
        }
        #endregion

        #region (public) Methods
        public bool SetWavFilePath(string path)     // @method
        {
            return VIS_VMM_MutableAudioPart_setWavFilePath(this.CppObjPtr, path);
        }

        public bool SetRegion(int begin, int end)     // @method
        {
            // begin and end reach the native side exactly as given; any check of their order or
            // range happens there, and its bool result is returned unchanged.
            return VIS_VMM_MutableAudioPart_setRegion(this.CppObjPtr, begin, end);
        }

        public MutableAudioEffect? GetAudioEffect(UInt64 index)     // @method
        {
            var ptr = VIS_VMM_MutableAudioPart_audioEffect(this.CppObjPtr, (UIntPtr)index);
            // A zero native pointer maps to null; otherwise each call returns a new wrapper around
            // the effect at that index.
            return (ptr != IntPtr.Zero) ? new MutableAudioEffect(ptr) : null;
        }

        public bool HasAudioEffect(MutableAudioEffect mutableAudioEffect)     // @method
        {
            // The effect is passed as the native pointer obtained through its explicit conversion
            // to IntPtr, so membership is decided on the native pointer rather than on the C#
            // wrapper object.
            return VIS_VMM_MutableAudioPart_hasAudioEffect(this.CppObjPtr, (IntPtr)mutableAudioEffect);
        }

        public MutableAudioEffect? InsertAudioEffect(UInt64 index, string effectID)     // @method
        {
            // effectID is marshalled as UTF-16, and a zero result from the native insert maps to
            // null, so the returned effect must be checked for null before use.
            var ptr = VIS_VMM_MutableAudioPart_insertAudioEffect(this.CppObjPtr, (UIntPtr)index, effectID);
            return (ptr != IntPtr.Zero) ? new MutableAudioEffect(ptr) : null;
        }
        #endregion
    }
}
