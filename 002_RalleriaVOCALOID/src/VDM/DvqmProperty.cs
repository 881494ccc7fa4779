/*
 * Wraps one native dynamics equalizer property from the vdm library behind a raw pointer and
 * answers each read by calling into the library again rather than caching. Each level name takes
 * two native calls: one for the buffer length, then one to fill a StringBuilder of that size.
 * LevelNames gathers the names in level order, and CompareTo uses them to sort properties by their
 * joined names. Every getter passes the same pointer, which a constructor sets once and nothing in
 * this class releases.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// Dynamics equalizer property
    /// </summary>
    public class DvqmProperty : IComparable
    {
        #region DLLImport

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DvqmProperty_parent(IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VDM_DvqmProperty_isAttack(IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern Int32 VDM_DvqmProperty_id(IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VDM_DvqmProperty_numLevelNames(IntPtr dvqmProperty);

        /// <summary>
        /// Takes a signed IntPtr index, unlike the UIntPtr index of the keyword call; its result is
        /// the buffer length GetLevelName passes to the next call.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DvqmProperty_levelNameWordCount(IntPtr dvqmProperty, IntPtr size_t_index);

        /// <summary>
        /// Fills the caller-allocated StringBuilder, whose size in characters is given by size, and
        /// returns false on failure; the [Out] LPWStr marshaling copies the text back after the
        /// call.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VDM_DvqmProperty_levelName(IntPtr cppobjptr, IntPtr size_t_index, [Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, Int32 size);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VDM_DvqmProperty_hasVibrato(IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VDM_DvqmProperty_canSpeedControl(IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VDM_DvqmProperty_numKeywords(IntPtr dvqmProperty);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DvqmProperty_keyword(IntPtr dvqmProperty, UIntPtr size_t_index);

        #endregion DLLImport

        /// <summary>
        /// default operator
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static explicit operator IntPtr(DvqmProperty obj)
        {
            // A null wrapper converts to IntPtr.Zero instead of throwing a NullReferenceException.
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
        /// <param name="pDvqmProperty">firm (instance) on memory</param>
        internal DvqmProperty(IntPtr pDvqmProperty)
        {
            // Rejects a zero pointer so every later native call gets a non-null handle.
            if (pDvqmProperty == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pDvqmProperty;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="dvqmProperty"></param>
        protected DvqmProperty(DvqmProperty dvqmProperty)
        {
            if (dvqmProperty == null)
            {
                throw new ArgumentNullException("dvqmProperty", "オブジェクトがnull");
            }

            // The copy shares the same native pointer rather than duplicating the native object,
            // so both wrappers read the same property.
            this.CppObjPtr = dvqmProperty.CppObjPtr;
        }

        /// <summary>
        /// Compare for list sorting
        /// </summary>
        /// <param name="obj">objcet to compare)</param>
        /// <returns>result</returns>
        public int CompareTo(object obj)
        {
            // Starts empty so that a null argument or an object of another type compares as an
            // empty string, and any property with a non-empty name list sorts after it.
            List<string> parent = new List<string>();
            DvqmProperty dvqmProperty = obj as DvqmProperty;
            if (dvqmProperty != null)
            {
                parent = dvqmProperty.LevelNames;
            }

            // Joins each side's names with single spaces and compares ordinally, ignoring case, so
            // ["Soft","Strong"] against ["soft","strong"] returns 0; each call queries the native
            // library for both lists.
            return string.Compare(string.Join(" ", this.LevelNames), string.Join(" ", parent), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// get dynamics equalizer database to which this dynamics equalizer property belongs 
        /// </summary>
        public DvqmDB Parent
        {
            get
            {
                IntPtr res = VDM_DvqmProperty_parent(CppObjPtr);
                // A new wrapper is built on every read, so two reads give distinct objects over
                // the same native database.
                return res != IntPtr.Zero ? new DvqmDB(res) : null;
            }
        }

        /// <summary>
        /// Is target attack?
        /// </summary>
        public bool IsAttack => VDM_DvqmProperty_isAttack(CppObjPtr);

        /// <summary>
        /// id
        /// </summary>
        public Int32 ID => VDM_DvqmProperty_id(CppObjPtr);

        /// <summary>
        /// Number of supported dynamics equalizer levels
        /// </summary>
        public ulong NumLevelNames => Interop.ValidCountFromUIntPtr(VDM_DvqmProperty_numLevelNames(CppObjPtr));

        /// <summary>
        /// Has this dynamics equalizer property a vibrato?
        /// </summary>
        public bool HasVibrato => VDM_DvqmProperty_hasVibrato(CppObjPtr);

        /// <summary>
        /// Can this dynamics equalizer property control speed?
        /// </summary>
        public bool CanSpeedControl => VDM_DvqmProperty_canSpeedControl(CppObjPtr);

        /// <summary>
        /// Number of supported keywords
        /// </summary>
        public ulong NumKeywords => Interop.ValidCountFromUIntPtr(VDM_DvqmProperty_numKeywords(CppObjPtr));

        /// <summary>
        /// all Dynamics equalizer level names
        /// </summary>
        public List<string> LevelNames
        {
            get
            {
                List<string> names = new List<string>();
                // Starts at zero and re-reads NumLevelNames through the native library on each
                // loop test, so a count of 3 yields levels 0, 1 and 2.
                for (ulong i = NumLevelNames - NumLevelNames; i < NumLevelNames; ++i)
                {
                    string name = GetLevelName(i);
                    // Empty names, from a zero length or a failed fetch, are dropped, so a
                    // position in the list need not equal the level index.
                    if (!string.IsNullOrEmpty(name))
                    {
                        names.Add(name);
                    }
                }
                return names;
            }
        }

        /// <summary>
        /// Dynamics Equalizer level name
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public string GetLevelName(ulong level)
        {
            IntPtr levelnameWordCountPtr = VDM_DvqmProperty_levelNameWordCount(CppObjPtr, (IntPtr)level);
            // Narrows the pointer-sized count to Int32 on both 32-bit and 64-bit processes,
            // because StringBuilder and the native size parameter take an int.
            var count = System.IntPtr.Size == 4 ? levelnameWordCountPtr.ToInt32() : (Int32)levelnameWordCountPtr.ToInt64();

            // 文字列がない場合
            if (count == 0)
            {
                return string.Empty;
            }

            // Capacity and the size argument are both count: a count of 6 allocates room for 6
            // characters and tells the native side the buffer holds 6.
            var builder = new StringBuilder(count);
            if (VDM_DvqmProperty_levelName(CppObjPtr, (IntPtr)level, builder, count))
            {
                return builder.ToString();
            }
            // A failed native fill is reported like a missing name, as an empty string and not
            // null.
            return string.Empty;
        }

        /// <summary>
        /// Get the keyword on specified index
        /// </summary>
        /// <param name="index">keyword index</param>
        /// <returns>keyword</returns>
        public string GetKeyword(ulong index)
        {
            // Unlike GetLevelName, this reads the native UTF-16 string directly with no fallback,
            // so a zero pointer yields null.
            return Marshal.PtrToStringUni(VDM_DvqmProperty_keyword(CppObjPtr, (UIntPtr)index));
        }
    }
}
