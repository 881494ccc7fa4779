/*
 * Wraps a native vibrato template handle from the "vdm" library and exposes its parent bank, type,
 * caption and two indexed lists of vibrato events, one for depths and one for rates. Every getter
 * calls the native library with the stored handle on each access, so nothing is cached. Related
 * objects, the parent and each event, get a new wrapper on every call, and are null when the
 * native side returns a zero pointer. The counts pass through Interop.ValidCountFromUIntPtr and
 * give the index bounds for Depth and Rate.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    public class VibratoTemplate
    {
        #region interop_method

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VibratoTemplate_parent")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VibratoTemplate_parent(IntPtr vibratoTemplateHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VibratoTemplate_type")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static VDMVibratoTemplateType VDM_VibratoTemplate_type(IntPtr vibratoTemplateHandle);

        /// <summary>
        /// Returns a pointer to a UTF-16 string, which Caption reads with Marshal.PtrToStringUni.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VibratoTemplate_caption")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VibratoTemplate_caption(IntPtr vibratoTemplateHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VibratoTemplate_numDepths")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static UIntPtr VDM_VibratoTemplate_numDepths(IntPtr vibratoTemplateHandle);

        /// <summary>
        /// The index is passed as UIntPtr, which matches a native size_t argument.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VibratoTemplate_depth")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VibratoTemplate_depth(IntPtr vibratoTemplateHandle, UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VibratoTemplate_numRates")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static UIntPtr VDM_VibratoTemplate_numRates(IntPtr vibratoTemplateHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VibratoTemplate_rate")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VibratoTemplate_rate(IntPtr vibratoTemplateHandle, UIntPtr size_t_index);

        #endregion

        /// <summary>
        /// A null wrapper casts to IntPtr.Zero rather than throwing, so callers can pass a possibly
        /// null template straight to native code.
        /// </summary>
        public static explicit operator IntPtr(VibratoTemplate obj)
        {
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        /// <summary>
        /// The native handle, set once by a constructor; the native object is only referenced here,
        /// and the wrapper never frees it.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Rejects a zero pointer, so every wrapper built from native code holds a nonzero handle;
        /// the exception message is in Japanese.
        /// </summary>
        internal VibratoTemplate(IntPtr pVibratoTemplate)
        {
            if (pVibratoTemplate == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pVibratoTemplate;
        }

        /// <summary>
        /// Lets subclasses wrap the same native object by copying its handle value; both wrappers
        /// then refer to one native template.
        /// </summary>
        protected VibratoTemplate(VibratoTemplate vibratoTemplate)
        {
            if (vibratoTemplate == null)
            {
                throw new ArgumentNullException(nameof(vibratoTemplate), "オブジェクトがnull");
            }

            CppObjPtr = vibratoTemplate.CppObjPtr;
        }


        public VibratoBank Parent
        {
            get
            {
                // A new VibratoBank is built on every read, so two reads of Parent are equal in
                // content but are not the same reference.
                IntPtr p = VDM_VibratoTemplate_parent(CppObjPtr);
                return p != IntPtr.Zero ? new VibratoBank(p) : null;
            }
        }

        public VDMVibratoTemplateType Type
        {
            get
            {
                return VDM_VibratoTemplate_type(CppObjPtr);
            }
        }

        public string Caption
        {
            get
            {
                // Marshal.PtrToStringUni returns null for a zero pointer, and the ?? turns that
                // into an empty string, so Caption is never null.
                return Marshal.PtrToStringUni(VDM_VibratoTemplate_caption(CppObjPtr)) ?? string.Empty;
            }
        }

        public ulong NumDepths
        {
            get
            {
                return Interop.ValidCountFromUIntPtr(VDM_VibratoTemplate_numDepths(CppObjPtr));
            }
        }

        /// <summary>
        /// A zero pointer from the native side yields null, so callers must check the result even
        /// when the index is below NumDepths.
        /// </summary>
        public VibratoEvent Depth(ulong index)
        {
            IntPtr p = VDM_VibratoTemplate_depth(CppObjPtr, (UIntPtr)index);
            return p != IntPtr.Zero ? new VibratoEvent(p) : null;
        }

        public ulong NumRates
        {
            get
            {
                return Interop.ValidCountFromUIntPtr(VDM_VibratoTemplate_numRates(CppObjPtr));
            }
        }

        /// <summary>
        /// Works like Depth but reads from the rate list, so it is bounded by NumRates rather than
        /// NumDepths.
        /// </summary>
        public VibratoEvent Rate(ulong index)
        {
            IntPtr p = VDM_VibratoTemplate_rate(CppObjPtr, (UIntPtr)index);
            return p != IntPtr.Zero ? new VibratoEvent(p) : null;
        }
    }
}
