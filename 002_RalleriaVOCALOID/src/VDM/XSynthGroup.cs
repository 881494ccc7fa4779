/*
 * Wraps a native group handle from the "vdm" library that holds a name and an indexed set of
 * component ID strings, and links back to its DatabaseManager. Size gives the bound for CompIDAt.
 * HasCompID asks the native side about membership in a single call instead of scanning by index.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    public class XSynthGroup
    {
        #region interop_method

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_XSynthGroup_parent")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_XSynthGroup_parent(IntPtr xSynthGroup);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_XSynthGroup_name")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_XSynthGroup_name(IntPtr xSynthGroup);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_XSynthGroup_size")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static UIntPtr VDM_XSynthGroup_size(IntPtr xSynthGroup);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_XSynthGroup_at")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_XSynthGroup_at(IntPtr xSynthGroup, UIntPtr size_t_index);

        /// <summary>
        /// The component ID is passed in as a UTF-16 string, and the result is read as a one-byte
        /// bool.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_XSynthGroup_has")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        extern static bool VDM_XSynthGroup_has(IntPtr xSynthGroup, [In][MarshalAs(UnmanagedType.LPWStr)] string compID);

        #endregion

        /// <summary>
        /// A null wrapper casts to IntPtr.Zero rather than throwing.
        /// </summary>
        public static explicit operator IntPtr(XSynthGroup obj)
        {
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Rejects a zero pointer, so every wrapper built from native code holds a nonzero handle.
        /// </summary>
        internal XSynthGroup(IntPtr pXSynthGroup)
        {
            if (pXSynthGroup == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pXSynthGroup;
        }

        /// <summary>
        /// Lets subclasses wrap the same native group by copying the handle value.
        /// </summary>
        protected XSynthGroup(XSynthGroup xSynthGroup)
        {
            if (xSynthGroup == null)
            {
                throw new ArgumentNullException(nameof(xSynthGroup), "オブジェクトがnull");
            }

            CppObjPtr = xSynthGroup.CppObjPtr;
        }


        public DatabaseManager Parent
        {
            get
            {
                IntPtr p = VDM_XSynthGroup_parent(CppObjPtr);
                // A new DatabaseManager wrapper is built on each read, and the result is null when
                // the native side returns zero.
                return p != IntPtr.Zero ? new DatabaseManager(p) : null;
            }
        }

        public string Name
        {
            get
            {
                return Marshal.PtrToStringUni(VDM_XSynthGroup_name(CppObjPtr)) ?? string.Empty;
            }
        }

        public ulong Size
        {
            get
            {
                return Interop.ValidCountFromUIntPtr(VDM_XSynthGroup_size(CppObjPtr));
            }
        }

        /// <summary>
        /// Unlike Name, this has no ?? fallback, so it returns null when the native side returns a
        /// zero pointer.
        /// </summary>
        public string CompIDAt(ulong index) => Marshal.PtrToStringUni(VDM_XSynthGroup_at(CppObjPtr, (UIntPtr)index));

        /// <summary>
        /// A single native lookup; no local list of IDs is built, so the cost does not grow with
        /// the number of CompIDAt calls.
        /// </summary>
        public bool HasCompID(string compID) => VDM_XSynthGroup_has(CppObjPtr, compID);
    }
}
