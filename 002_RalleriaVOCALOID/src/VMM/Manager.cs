/*
 * Wraps a native media manager from the vmm library. MediaManagerIF.CreateMediaManager builds it
 * from an app ID, system and user paths and optional extra path lists, and MediaManager then
 * forwards every call with its stored pointer. Clip files are loaded through ReadAllClipFiles or
 * ReadUserClipFiles; system and user clips can be counted, fetched by index, tested for membership
 * or walked together by AllClipEnumerator. The MediaManager owns the native object: Dispose or the
 * finalizer destroys it once and zeroes the pointer, and any later call passes IntPtr.Zero to the
 * native side.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Owns one native manager pointer, which each member passes as the first argument of a vmm
    /// export.
    /// </summary>
    public class MediaManager : IDisposable
    {
        /// <summary>
        /// Gives the raw pointer for native calls. Null maps to IntPtr.Zero, and so does a disposed
        /// manager, because Dispose clears the field.
        /// </summary>
        public static explicit operator IntPtr(MediaManager obj)
        {
            return obj != null ? obj.cppObjPtr : IntPtr.Zero;
        }

        private IntPtr cppObjPtr = IntPtr.Zero;
        /// <summary>
        /// Reachable only inside the assembly. A zero pointer is rejected with ArgumentException,
        /// which CreateMediaManager catches so that it can return null.
        /// </summary>
        internal MediaManager(IntPtr pMediaManager)
        {
            if (pMediaManager == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            this.cppObjPtr = pMediaManager;
        }

        /// <summary>
        /// Runs only if Dispose was never called. It still destroys the native object, because
        /// Dispose(false) does not skip the release.
        /// </summary>
        ~MediaManager()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            // The native object is already gone, so the finalizer is suppressed to avoid a second
            // pass.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Makes Dispose idempotent: a second call finds the flag set and does nothing.
        /// </summary>
        private bool disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (this.cppObjPtr != IntPtr.Zero)
                {
                    VIS_VMM_Manager_destroy(this.cppObjPtr);
                    // The pointer is zeroed right after destruction, so the explicit IntPtr
                    // conversion and later native calls never hand out the freed address.
                    this.cppObjPtr = IntPtr.Zero;
                }

                disposed = true;
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_Manager_destroy(IntPtr manager);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_Manager_appID(IntPtr manager);
        public string AppID
        {
            get
            {
                // PtrToStringUni copies a null-terminated UTF-16 string and returns null for
                // IntPtr.Zero, so a missing ID comes back as an empty string. The native buffer is
                // not released here.
                return Marshal.PtrToStringUni(VIS_VMM_Manager_appID(this.cppObjPtr)) ?? string.Empty;
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_Manager_systemClipDirPath(IntPtr manager);
        public string SystemClipDirPath
        {
            get
            {
                // Same conversion as AppID: a zero pointer from the native side becomes an empty
                // string.
                return Marshal.PtrToStringUni(VIS_VMM_Manager_systemClipDirPath(this.cppObjPtr)) ?? string.Empty;
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_Manager_userClipDirPath(IntPtr manager);
        public string UserClipDirPath
        {
            get
            {
                return Marshal.PtrToStringUni(VIS_VMM_Manager_userClipDirPath(this.cppObjPtr)) ?? string.Empty;
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern VMMError VIS_VMM_Manager_readAllClipFiles(IntPtr manager);
        public VMMError ReadAllClipFiles()
        {
            // Returns the native status code as is. Failures arrive as VMMError values, not as
            // exceptions.
            return VIS_VMM_Manager_readAllClipFiles(this.cppObjPtr);
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern VMMError VIS_VMM_Manager_readUserClipFiles(IntPtr manager);
        public VMMError ReadUserClipFiles()
        {
            return VIS_VMM_Manager_readUserClipFiles(this.cppObjPtr);
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_Manager_numSystemClips(IntPtr manager, out UIntPtr numSystemClips);
        public UInt64 NumSystemClips
        {
            get
            {
                UIntPtr _numSystemClips;
                // A failed native query and an empty list both give 0, so this value alone cannot
                // tell them apart.
                if (!VIS_VMM_Manager_numSystemClips(this.cppObjPtr, out _numSystemClips))
                {
                    return 0;
                }
                // UIntPtr is 4 bytes in a 32-bit process, where ToUInt32 is used and then widened.
                // For example, a count of 12 comes back as 12UL on either width.
                return UIntPtr.Size == 4 ? _numSystemClips.ToUInt32() : _numSystemClips.ToUInt64();
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_Manager_systemClip(IntPtr manager, UIntPtr index);
        public SystemClip SystemClip(UInt64 index)
        {
            // The index is passed as a pointer-sized value, and the returned pointer is wrapped
            // here without a zero check.
            return new SystemClip(VIS_VMM_Manager_systemClip(this.cppObjPtr, (UIntPtr)index));
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_Manager_hasSystemClip(IntPtr manager, IntPtr systemClip);
        public bool HasSystemClip(SystemClip systemClip)
        {
            // Asks the native manager whether the clip's pointer belongs to it, using SystemClip's
            // explicit IntPtr conversion.
            return VIS_VMM_Manager_hasSystemClip(this.cppObjPtr, (IntPtr)systemClip);
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_Manager_numUserClips(IntPtr manager, out UIntPtr numUserClips);
        public UInt64 NumUserClips
        {
            get
            {
                UIntPtr _numUserClips;
                if (!VIS_VMM_Manager_numUserClips(this.cppObjPtr, out _numUserClips))
                {
                    return 0;
                }
                return UIntPtr.Size == 4 ? _numUserClips.ToUInt32() : _numUserClips.ToUInt64();
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_Manager_userClip(IntPtr manager, UIntPtr index);
        public UserClip UserClip(UInt64 index)
        {
            return new UserClip(VIS_VMM_Manager_userClip(this.cppObjPtr, (UIntPtr)index));
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_Manager_hasUserClip(IntPtr manager, IntPtr userClip);
        public bool HasUserClip(UserClip userClip)
        {
            return VIS_VMM_Manager_hasUserClip(this.cppObjPtr, (IntPtr)userClip);
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_Manager_createMutableClip(IntPtr manager);
        public MutableClip CreateMutableClip()
        {
            // A zero pointer gives null rather than a wrapper, so callers must null-check the
            // result.
            IntPtr ptr = VIS_VMM_Manager_createMutableClip(this.cppObjPtr);
            if (ptr != IntPtr.Zero)
            {
                return new MutableClip(ptr);
            }
            return null;
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_Manager_hasMutableClip(IntPtr manager, IntPtr mutableClip);
        public bool HasMutableClip(MutableClip mutableClip)
        {
            return VIS_VMM_Manager_hasMutableClip(this.cppObjPtr, (IntPtr)mutableClip);
        }

        /// <summary>
        /// Lazy iterator: nothing runs until it is enumerated, and the manager must stay undisposed
        /// while it is walked. System clips come first, then user clips. The loop conditions
        /// re-read NumSystemClips and NumUserClips on every pass, so each step makes another native
        /// count call.
        /// </summary>
        public IEnumerable<Clip> AllClipEnumerator()
        {
            for (UInt64 i = 0; i < this.NumSystemClips; ++i)
            {
                SystemClip systemClip = this.SystemClip(i);
                if (systemClip != null)
                {
                    yield return systemClip;
                }
            }
            for (UInt64 i = 0; i < this.NumUserClips; ++i)
            {
                UserClip userClip = this.UserClip(i);
                if (userClip != null)
                {
                    yield return userClip;
                }
            }
        }
    }

    public static class MediaManagerIF
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static private extern IntPtr VIS_VMM_CreateManager([In][MarshalAs(UnmanagedType.LPWStr)] string appID,
            [In][MarshalAs(UnmanagedType.LPWStr)] string systemPath, [In][MarshalAs(UnmanagedType.LPWStr)] string userPath,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 4)]
            string[] additionalSystemPaths, Int32 additionalSystemPathsSize,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 6)]
            string[] additionalUserPaths, Int32 additionalUserPathsSize, ref VMMError result);
        /// <summary>
        /// The result is passed by ref and holds the native status after the call.
        /// </summary>
        public static MediaManager CreateMediaManager(string appID, string systemPath, string userPath,
            string[] additionalSystemPaths, string[] additionalUserPaths, ref VMMError result)
        {
            try
            {
                // A null path array is sent with a size of 0. SizeParamIndex 4 and 6 point at the
                // two Int32 counts by zero-based parameter position, and the marshaller sizes each
                // string array from them; for example, two extra system paths send a count of 2.
                MediaManager manager = new MediaManager(VIS_VMM_CreateManager(appID, systemPath, userPath,
                    additionalSystemPaths, additionalSystemPaths != null ? additionalSystemPaths.Length : 0,
                    additionalUserPaths, additionalUserPaths != null ? additionalUserPaths.Length : 0, ref result));
                // If the pointer is non-zero but the result is an error, the method still returns
                // null. The wrapper built for that pointer is left to its finalizer, which
                // destroys the native object.
                return result != VMMError.None ? null : manager;
            }
            catch
            {
                // Any exception becomes a null return, such as the ArgumentException for a zero
                // pointer or a failure to load the vmm library. In that case result keeps whatever
                // value it held at that moment.
                return null;
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_HasManager(IntPtr manager);
        public static bool HasMediaManager(MediaManager manager)
        {
            // A null manager is answered here without a native call.
            if (manager == null)
            {
                return false;
            }
            return VIS_VMM_HasManager((IntPtr)manager);
        }
    }
}
