/*
 * Wraps a native audio effect pointer and moves along the effect chain in both directions. Next
 * and Prev ask the vsstyle library for the adjacent effect. A non-zero result is wrapped in a
 * fresh AudioEffect, and null is returned at either end. All other behaviour comes from Effect,
 * which holds the pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    public class AudioEffect : Effect
    {
        #region DLLImports

        /// <returns>VSStyleAudioEffect*</returns>
        /// <remarks>VSStyleAudioEffect* を渡す</remarks>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AudioEffect_next(IntPtr audioEffectHandle);

        /// <returns>VSStyleAudioEffect*</returns>
        /// <remarks>VSStyleAudioEffect* を渡す</remarks>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AudioEffect_prev(IntPtr audioEffectHandle);

        #endregion

        #region プロパティ

        /// <summary>
        /// Each read makes a native call and builds a new wrapper. Two reads of the same neighbour
        /// therefore give distinct objects that share one pointer.
        /// </summary>
        public AudioEffect? Next
        {
            get
            {
                var pAudioEffect = AudioEffect_next(CppObjPtr);
                if (pAudioEffect != IntPtr.Zero)
                {
                    return new AudioEffect(pAudioEffect);
                }
                else
                {
                    return null;
                }
            }
        }

        public AudioEffect? Prev
        {
            get
            {
                IntPtr pAudioEffect = AudioEffect_prev(CppObjPtr);
                if (pAudioEffect != IntPtr.Zero)
                {
                    return new AudioEffect(pAudioEffect);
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
        /// The base constructor throws ArgumentException on a zero pointer, which is why Next and
        /// Prev test for zero before wrapping.
        /// </summary>
        internal AudioEffect(IntPtr pAudioEffect) : base(pAudioEffect) { }

        /// <summary>
        /// Shares the pointer of the given Effect. The base constructor throws
        /// ArgumentNullException when the argument is null.
        /// </summary>
        public AudioEffect(Effect audioEffect) : base(audioEffect) { }

        #endregion
    }
}
