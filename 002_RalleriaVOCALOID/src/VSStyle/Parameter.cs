/*
 * Wraps a handle to a native effect parameter from the vsstyle library and reads its name, type,
 * value and neighbours through P/Invoke calls that take that handle. Each property makes a fresh
 * native call, so no value is cached on the managed side. Parent, Next and Prev build new wrapper
 * objects on every read, which lets a caller walk the parameter list forward or backward until a
 * zero handle turns into null.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    public class Parameter
    {
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSStyleEffectParameterType Parameter_type(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Parameter_name(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int Parameter_valueInt(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern float Parameter_valueFloat(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Parameter_valueString(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Parameter_parent(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Parameter_next(IntPtr parameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Parameter_prev(IntPtr parameterHandle);

        /// <summary>
        /// A null wrapper converts to IntPtr.Zero, so an optional parameter can be passed straight
        /// to a native call.
        /// </summary>
        public static explicit operator IntPtr(Parameter obj)
        {
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        /// <summary>
        /// Stays IntPtr.Zero when a constructor receives a zero handle or a null source.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;
        internal Parameter(IntPtr pParameter)
        {
            if (pParameter == IntPtr.Zero)
            {
                return;
            }
            CppObjPtr = pParameter;
        }
        /// <summary>
        /// Copies only the handle, so both wrappers refer to the same native parameter object.
        /// </summary>
        protected Parameter(Parameter parameter)
        {
            if (parameter == null)
            {
                return;
            }
            CppObjPtr = parameter.CppObjPtr;
        }

        public string Name
        {
            // Marshal.PtrToStringUni returns null for a zero pointer, and the coalesce turns that
            // null into an empty string.
            get => Marshal.PtrToStringUni(Parameter_name(CppObjPtr)) ?? string.Empty;
        }

        public Effect Parent
        {
            get
            {
                var parentPtr = Parameter_parent(CppObjPtr);
                return (parentPtr != IntPtr.Zero) ? new Effect(parentPtr) : null;
            }
        }

        /// <summary>
        /// Each read allocates a new Parameter, so two reads of Next return distinct wrappers
        /// around one handle. A loop of the form p = p.Next visits the remaining parameters and
        /// stops when native code returns a zero handle.
        /// </summary>
        public Parameter Next
        {
            get
            {
                var nextPtr = Parameter_next(CppObjPtr);
                return (nextPtr != IntPtr.Zero) ? new Parameter(nextPtr) : null;
            }
        }

        public Parameter Prev
        {
            get
            {
                var prevPtr = Parameter_prev(CppObjPtr);
                return (prevPtr != IntPtr.Zero) ? new Parameter(prevPtr) : null;
            }
        }

        /// <summary>
        /// The type is read on its own, and none of ValueInt, ValueFloat or ValueString consults it
        /// before calling native code.
        /// </summary>
        public VSStyleEffectParameterType Type => Parameter_type(CppObjPtr);

        public int ValueInt => Parameter_valueInt(CppObjPtr);

        public float ValueFloat => Parameter_valueFloat(CppObjPtr);
        public string ValueString => Marshal.PtrToStringUni(Parameter_valueString(CppObjPtr)) ?? string.Empty;
    }
}
