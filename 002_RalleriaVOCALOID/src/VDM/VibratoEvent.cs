/*
 * Reads one vibrato event of a vibrato template from the native vdm library: its type, its
 * position, an integer value, and a link back to the owning template. The wrapper stores only the
 * native pointer given at construction. Every property forwards to a native call on each access,
 * so nothing is cached and each value reflects the native object at that moment.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// Vibrato event
    /// </summary>
    public class VibratoEvent
    {
        #region DLLImport

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_VibratoEvent_parent(IntPtr vibratoEventHandle);

        /// <summary>
        /// The native return is read as the underlying integer of VDMVibratoEventType and used as
        /// that enum with no range check.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VDMVibratoEventType VDM_VibratoEvent_type(IntPtr vibratoEventHandle);

        /// <summary>
        /// Returns the position as a double, which the Pos property documents as milliseconds.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern double VDM_VibratoEvent_pos(IntPtr vibratoEventHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VDM_VibratoEvent_value(IntPtr vibratoEventHandle);

        #endregion DLLImport

        /// <summary>
        /// Gets the native object.
        /// </summary>
        /// <value>The native object.</value>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="pVibratoEvent">firm (instance) on memory</param>
        internal VibratoEvent(IntPtr pVibratoEvent)
        {
            // Zero is refused so every getter passes a non-null handle.
            if (pVibratoEvent == IntPtr.Zero)
            {
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pVibratoEvent;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="vibratoEvent"></param>
        protected VibratoEvent(VibratoEvent vibratoEvent)
        {
            if (vibratoEvent == null)
            {
                throw new System.ArgumentNullException("vibratoEvent", "オブジェクトがnull");
            }

            // Both wrappers then share one native event, and neither frees it.
            this.CppObjPtr = vibratoEvent.CppObjPtr;
        }

        /// <summary>
        /// get vibrato template to which this vibrato event belongs 
        /// </summary>
        public VibratoTemplate Parent
        {
            get
            {
                // Each read builds a new VibratoTemplate wrapper, or returns null when the native
                // side returns zero.
                IntPtr res = VDM_VibratoEvent_parent(CppObjPtr);
                return res != IntPtr.Zero ? new VibratoTemplate(res) : null;
            }
        }

        /// <summary>
        /// Event type
        /// </summary>
        public VDMVibratoEventType Type => VDM_VibratoEvent_type(CppObjPtr);

        /// <summary>
        /// Event position in ms
        /// </summary>
        public Double Pos => VDM_VibratoEvent_pos(CppObjPtr);

        /// <summary>
        /// Event value 
        /// </summary>
        public int Value => VDM_VibratoEvent_value(CppObjPtr);
    }
}
