/*
 * Wraps one native object, reached through an unmanaged pointer, and exposes its database ID, name
 * ID, speed and top factor through P/Invoke calls into the vsm library. Reads and writes go
 * straight to native code. The wrapper holds only the pointer, so equality and hashing are by
 * pointer. Each setter lifts the native protect flag before writing. Afterwards it either restores
 * the earlier flag or, for the two ID setters, turns the flag on when the new ID is non-negative.
 * Reset and Set chain those setters, so the protect state they leave behind depends on the order
 * of the calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    public class WIVSMDvqm
    {
        /// <summary>
        /// Gives the native result code, which is where to look for detail after a setter here
        /// returns false.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern VSMResult VIS_VSM_WIVSMDvqm_lastError(IntPtr cppobjptr);

#region ポインタ変換関数
        /// <summary>
        /// Both pointer lookups may return zero, and the Sequence and Parent properties turn a zero
        /// into null instead of building a wrapper.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VIS_VSM_WIVSMDvqm_sequence(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VIS_VSM_WIVSMDvqm_parent(IntPtr cppobjptr);
#endregion ポインタ変換関数

        // ===================================
        // native method
        // ===================================
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMDvqm_isProtected(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VIS_VSM_WIVSMDvqm_dbID(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VIS_VSM_WIVSMDvqm_nameID(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMDvqm_setNameIDByLevelNames(IntPtr cppobjptr, [MarshalAs(UnmanagedType.LPWStr), In] string compID, IntPtr pLevelNamesData);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VIS_VSM_WIVSMDvqm_speed(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern float VIS_VSM_WIVSMDvqm_topFactor(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern void VIS_VSM_WIVSMDvqm_protect(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isProtect);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMDvqm_setDBID(IntPtr cppobjptr, int dbID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMDvqm_setDBIDByCompID(IntPtr cppobjptr, [MarshalAs(UnmanagedType.LPWStr), In] string compID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMDvqm_setNameID(IntPtr cppobjptr, int nameID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMDvqm_setSpeed(IntPtr cppobjptr, int speed);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMDvqm_setTopFactor(IntPtr cppobjptr, float topFactor);

        // ===================================
        // public operators
        // ===================================
        public static explicit operator IntPtr(WIVSMDvqm obj)
        {
            // A null reference casts to a zero pointer instead of throwing a
            // NullReferenceException.
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        /// <summary>
        /// Two wrappers are equal when they hold the same native pointer, so separate instances
        /// built over one native object compare equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            var p = obj as WIVSMDvqm;
            if (p == null)
            {
                return false;
            }
            return this.CppObjPtr == p.CppObjPtr;
        }

        public override int GetHashCode()
        {
            // Keeps only the low 32 bits of the address in the default unchecked context. Equal
            // pointers still give equal hashes, which is all Equals needs.
            return (int)CppObjPtr.ToInt64();
        }

        // ===================================
        // protected properties
        // ===================================
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        // ===================================
        // constructor
        // ===================================
        internal WIVSMDvqm(IntPtr pDvqm)
        {
            // The native calls here all take CppObjPtr without checking it, so a zero pointer is
            // refused when the object is built.
            if (pDvqm == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            this.CppObjPtr = pDvqm;
        }

        // ===================================
        // interface WIVSMDvqm
        // ===================================
        public WIVSMSequence? Sequence
        {
            get
            {
                // Each read asks the native side again and builds a new wrapper. A zero pointer
                // means there is no sequence and yields null.
                var pSequence = VIS_VSM_WIVSMDvqm_sequence(CppObjPtr);
                if (pSequence != IntPtr.Zero)
                {
                    return new WIVSMSequence(pSequence, false);
                }
                return null;
            }
        }

        public WIVSMNote? Parent
        {
            get
            {
                var pNote = VIS_VSM_WIVSMDvqm_parent(CppObjPtr);
                if (pNote != IntPtr.Zero)
                {
                    return new WIVSMNote(pNote);
                }
                return null;
            }
        }

        /// <summary>
        /// These getters read from native code on every access and nothing is cached, so a value
        /// can change between two reads.
        /// </summary>
        public int DBID => VIS_VSM_WIVSMDvqm_dbID(CppObjPtr);

        public int NameID => VIS_VSM_WIVSMDvqm_nameID(CppObjPtr);

        public int Speed => VIS_VSM_WIVSMDvqm_speed(CppObjPtr);

        public float TopFactor => VIS_VSM_WIVSMDvqm_topFactor(CppObjPtr);

        public bool IsProtect => VIS_VSM_WIVSMDvqm_isProtected(CppObjPtr);

        public VSMResult LastError()
        {
            return VIS_VSM_WIVSMDvqm_lastError(CppObjPtr);
        }

        /// <summary>
        /// Protection is lifted before the write and afterwards turned on only for a non-negative
        /// ID. With -1 the object is left unprotected even if it was protected before. The protect
        /// step runs whether or not the native write succeeded.
        /// </summary>
        public bool SetDBID(int dbID)
        {
            SetProtect(false);
            var result = VIS_VSM_WIVSMDvqm_setDBID(CppObjPtr, dbID);

            if (0 <= dbID)
            {
                SetProtect(true);
            }

            return result;
        }

        public bool SetDBIDByCompID(string compID)
        {
            // 以前の値が-1以上だったときは後でProtectすべきかどうか
            var isProtect = IsProtect;

            // Unlike SetDBID, this restores the flag captured above whatever ID the component
            // lookup produces, and it does so even when the native call fails.
            SetProtect(false);

            var result = VIS_VSM_WIVSMDvqm_setDBIDByCompID(CppObjPtr, compID);

            // 元に戻す
            SetProtect(isProtect);

            return result;
        }

        /// <summary>
        /// Same protect rule as SetDBID: after the write the object is protected only when nameID
        /// is 0 or more, and otherwise it is left unprotected.
        /// </summary>
        public bool SetNameID(int nameID)
        {
            SetProtect(false);

            var result = VIS_VSM_WIVSMDvqm_setNameID(CppObjPtr, nameID);

            if (0 <= nameID)
            {
                SetProtect(true);
            }

            return result;
        }

        /// <summary>
        /// Speed and top factor do not decide protection. The flag read before the write is put
        /// back, so the caller's protect state survives the change.
        /// </summary>
        public bool SetSpeed(int speed)
        {
            // 以前の値が-1以上だったときは後でProtectすべきかどうか
            var isProtect = IsProtect;

            SetProtect(false);

            var result = VIS_VSM_WIVSMDvqm_setSpeed(CppObjPtr, speed);

            // 元に戻す
            SetProtect(isProtect);

            return result;
        }

        /// <summary>
        /// Follows the same order as SetSpeed: save the flag, unprotect, write, then restore.
        /// </summary>
        public bool SetTopFactor(float topFactor)
        {
            // 以前の値が-1以上だったときは後でProtectすべきかどうか
            var isProtect = IsProtect;

            SetProtect(false);

            var result = VIS_VSM_WIVSMDvqm_setTopFactor(CppObjPtr, topFactor);

            // 元に戻す
            SetProtect(isProtect);

            return result;
        }

        public void SetProtect(bool isProtect)
        {
            VIS_VSM_WIVSMDvqm_protect(CppObjPtr, isProtect);
        }

        public bool SetNameIDByLevelNames(string compID, List<string> levelNames)
        {
            // Null arguments are rejected before the protect flag is touched, so there is nothing
            // to undo on this path.
            if (compID == null || levelNames == null)
            {
                return false;
            }

            // 以前の値が-1以上だったときは後でProtectすべきかどうか
            var isProtect = IsProtect;

            SetProtect(false);

            var pLevelNamesData = new VSMDvqmLevelNamesData();
            // Names are added in list order. An empty list skips the loop and hands over a data
            // object with no names added.
            for (int i = 0; i < levelNames.Count; i++)
            {
                var name = levelNames[i];
                // A null or empty name aborts the whole call. The earlier flag is restored and the
                // buffer disposed before returning false, and the native name ID is not written.
                if (string.IsNullOrEmpty(name))
                {
                    SetProtect(isProtect);
                    pLevelNamesData.Dispose();
                    return false;
                }

                if (!pLevelNamesData.AddLevelName(name))
                {
                    SetProtect(isProtect);
                    pLevelNamesData.Dispose();
                    return false;
                }
            }

            // The level names are handed over as a native pointer through the explicit IntPtr
            // conversion of VSMDvqmLevelNamesData and released once the native call returns.
            var result = VIS_VSM_WIVSMDvqm_setNameIDByLevelNames(CppObjPtr, compID, (IntPtr)pLevelNamesData);
            pLevelNamesData.Dispose();

            SetProtect(isProtect);

            return result;
        }

        /// <summary>
        /// True only when both IDs read -1, the value Reset writes. A valid DBID with NameID -1
        /// does not count as empty.
        /// </summary>
        public bool IsEmpty => DBID == -1 && NameID == -1;

        /// <summary>
        /// Stops at the first failing setter, leaving the fields before it already changed. Protect
        /// trace: SetDBID(-1) and SetNameID(-1) both end unprotected because -1 is negative, and
        /// SetSpeed and SetTopFactor then restore that unprotected flag. A successful Reset
        /// therefore leaves speed 50, top factor 1.0 and no protection.
        /// </summary>
        public bool Reset()
        {
            if (!SetDBID(-1))
            {
                return false;
            }

            if (!SetNameID(-1))
            {
                return false;
            }

            if (!SetSpeed(50))
            {
                return false;
            }

            if (!SetTopFactor(1.0f))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each called setter moves the protect flag, so the last branch sets it from both IDs.
        /// Example: Set(3, -1, false) has SetDBID protect and SetNameID unprotect, and the else
        /// branch keeps it off. Set(3, 7, true) ends protected. An early false return leaves
        /// whatever flag the last setter left.
        /// </summary>
        public bool Set(int dbID, int nameID, bool needsResetParameter)
        {
            SetProtect(false);

            // The || short-circuits, so SetNameID is not called when SetDBID fails.
            if (!SetDBID(dbID) || !SetNameID(nameID))
            {
                return false;
            }

            if (needsResetParameter)
            {
                if (!SetSpeed(50) || !SetTopFactor(1.0f))
                {
                    return false;
                }
            }

            if (0 <= dbID && 0 <= nameID)
            {
                SetProtect(true);
            }
            else
            {
                SetProtect(false);
            }

            return true;
        }
    }
}
