/*
 * Wraps a native voice bank handle from the "vdm" library and reads its identity strings, version,
 * language IDs, parameters, licenses and availability flags, with one native call on each property
 * access. String results are read as UTF-16 and become empty strings when the native side returns
 * a zero pointer. Indexed items are wrapped on demand and are null when the native side returns
 * zero. The language queries build on each other: LangIDs walks LangIDByIndex up to LangIDSize,
 * ContainsLangID searches that list, and ContainsAllLangIDs calls ContainsLangID once per ID. The
 * tools region derives MajorVersion from Version, DirectoryPath from Path and that version, and
 * GetImagePath from DirectoryPath by scanning the folder on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    public class VoiceBank
    {
        #region interop_method

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_parent")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_parent(IntPtr voiceBankHandle);


        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_compID")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_compID(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_drp")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_drp(IntPtr voiceBankHandle);

        /// <summary>
        /// Fills major, minor and revision through its ref arguments; MajorVersion treats a false
        /// result as "no version known".
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_version")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]

        extern static bool VDM_VoiceBank_version(IntPtr voiceBankHandle, ref int major, ref int minor, ref int revision);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_componentName")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_componentName(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_path")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_path(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_date")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_date(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_name")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_name(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_nativeLangID")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static int VDM_VoiceBank_nativeLangID(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_langIDSize")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static UIntPtr VDM_VoiceBank_langIDSize(IntPtr voiceBankHandle);

        /// <summary>
        /// Returns a raw int for the given index; LangIDs treats negative results as entries to
        /// drop.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_langIDByIndex")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static int VDM_VoiceBank_langIDByIndex(IntPtr voiceBankHandle, UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_singerID")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static int VDM_VoiceBank_singerID(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_npIndex")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static int VDM_VoiceBank_npIndex(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_numParameters")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static UIntPtr VDM_VoiceBank_numParameters(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_parameter")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_parameter(IntPtr voiceBankHandle, UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_numLicenses")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static UIntPtr VDM_VoiceBank_numLicenses(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_license")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_license(IntPtr voiceBankHandle, UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_defaultStyleID")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_defaultStyleID(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_groupName")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        extern static IntPtr VDM_VoiceBank_groupName(IntPtr voiceBankHandle);

        #region internal_flag
        /// <summary>
        /// The imports in this region are private and are reached only through the matching public
        /// properties further down.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_isAvailableInSequence")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        extern static private bool VDM_VoiceBank_isAvailableInSequence(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_isAvailableForVoiceChanger")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        extern static private bool VDM_VoiceBank_isAvailableForVoiceChanger(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_isSynthesizableVersion")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        extern static private bool VDM_VoiceBank_isSynthesizableVersion(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_isVersionTooOld")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        extern static private bool VDM_VoiceBank_isVersionTooOld(IntPtr voiceBankHandle);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_isVersionTooNew")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        extern static private bool VDM_VoiceBank_isVersionTooNew(IntPtr voiceBankHandle);
        #endregion

        /// <summary>
        /// Like the other bool imports, this import marshals its result as a one-byte bool.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VDM_VoiceBank_setDefault")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        extern static private bool VDM_VoiceBank_setDefault(IntPtr voiceBankHandle, VDMVoiceBankType type = VDMVoiceBankType.Dse);

        #endregion

        /// <summary>
        /// A null wrapper casts to IntPtr.Zero rather than throwing.
        /// </summary>
        public static explicit operator IntPtr(VoiceBank obj)
        {
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        /// <summary>
        /// The native handle, assigned once by a constructor and passed to every native call in
        /// this class.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Rejects a zero pointer, so every wrapper built from native code holds a nonzero handle.
        /// </summary>
        internal VoiceBank(IntPtr pVoiceBank)
        {
            if (pVoiceBank == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pVoiceBank;
        }

        /// <summary>
        /// Lets subclasses wrap the same native voice bank by copying the handle value; no second
        /// native object is made.
        /// </summary>
        protected VoiceBank(VoiceBank voiceBank)
        {
            if (voiceBank == null)
            {
                throw new ArgumentNullException(nameof(voiceBank), "オブジェクトがnull");
            }

            CppObjPtr = voiceBank.CppObjPtr;
        }


        public DatabaseManager Parent
        {
            get
            {
                // A new DatabaseManager wrapper is built on each read, and the result is null when
                // the native side returns zero.
                IntPtr p = VDM_VoiceBank_parent(CppObjPtr);
                return p != IntPtr.Zero ? new DatabaseManager(p) : null;
            }
        }

        public string CompID
        {
            get
            {
                // Like the other string getters here, this maps a zero native pointer to an empty
                // string, never to null.
                return Marshal.PtrToStringUni(VDM_VoiceBank_compID(CppObjPtr)) ?? string.Empty;
            }
        }

        public string Drp
        {
            get
            {
                return Marshal.PtrToStringUni(VDM_VoiceBank_drp(CppObjPtr)) ?? string.Empty;
            }
        }

        public string ComponentName
        {
            get
            {
                return Marshal.PtrToStringUni(VDM_VoiceBank_componentName(CppObjPtr)) ?? string.Empty;
            }
        }

        public string Path
        {
            get
            {
                return Marshal.PtrToStringUni(VDM_VoiceBank_path(CppObjPtr)) ?? string.Empty;
            }
        }

        public string Date
        {
            get
            {
                return Marshal.PtrToStringUni(VDM_VoiceBank_date(CppObjPtr)) ?? string.Empty;
            }
        }

        public string Name
        {
            get
            {
                return Marshal.PtrToStringUni(VDM_VoiceBank_name(CppObjPtr)) ?? string.Empty;
            }
        }

        public int NativeLangID
        {
            get
            {
                return VDM_VoiceBank_nativeLangID(CppObjPtr);
            }
        }

        public ulong LangIDSize
        {
            get
            {
                // Asks the native side on every access; LangIDs reads this once per loop pass.
                return Interop.ValidCountFromUIntPtr(VDM_VoiceBank_langIDSize(CppObjPtr));
            }
        }

        public List<int> LangIDs
        {
            get
            {
                List<int> langIDs = new List<int>();
                // The loop re-evaluates LangIDSize on each pass, so a list of n entries costs n +
                // 1 count calls plus n index calls.
                for (ulong i = 0; i < LangIDSize; ++i)
                {
                    int langID = LangIDByIndex(i);
                    // Skips negative results; for example, index results 0, -1, 3 give the list
                    // [0, 3]. Duplicate IDs are kept.
                    if (0 <= langID)
                    {
                        langIDs.Add(langID);
                    }
                }
                return langIDs;
            }
        }

        public int LangIDByIndex(ulong index)
        {
            return VDM_VoiceBank_langIDByIndex(CppObjPtr, (UIntPtr)index);
        }

        /// <summary>
        /// A null list gives false, but an empty list gives true, because All is true when there
        /// are no elements.
        /// </summary>
        public bool ContainsAllLangIDs(List<int> langIDs)
        {
            if(langIDs == null)
            {
                return false;
            }

            // Each ID calls ContainsLangID, which rebuilds LangIDs from native calls, so checking
            // k IDs walks the native list k times.
            return langIDs.All((langID) => ContainsLangID(langID));
        }

        public bool ContainsLangID(int langID)
        {
            // Rebuilds the list from the native side on every call, so the answer reflects the
            // current native state.
            return LangIDs.Contains(langID);
        }

        public int SingerID
        {
            get
            {
                return VDM_VoiceBank_singerID(CppObjPtr);
            }
        }

        public int NPIndex
        {
            get
            {
                return VDM_VoiceBank_npIndex(CppObjPtr);
            }
        }

        public ulong NumParameters
        {
            get
            {
                return Interop.ValidCountFromUIntPtr(VDM_VoiceBank_numParameters(CppObjPtr));
            }
        }

        public VoiceParameter Parameter(ulong index)
        {
            IntPtr p = VDM_VoiceBank_parameter(CppObjPtr, (UIntPtr)index);
            // A zero pointer yields null, so a result is not guaranteed even when the index is
            // below NumParameters.
            return p != IntPtr.Zero ? new VoiceParameter(p) : null;
        }

        public ulong NumLicenses
        {
            get
            {
                return Interop.ValidCountFromUIntPtr(VDM_VoiceBank_numLicenses(CppObjPtr));
            }
        }

        public License License(ulong index)
        {
            IntPtr p = VDM_VoiceBank_license(CppObjPtr, (UIntPtr)index);
            // Works like Parameter: the wrapper is created only for a nonzero pointer, and
            // otherwise the result is null.
            return p != IntPtr.Zero ? new License(p) : null;
        }

        public string DefaultStyleID
        {
            get
            {
                return Marshal.PtrToStringUni(VDM_VoiceBank_defaultStyleID(CppObjPtr)) ?? string.Empty;
            }
        }

        public string GroupName
        {
            get
            {
                return Marshal.PtrToStringUni(VDM_VoiceBank_groupName(CppObjPtr)) ?? string.Empty;
            }
        }

        public bool Version(ref int major, ref int minor, ref int revision)
        {
            // Passes the caller's variables straight through; the native side fills them, and the
            // return value reports whether it did.
            return VDM_VoiceBank_version(CppObjPtr, ref major, ref minor, ref revision);
        }

        #region internal_flag

        public bool IsAvailableInSequence
        {
            get
            {
                return VDM_VoiceBank_isAvailableInSequence(CppObjPtr);
            }
        }

        public bool IsAvailableForVoiceChanger
        {
            get
            {
                return VDM_VoiceBank_isAvailableForVoiceChanger(CppObjPtr);
            }
        }

        public bool IsSynthesizableVersion
        {
            get
            {
                return VDM_VoiceBank_isSynthesizableVersion(CppObjPtr);
            }
        }

        public bool IsVersionTooOld
        {
            get
            {
                return VDM_VoiceBank_isVersionTooOld(CppObjPtr);
            }
        }

        public bool IsVersionTooNew
        {
            get
            {
                return VDM_VoiceBank_isVersionTooNew(CppObjPtr);
            }
        }

        /// <summary>
        /// The name shown in lists: a bank this version cannot synthesize carries the reason after
        /// its name.
        /// </summary>
        public string GetNameWithUnavailableReason()
        {
            return IsSynthesizableVersion ? Name : $"{Name} ({Properties.Resources.VerifyLicense_UnsynthesizableVersion})";
        }

        /// <summary>
        /// Forwards the type argument, which defaults to Dse in both this method and the import,
        /// and returns the native success flag.
        /// </summary>
        public bool SetDefault(VDMVoiceBankType type = VDMVoiceBankType.Dse)
        {
            return VDM_VoiceBank_setDefault(CppObjPtr, type);
        }

        #endregion

        #region tools
        /// <summary>
        /// Gives null when Version reports failure; the minor and revision values are read but
        /// discarded.
        /// </summary>
        public int? MajorVersion
        {
            get
            {
                int major = 0;
                int minor = 0;
                int revision = 0;

                if (Version(ref major, ref minor, ref revision) == false)
                {
                    return null;
                }

                return major;
            }
        }

        public string DirectoryPath
        {
            get
            {
                // A bank with no path has no folder, so the result is empty before any version
                // call is made.
                if (string.IsNullOrEmpty(Path))
                {
                    return string.Empty;
                }

                int? major = MajorVersion;

                // Without a known major version the code cannot tell which layout Path uses, so
                // the result is empty.
                if (major == null)
                {
                    return string.Empty;
                }

                // For major versions 6 and above, Path is returned as the folder itself; for 5 and
                // below, the folder is the parent of Path (for example, dir/sub/file gives
                // dir/sub).
                if (major > 5)
                {
                    return Path;
                }

                string directoryPath;
                try
                {
                    // GetDirectoryName returns null for a root path, and the ?? turns that into
                    // empty. Paths with bad characters or too great a length land in the catch and
                    // also give an empty string.
                    directoryPath = System.IO.Path.GetDirectoryName(Path) ?? string.Empty;
                }
                catch (Exception e) when (e is ArgumentException || e is System.IO.PathTooLongException)
                {
                    directoryPath = string.Empty;
                }

                return directoryPath;
            }
        }

        /// <summary>
        /// The voice bank's picture: the first image file (by name, PNG before JPEG and BMP) in its
        /// folder. Empty when the folder is unknown or missing, or holds no image.
        /// </summary>
        public string GetImagePath()
        {
            string directoryPath = DirectoryPath;
            // Directory.Exists is false for a missing folder and also when the folder cannot be
            // accessed, so both cases give an empty string.
            if (string.IsNullOrEmpty(directoryPath) || !System.IO.Directory.Exists(directoryPath))
            {
                return string.Empty;
            }
            // The pattern order sets the priority, so any PNG wins over every JPEG or BMP,
            // whatever their names.
            foreach (string pattern in new[] { "*.png", "*.jpg", "*.jpeg", "*.bmp" })
            {
                // Sorting by ordinal, case-insensitive name makes the choice independent of the
                // order in which the file system enumerates files.
                string? imagePath = System.IO.Directory.EnumerateFiles(directoryPath, pattern)
                    .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault();
                if (imagePath != null)
                {
                    return imagePath;
                }
            }
            return string.Empty;
        }
        #endregion
    }
}
