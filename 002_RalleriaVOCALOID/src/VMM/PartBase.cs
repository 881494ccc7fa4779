/*
 * Holds the native part pointer for part wrappers and reads two facts from the native "vmm"
 * library: the part type and whether the part is mutable. Construction throws on a zero pointer or
 * a null source, so a built instance always has a non-zero pointer. Both properties call native
 * code on every read.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class PartBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VMMPartType VIS_VMM_PartBase_type(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_PartBase_isMutable(IntPtr part);

        /// <summary>
        /// A null object converts to zero, so a missing part can be passed to native code as a null
        /// pointer.
        /// </summary>
        public static explicit operator IntPtr(PartBase obj) => obj != null ? obj.CppObjPtr : IntPtr.Zero;

        protected IntPtr CppObjPtr{get;set; } = IntPtr.Zero;

        internal PartBase(IntPtr pPart)
        {
            if(pPart == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            CppObjPtr = pPart;
        }
        /// <summary>
        /// Copies only the pointer, so both wrappers refer to the same native part.
        /// </summary>
        protected PartBase(PartBase part)
        {
            if(part == null)
            {
                throw new ArgumentNullException(nameof(part), "オブジェクトがnull");
            }
            CppObjPtr = part.CppObjPtr;
        }

        /// <summary>
        /// Part種別 （MIDIかオーディオか）が得られます
        /// </summary>
        public VMMPartType Type
        {
            get
            {
                return VIS_VMM_PartBase_type(CppObjPtr);
            }
        }

        /// <summary>
        /// このPARTの情報が変更可能かどうか。
        /// </summary>
        public bool IsMutable
        {
            get
            {
                return VIS_VMM_PartBase_isMutable(CppObjPtr);
            }
        }
    }
}
