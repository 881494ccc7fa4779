using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// Dynamics Equalizer Database
    /// </summary>
    public class DvqmDB
    {
        #region DLLImport

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DvqmDB_parent(IntPtr dvqmDB);

        /// <summary>
        /// Returns a pointer to a UTF-16 string owned by the native side; the wrapper copies it and
        /// never frees it.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DvqmDB_compID(IntPtr dvqmDB);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern Int32 VDM_DvqmDB_langID(IntPtr dvqmDB);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DvqmDB_path(IntPtr dvqmDB);
        
        /// <summary>
        /// The native bool is one byte, so U1 marshalling is required; the default four-byte bool
        /// would read stray bits as true.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VDM_DvqmDB_version(IntPtr dvqmDB, out Int32 major, out Int32 minor, out Int32 revision);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VDM_DvqmDB_numVoiceBankIDs(IntPtr dvqmDB);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DvqmDB_voiceBankID(IntPtr dvqmDB, UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern Int32 VDM_DvqmDB_id(IntPtr dvqmDB);
        
        /// <summary>
        /// The flag selects between the attack and sustain property lists, which are counted and
        /// indexed separately.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VDM_DvqmDB_numDvqmProperties(IntPtr dvqmDB, [MarshalAs(UnmanagedType.U1)] bool isAttack);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DvqmDB_dvqmPropertyByIndex(IntPtr dvqmDB, [MarshalAs(UnmanagedType.U1)] bool isAttack, UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DvqmDB_dvqmPropertyByID(IntPtr dvqmDB, [MarshalAs(UnmanagedType.U1)] bool isAttack, Int32 id);


        #endregion DLLImport


        /// <summary>
        /// default operator
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static explicit operator IntPtr(DvqmDB obj)
        {
            // A null wrapper converts to IntPtr.Zero instead of throwing, so callers can pass an
            // optional database straight to native code.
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
        /// <param name="pDvqmDB">firm (instance) on memory</param>
        internal DvqmDB(IntPtr pDvqmDB)
        {
            // A zero handle is rejected here, so every instance always holds a non-zero native
            // pointer and the accessors never pass null to the library.
            if (pDvqmDB == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pDvqmDB;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="dvqmDB"></param>
        protected DvqmDB(DvqmDB dvqmDB)
        {
            if (dvqmDB == null)
            {
                throw new ArgumentNullException("dvqmDB", "オブジェクトがnull");
            }

            // The copy shares the same native pointer rather than duplicating the native object;
            // both wrappers refer to one instance and neither owns or frees it.
            this.CppObjPtr = dvqmDB.CppObjPtr;
        }

        /// <summary>
        /// get data manager to which this dynamics equalizer databas e belongs 
        /// </summary>
        public DatabaseManager Parent
        {
            get
            {
                IntPtr res = VDM_DvqmDB_parent(CppObjPtr);
                // A zero result from the library means no parent; it is mapped to null because the
                // constructor would throw on a zero handle.
                return res != IntPtr.Zero ? new DatabaseManager(res) : null;
            }
        }

        /// <summary>
        /// company ID string
        /// </summary>
        public string CompID => Marshal.PtrToStringUni(VDM_DvqmDB_compID(CppObjPtr)) ?? string.Empty;

        /// <summary>
        /// Language ID
        /// </summary>
        public Int32 LangID => VDM_DvqmDB_langID(CppObjPtr);

        /// <summary>
        /// Database folder path
        /// </summary>
        public string Path => Marshal.PtrToStringUni(VDM_DvqmDB_path(CppObjPtr)) ?? string.Empty;

        /// <summary>
        /// Number of supported voice bank IDs
        /// </summary>
        public ulong NumVoiceBankIDs => Interop.ValidCountFromUIntPtr(VDM_DvqmDB_numVoiceBankIDs(CppObjPtr));

        /// <summary>
        /// ID to distinguish the voice equalizer database in each voice bank
        /// </summary>
        public Int32 ID => VDM_DvqmDB_id(CppObjPtr);

        /// <summary>
        /// Get the version of this dynamics equalizer database
        /// </summary>
        /// <param name="major">out Integer of major version</param>
        /// <param name="minor">out Integer of minor version</param>
        /// <param name="revision">out Integer of revision</param>
        /// <returns>true if successful and false if failed</returns>
        public bool GetVersion(out Int32 major, out Int32 minor, out Int32 revision)
        {
            // The out values are only meaningful when this returns true.
            return VDM_DvqmDB_version(CppObjPtr, out major, out minor, out revision);
        }

        /// <summary>
        /// Get the voice bank ID on specified index
        /// </summary>
        /// <param name="index">Index of voice bank ID</param>
        /// <returns>voice bank ID on specified index</returns>
        public string GetVoiceBankID(ulong index)
        {
            // The ulong index is cast to UIntPtr; unlike the other string getters, a null native
            // result is returned as null here, not as an empty string.
            return Marshal.PtrToStringUni(VDM_DvqmDB_voiceBankID(CppObjPtr, (UIntPtr)index));
        }

        /// <summary>
        /// Get number of supported dynamics equalizer properties
        /// </summary>
        /// <param name="isAttack">If true, target is attack, or sustain</param>
        /// <returns>Number of supported dynamics equalizer properties</returns>
        public ulong NumDvqmProperties(bool isAttack)
        {
            return Interop.ValidCountFromUIntPtr(VDM_DvqmDB_numDvqmProperties(CppObjPtr, isAttack));
        }

        /// <summary>
        /// Get the dynamics equalizer property on specified index
        /// </summary>
        /// <param name="isAttack">If true, target is attack, or sustain</param>
        /// <param name="index">Index of dynamics equalizer property </param>
        /// <returns>Dynamics equalizer property on specified index, null if failed</returns>
        public DvqmProperty GetDvqmPropertyByIndex(bool isAttack, ulong index)
        {
            // The index is only valid below NumDvqmProperties for the same isAttack value; a zero
            // result from the library becomes null.
            IntPtr res = VDM_DvqmDB_dvqmPropertyByIndex(CppObjPtr, isAttack, (UIntPtr)index);
            return res != IntPtr.Zero ? new DvqmProperty(res) : null;
        }

        /// <summary>
        /// Get the dynamics equalizer property on specified index
        /// </summary>
        /// <param name="isAttack">If true, target is attack, or sustain</param>
        /// <param name="id">Dynamics equalizer property ID</param>
        /// <returns>Dynamics equalizer property on specfied index, null if failed</returns>
        public DvqmProperty GetDvqmPropertyByID(bool isAttack, Int32 id)
        {
            // Looks up by property ID, not position, within the attack or sustain list chosen by
            // isAttack.
            IntPtr res = VDM_DvqmDB_dvqmPropertyByID(CppObjPtr, isAttack, id);
            return res != IntPtr.Zero ? new DvqmProperty(res) : null;
        }
    }
}
