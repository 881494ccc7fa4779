/*
 * Exposes a voice bank license's serial number and key by reading narrow (ANSI) strings from the
 * native vdm library through a pointer held for the wrapper's lifetime. Each property read makes a
 * fresh native call, and Parent builds a new VoiceBank wrapper each time, returning null when the
 * native side gives zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// License
    /// </summary>
    public class License
    {
        #region DLLImport

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_License_parent(IntPtr licenseHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_License_serialNumber(IntPtr licenseHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_License_key(IntPtr licenseHandle);

        #endregion DLLImport

        /// <summary>
        /// Gets the native object.
        /// </summary>
        /// <value>The native object.</value>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="pLicense">firm (instance) on memory</param>
        internal License(IntPtr pLicense)
        {
            // Zero is refused here so the getters never pass a null handle to the library.
            if (pLicense == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pLicense;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="license"></param>
        protected License(License license)
        {
            if (license == null)
            {
                throw new ArgumentNullException("license", "オブジェクトがnull");
            }

            // The copy points at the same native license, and nothing in this class frees it.
            CppObjPtr = license.CppObjPtr;
        }

        /// <summary>
        /// get voice bank to which this license belongs
        /// </summary>
        public VoiceBank Parent
        {
            get
            {
                // A zero result maps to null instead of being wrapped.
                IntPtr res = VDM_License_parent(CppObjPtr);
                return res != IntPtr.Zero ? new VoiceBank(res) : null;
            }
        }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber => Marshal.PtrToStringAnsi(VDM_License_serialNumber(CppObjPtr)) ?? string.Empty;

        /// <summary>
        /// License key
        /// </summary>
        public string Key => Marshal.PtrToStringAnsi(VDM_License_key(CppObjPtr)) ?? string.Empty;
    }
}
