/*
 * Wraps changeable native effects and their parameters from the vmm library. MutableEffect adds
 * removal, reordering, and fetching or adding parameters by index or by name.
 * MutableEffectParameter adds removal, a link back to its effect, and setters for int, float and
 * string values. Each operation is one native call on the stored pointer, and success comes back
 * as a bool rather than as an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MutableEffect : EffectBase
    {
        internal MutableEffect(IntPtr pMutableEffect) : base(pMutableEffect) { }

        public MutableEffect(MutableEffect mutableEffect) : base(mutableEffect) { }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableEffect_remove(IntPtr mutableEffect);
        /// <summary>
        /// A property getter that performs the native removal: every read, including one by a
        /// debugger watch, issues a separate remove call.
        /// </summary>
        public bool Remove
        {
            get
            {
                return VIS_VMM_MutableEffect_remove(this.CppObjPtr);
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MutableEffect_parameter(IntPtr mutableEffect, UIntPtr index);
        public MutableEffectParameter GetParameter(UInt64 index)
        {
            // Each call builds a new wrapper, and a zero pointer gives null instead of a wrapper.
            IntPtr ptr = VIS_VMM_MutableEffect_parameter(this.CppObjPtr, (UIntPtr)index);
            if (ptr != IntPtr.Zero)
            {
                return new MutableEffectParameter(ptr);
            }
            return null;
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableEffect_hasParameter(IntPtr mutableEffect, IntPtr effectParameter);
        public bool HasParameter(MutableEffectParameter mutableEffectParameter)
        {
            return VIS_VMM_MutableEffect_hasParameter(this.CppObjPtr, (IntPtr)mutableEffectParameter);
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MutableEffect_addParameter(IntPtr mutableEffect, [In][MarshalAs(UnmanagedType.LPWStr)] string name);
        public MutableEffectParameter AddParameter(string name)
        {
            // The name is marshalled as a UTF-16 string for the call. A zero pointer coming back
            // gives null.
            IntPtr ptr = VIS_VMM_MutableEffect_addParameter(this.CppObjPtr, name);
            if (ptr != IntPtr.Zero)
            {
                return new MutableEffectParameter(ptr);
            }
            return null;
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableEffect_move(IntPtr mutableEffect, UIntPtr index);
        public bool Move(UInt64 index)
        {
            // Moves this effect to a pointer-sized index; the bool is the native result.
            return VIS_VMM_MutableEffect_move(this.CppObjPtr, (UIntPtr)index);
        }
    }

    public class MutableEffectParameter : EffectParameterBase
    {
        internal MutableEffectParameter(IntPtr pMutableEffectParameter) : base(pMutableEffectParameter) { }

        public MutableEffectParameter(MutableEffectParameter mutableEffectParameter) : base(mutableEffectParameter) { }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MutableEffectParameter_parent(IntPtr mutableEffectParameter);
        public MutableEffect Parent
        {
            get
            {
                IntPtr ptr = VIS_VMM_MutableEffectParameter_parent(this.CppObjPtr);
                if (ptr != IntPtr.Zero)
                {
                    // The parent is always wrapped as a plain MutableEffect, so members added by
                    // MutableAudioEffect or MutableMidiEffect are not available on the returned
                    // object.
                    return new MutableEffect(ptr);
                }
                return null;
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableEffectParameter_remove(IntPtr mutableEffectParameter);
        /// <summary>
        /// Like MutableEffect.Remove, reading this property runs the native removal each time.
        /// </summary>
        public bool Remove
        {
            get
            {
                return VIS_VMM_MutableEffectParameter_remove(this.CppObjPtr);
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableEffectParameter_setValueInt32(IntPtr mutableEffectParameter, Int32 value);
        /// <summary>
        /// Each setter passes its value through unchanged and returns the native success flag. This
        /// code does not check whether the setter matches the parameter's type.
        /// </summary>
        public bool SetValueInt(Int32 value)
        {
            return VIS_VMM_MutableEffectParameter_setValueInt32(this.CppObjPtr, value);
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableEffectParameter_setValueFloat(IntPtr mutableEffectParameter, float value);
        public bool SetValueFloat(float value)
        {
            return VIS_VMM_MutableEffectParameter_setValueFloat(this.CppObjPtr, value);
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MutableEffectParameter_setValueString(IntPtr mutableEffectParameter, [In][MarshalAs(UnmanagedType.LPWStr)] string value);
        public bool SetValueString(string value)
        {
            // The string is marshalled as UTF-16 only for the duration of the call.
            return VIS_VMM_MutableEffectParameter_setValueString(this.CppObjPtr, value);
        }
    }

}
