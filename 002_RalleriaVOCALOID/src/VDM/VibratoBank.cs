using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// Vibrato database
    /// </summary>
    public class VibratoBank
    {
        #region DLLImport

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_VibratoBank_parent(IntPtr vibratoBankHandle);
        /// <summary>
        /// Database (file) name
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_VibratoBank_name(IntPtr vibratoBankHandle);

        /// <summary>
        /// Database folder path
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_VibratoBank_path(IntPtr vibratoBankHandle);

        /// <summary>
        /// Number of supported vibrato templates
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VDM_VibratoBank_numVibratoTemplates(IntPtr vibratoBankHandle);

        /// <summary>
        /// Vibrato template on specified index
        /// </summary>
        /// <param name="vibratoBankHandle">Vibrato database</param>
        /// <param name="size_t_index">index</param>
        /// <returns></returns>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_VibratoBank_vibratoTemplateByIndex(IntPtr vibratoBankHandle, UIntPtr size_t_index);

        /// <summary>
        /// Vibrato template on specified index
        /// </summary>
        /// <param name="vibratoBankHandle">Vibrato database</param>
        /// <param name="type">template type </param>
        /// <returns></returns>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_VibratoBank_vibratoTemplateByType(IntPtr vibratoBankHandle, VDMVibratoTemplateType type);

        #endregion DLLImport


        /// <summary>
        /// default operator
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static explicit operator IntPtr(VibratoBank obj)
        {
            // A null bank converts to IntPtr.Zero so it can be passed directly to native code.
            if (obj != null)
            {
                return obj.CppObjPtr;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Gets the native object.
        /// </summary>
        /// <value>The native object.</value>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        ///  constructor
        /// </summary>
        /// <param name="pVibratoBank">firm (instance) on memory</param>
        internal VibratoBank(IntPtr pVibratoBank)
        {
            // Zero handles are refused so every VibratoBank holds a native pointer.
            if (pVibratoBank == IntPtr.Zero)
            {
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pVibratoBank;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="vibratoBank"></param>
        protected VibratoBank(VibratoBank vibratoBank)
        {
            if (vibratoBank == null)
            {
                throw new System.ArgumentNullException("vibratoBank", "オブジェクトがnull");
            }

            // Shares the native pointer; no native object is duplicated.
            this.CppObjPtr = vibratoBank.CppObjPtr;
        }

        /// <summary>
        /// get data manager to which this vibrato bank belongs 
        /// </summary>
        public DatabaseManager Parent
        {
            get
            {
                IntPtr res = VDM_VibratoBank_parent(CppObjPtr);
                // A zero parent handle is returned as null.
                return res != IntPtr.Zero ? new DatabaseManager(res) : null;
            }
        }

        /// <summary>
        /// Database (file) name
        /// </summary>
        public string Name => Marshal.PtrToStringUni(VDM_VibratoBank_name(CppObjPtr)) ?? string.Empty;

        /// <summary>
        /// Database folder path
        /// </summary>
        public string Path => Marshal.PtrToStringUni(VDM_VibratoBank_path(CppObjPtr)) ?? string.Empty;

        /// <summary>
        /// Number of supported vibrato templates
        /// </summary>
        public ulong NumVibratoTemplates => Interop.ValidCountFromUIntPtr(VDM_VibratoBank_numVibratoTemplates(CppObjPtr));

        /// <summary>
        /// Get the vibrato template on specified index
        /// </summary>
        /// <param name="index">index 0 before numVibratoTemplates() </param>
        /// <returns>vibrato template (null if failed)</returns>
        public VibratoTemplate VibratoTemplateByIndex(ulong index)
        {
            // Valid indices are zero up to NumVibratoTemplates; the index is cast to UIntPtr and a
            // zero result becomes null.
            IntPtr res = VDM_VibratoBank_vibratoTemplateByIndex(CppObjPtr, (UIntPtr)index);
            return res != IntPtr.Zero ? new VibratoTemplate(res) : null;
        }

        /// <summary>
        /// Get the vibrato template on specified type
        /// </summary>
        /// <param name="type">template type</param>
        /// <returns>vibrato template (null if failed)</returns>
        public VibratoTemplate VibratoTemplateByType(VDMVibratoTemplateType type)
        {
            // The enum is passed by value to native code, so its underlying values must match the
            // library's type codes.
            IntPtr res = VDM_VibratoBank_vibratoTemplateByType(CppObjPtr, type);
            return res != IntPtr.Zero ? new VibratoTemplate(res) : null;
        }
    }
}
