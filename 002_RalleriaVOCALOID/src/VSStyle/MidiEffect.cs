/*
 * Wraps a native MIDI effect pointer and moves along the MIDI effect chain. Next and Prev call the
 * vsstyle exports for the adjacent effect. A non-zero result is wrapped in a new MidiEffect, and
 * null is returned at either end. Parameters, type, id and parent come from Effect.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    public class MidiEffect : Effect
    {
        #region DLLImports

        /// <returns>VSStyleMidiEffect*</returns>
        /// <remarks>VSStyleMidiEffect* を渡す</remarks>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MidiEffect_next(IntPtr midiEffectHandle);

        /// <returns>VSStyleMidiEffect*</returns>
        /// <remarks>VSStyleMidiEffect* を渡す</remarks>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MidiEffect_prev(IntPtr midiEffectHandle);

        #endregion

        #region プロパティ

        /// <summary>
        /// Zero is tested before wrapping because the base constructor throws on a zero pointer.
        /// Each read returns a separate wrapper object.
        /// </summary>
        public MidiEffect? Next
        {
            get
            {
                var nextPtr = MidiEffect_next(CppObjPtr);
                if (nextPtr != IntPtr.Zero)
                {
                    return new MidiEffect(nextPtr);
                }
                else
                {
                    return null;
                }
            }
        }

        public MidiEffect? Prev
        {
            get
            {
                var prevPtr = MidiEffect_prev(CppObjPtr);
                if (prevPtr != IntPtr.Zero)
                {
                    return new MidiEffect(prevPtr);
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        #region public:

        /// <summary>
        /// Used for pointers returned by the native library, for example from Next and Prev.
        /// </summary>
        internal MidiEffect(IntPtr pMidiEffect) : base(pMidiEffect) { }

        /// <summary>
        /// Shares the source's pointer, so both wrappers address one native effect. A null argument
        /// throws ArgumentNullException.
        /// </summary>
        public MidiEffect(MidiEffect midiEffect) : base(midiEffect) { }

        #endregion

    }
}
