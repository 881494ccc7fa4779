/*
 * Wraps a native voice parameter handle from the "vdm" library and reads its owning bank, type,
 * name and integer value with one native call per access. VoiceBank.Parameter creates these
 * wrappers, and only for a nonzero pointer. Unlike the sibling wrappers, this class defines no
 * cast to IntPtr, so the handle is reachable only inside the class and its subclasses.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    public class VoiceParameter
    {
        #region interop_method

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceParameter_parent")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceParameter_parent(IntPtr voiceParameterHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceParameter_type")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static VDMVoiceParameterType VDM_VoiceParameter_type(IntPtr voiceParameterHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceParameter_name")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceParameter_name(IntPtr voiceParameterHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceParameter_valueInt")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static int VDM_VoiceParameter_valueInt(IntPtr voiceParameterHandle);

        #endregion

        /// <summary>
        /// The native handle, assigned once by a constructor; the wrapper never releases the native
        /// object.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Rejects a zero pointer, so every wrapper built from native code holds a nonzero handle.
        /// </summary>
        internal VoiceParameter(IntPtr pVoiceParameter)
        {
            if (pVoiceParameter == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pVoiceParameter;
        }

        /// <summary>
        /// Lets subclasses share the same native parameter by copying the handle value.
        /// </summary>
        protected VoiceParameter(VoiceParameter voiceParameter)
        {
            if (voiceParameter == null)
            {
                throw new ArgumentNullException(nameof(voiceParameter), "オブジェクトがnull");
            }

            CppObjPtr = voiceParameter.CppObjPtr;
        }

        public VoiceBank Parent
        {
            get
            {
                IntPtr p = VDM_VoiceParameter_parent(CppObjPtr);
                // A new VoiceBank wrapper is built on each read, so repeated reads give distinct
                // references; the result is null for a zero native pointer.
                return p != IntPtr.Zero ? new VoiceBank(p) : null;
            }
        }

        public VDMVoiceParameterType Type
        {
            get
            {
                return VDM_VoiceParameter_type(CppObjPtr);
            }
        }

        public string Name
        {
            get
            {
                // A zero native pointer becomes an empty string rather than null.
                return Marshal.PtrToStringUni(VDM_VoiceParameter_name(CppObjPtr)) ?? string.Empty;
            }
        }

        public int ValueInt
        {
            get
            {
                // Returns the native integer unchanged, with no range check or conversion by Type.
                return VDM_VoiceParameter_valueInt(CppObjPtr);
            }
        }
    }
}
