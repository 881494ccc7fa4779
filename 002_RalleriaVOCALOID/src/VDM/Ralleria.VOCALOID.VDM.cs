/*
 * Wraps a native voice-database manager from the "vdm" library in a managed class and layers
 * lookup and fallback logic over its flat C functions. DatabaseManagerIF.CreateDatabaseManager is
 * the entry point: it asks the native side for a manager handle and returns a DatabaseManager only
 * when that call reports success. Each DatabaseManager holds one native pointer, and every query
 * passes that pointer to a Cdecl export. A non-null pointer result is wrapped in a new VoiceBank,
 * VibratoBank, DvqmDB or XSynthGroup object. The list and fallback helpers call these
 * count-and-index exports in loops, so their cost grows with the database size. Dispose or the
 * finalizer releases the native object, after which the count properties report zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Windows;
namespace Ralleria.VOCALOID.VDM {
    #region VDM
    /// <summary>
    /// Owns a single native manager pointer for its lifetime. Queries for voice banks (DSE or DNN
    /// type), vibrato banks, DVQM databases and cross-synthesis groups go through that pointer, and
    /// the higher-level helpers are built from these by linear scans.
    /// </summary>
    public sealed class DatabaseManager : IDisposable {
        /// <summary>
        /// The native function returns a one-byte boolean, so U1 marshalling is needed instead of
        /// the default four-byte BOOL.
        /// </summary>
        [DllImport("vdm", EntryPoint = "VDM_hasDatabaseManager", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VDM_hasDatabaseManager(IntPtr manager);

        #region GCによる操作
        /// <summary>
        /// Releases the native manager. Dispose and the finalizer each call it, then clear the
        /// pointer.
        /// </summary>
        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_destroy", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VDM_DatabaseManager_destroy(IntPtr manager);
        #endregion

        /// <summary>
        /// Returns a pointer to a UTF-16 string, which AppID reads with PtrToStringUni.
        /// </summary>
        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_appID", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DatabaseManager_appID(IntPtr manager);

        #region DSE
        /// <summary>
        /// size_t counts come back as UIntPtr. The type argument selects DSE or DNN banks and
        /// defaults to DSE when left out.
        /// </summary>
        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_numVoiceBanks", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VDM_DatabaseManager_numVoiceBanks(IntPtr manager, VDMVoiceBankType type = VDMVoiceBankType.Dse);

        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_defaultVoiceBank", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DatabaseManager_defaultVoiceBank(IntPtr manager, VDMVoiceBankType type = VDMVoiceBankType.Dse);

        /// <summary>
        /// The index is a native size_t. A zero pointer result means there is no bank at that
        /// index.
        /// </summary>
        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_voiceBankByIndex", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DatabaseManager_voiceBankByIndex(IntPtr manager, UIntPtr size_t_index, VDMVoiceBankType type = VDMVoiceBankType.Dse);

        /// <summary>
        /// compID is marshalled as a null-terminated UTF-16 string for the duration of the call.
        /// </summary>
        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_voiceBankByCompID", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DatabaseManager_voiceBankByCompID(IntPtr manager, [In, MarshalAs(UnmanagedType.LPWStr)] string compID, VDMVoiceBankType type = VDMVoiceBankType.Dse);

        /// <summary>
        /// Looks up a bank by the bs and pc integer pair, which the code passes through unchanged.
        /// </summary>
        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_voiceBankByBSPC", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DatabaseManager_voiceBankByBSPC(IntPtr manager, int bs, int pc, VDMVoiceBankType type = VDMVoiceBankType.Dse);

        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_numVibratoBanks", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VDM_DatabaseManager_numVibratoBanks(IntPtr manager);

        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_vibratoBank", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DatabaseManager_vibratoBank(IntPtr manager, UIntPtr size_t_index);

        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_numDvqmDBs", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VDM_DatabaseManager_numDvqmDBs(IntPtr manager);

        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_dvqmDBByIndex", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DatabaseManager_dvqmDBByIndex(IntPtr manager, UIntPtr size_t_index);

        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_dvqmDBByID", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DatabaseManager_dvqmDBByID(IntPtr manager, int id);

        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_numXSynthGroups", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VDM_DatabaseManager_numXSynthGroups(IntPtr manager);

        [DllImport("vdm", EntryPoint = "VDM_DatabaseManager_xSynthGroup", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VDM_DatabaseManager_xSynthGroup(IntPtr manager, UIntPtr size_t_index);
        #endregion

        // explicit : 明示
        public static explicit operator IntPtr(DatabaseManager? obj) => obj?.cppObjPtr ?? IntPtr.Zero;
        /// <summary>
        /// IntPtr.Zero means no native object is attached. The count properties check for it and
        /// return 0, which makes every index loop below run zero times.
        /// </summary>
        private IntPtr cppObjPtr = IntPtr.Zero;
        /// <summary>
        /// Only code in this assembly can construct a manager. A zero handle throws
        /// ArgumentException, and CreateDatabaseManager catches that and turns it into a null
        /// result.
        /// </summary>
        internal DatabaseManager(IntPtr pDatabaseManager) {
            if (pDatabaseManager == IntPtr.Zero) {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            cppObjPtr = pDatabaseManager;
        }

        #region GCによる操作
        /// <summary>
        /// Destroys the native object, clears the pointer so later counts read 0, and suppresses
        /// the finalizer so destroy is not called a second time.
        /// </summary>
        public void Dispose() {
            VDM_DatabaseManager_destroy(cppObjPtr);
            cppObjPtr = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~DatabaseManager() {
            VDM_DatabaseManager_destroy(cppObjPtr);
            cppObjPtr = IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// A zero string pointer makes PtrToStringUni return null, which is mapped to an empty
        /// string.
        /// </summary>
        public string AppID {
            get {
                return Marshal.PtrToStringUni(VDM_DatabaseManager_appID(cppObjPtr)) ?? string.Empty;
            }
        }

        #region DSE
        /// <summary>
        /// Counts DSE banks. The value goes through Interop.ValidCountFromUIntPtr before it bounds
        /// the index loops in this class.
        /// </summary>
        public ulong NumVoiceBanks {
            get {
                return cppObjPtr == IntPtr.Zero ? 0U : Interop.ValidCountFromUIntPtr(VDM_DatabaseManager_numVoiceBanks(cppObjPtr, VDMVoiceBankType.Dse));
            }
        }

        public ulong NumAiVoiceBanks {
            get {
                return cppObjPtr == IntPtr.Zero ? 0U : Interop.ValidCountFromUIntPtr(VDM_DatabaseManager_numVoiceBanks(cppObjPtr, VDMVoiceBankType.Dnn));
            }
        }

        /// <summary>
        /// Each read calls the native side again and returns a new wrapper, or null when no default
        /// exists. The fallback helpers below read it several times per call.
        /// </summary>
        public VoiceBank? DefaultVoiceBank {
            get {
                IntPtr ptr = VDM_DatabaseManager_defaultVoiceBank(cppObjPtr, VDMVoiceBankType.Dse);
                return ptr != IntPtr.Zero ? new VoiceBank(ptr) : null;
            }
        }

        public VoiceBank? DefaultAiVoiceBank {
            get {
                IntPtr ptr = VDM_DatabaseManager_defaultVoiceBank(cppObjPtr, VDMVoiceBankType.Dnn);
                return ptr != IntPtr.Zero ? new VoiceBank(ptr) : null;
            }
        }

        public ulong NumVibratoBanks {
            get {
                return cppObjPtr == IntPtr.Zero ? 0U : Interop.ValidCountFromUIntPtr(VDM_DatabaseManager_numVibratoBanks(cppObjPtr));
            }
        }

        public ulong NumDvqmDBs {
            get {
                return cppObjPtr == IntPtr.Zero ? 0U : Interop.ValidCountFromUIntPtr(VDM_DatabaseManager_numDvqmDBs(cppObjPtr));
            }
        }

        public ulong NumXSynthGroups {
            get {
                return cppObjPtr == IntPtr.Zero ? 0U : Interop.ValidCountFromUIntPtr(VDM_DatabaseManager_numXSynthGroups(cppObjPtr));
            }
        }

        /// <summary>
        /// Checks the passed manager, not this instance. A null argument returns false without
        /// calling native code.
        /// </summary>
        public bool HasDatabaseManager(DatabaseManager? manager) {
            return manager != null && VDM_hasDatabaseManager(manager.cppObjPtr);
        }

        /// <summary>
        /// Returns null when the native side has no bank at the index for the given type.
        /// </summary>
        public VoiceBank? GetVoiceBankByIndex(ulong index, VDMVoiceBankType type = VDMVoiceBankType.Dse) {
            IntPtr ptr = VDM_DatabaseManager_voiceBankByIndex(cppObjPtr, (UIntPtr)index, type);
            return ptr != IntPtr.Zero ? new VoiceBank(ptr) : null;
        }

        /// <summary>
        /// The search is by component ID within one bank type, so the same ID can resolve under DSE
        /// and not under DNN.
        /// </summary>
        public VoiceBank? GetVoiceBankByCompID(string compID, VDMVoiceBankType type = VDMVoiceBankType.Dse) {
            IntPtr ptr = VDM_DatabaseManager_voiceBankByCompID(cppObjPtr, compID, type);
            return ptr != IntPtr.Zero ? new VoiceBank(ptr) : null;
        }

        public VoiceBank? GetVoiceBankByBSPC(int bs, int pc, VDMVoiceBankType type = VDMVoiceBankType.Dse) {
            IntPtr ptr = VDM_DatabaseManager_voiceBankByBSPC(cppObjPtr, bs, pc, type);
            return ptr != IntPtr.Zero ? new VoiceBank(ptr) : null;
        }

        public VibratoBank? GetVibratoBank(ulong index) {
            IntPtr ptr = VDM_DatabaseManager_vibratoBank(cppObjPtr, (UIntPtr)index);
            return ptr != IntPtr.Zero ? new VibratoBank(ptr) : null;
        }

        public DvqmDB? GetDvqmDBByIndex(ulong index) {
            IntPtr ptr = VDM_DatabaseManager_dvqmDBByIndex(cppObjPtr, (UIntPtr)index);
            return ptr != IntPtr.Zero ? new DvqmDB(ptr) : null;
        }

        public DvqmDB? GetDvqmDBByID(int id) {
            IntPtr ptr = VDM_DatabaseManager_dvqmDBByID(cppObjPtr, id);
            return ptr != IntPtr.Zero ? new DvqmDB(ptr) : null;
        }

        public XSynthGroup? GetXSynthGroup(ulong index) {
            IntPtr ptr = VDM_DatabaseManager_xSynthGroup(cppObjPtr, (UIntPtr)index);
            return ptr != IntPtr.Zero ? new XSynthGroup(ptr) : null;
        }

        /// <summary>
        /// Any type other than Dse or Dnn yields 0.
        /// </summary>
        public ulong GetNumVoiceBanks(VDMVoiceBankType type) {
            return type switch {
                VDMVoiceBankType.Dse => NumVoiceBanks,
                VDMVoiceBankType.Dnn => NumAiVoiceBanks,
                _ => 0UL,
            };
        }

        /// <summary>
        /// A null or empty ID, or an ID with no matching DNN bank, gives an empty string. It never
        /// gives null.
        /// </summary>
        public string GetAiVoiceBankName(string compID) {
            if (string.IsNullOrEmpty(compID)) {
                return string.Empty;
            }
            return GetVoiceBankByCompID(compID, VDMVoiceBankType.Dnn)?.Name ?? string.Empty;
        }

        public string GetVoiceBankName(string compID) {
            if (string.IsNullOrEmpty(compID)) {
                return string.Empty;
            }
            return GetVoiceBankByCompID(compID, VDMVoiceBankType.Dse)?.Name ?? string.Empty;
        }

        /// <summary>
        /// Collects DVQM databases that apply to the given voice bank: databases with no bank IDs
        /// apply to every bank, and the others must list the ID exactly (ordinal match). A null or
        /// empty ID returns an empty list.
        /// </summary>
        public List<DvqmDB> GetDvqmDBList(string vbCompID) {
            List<DvqmDB> list = new();
            if (string.IsNullOrEmpty(vbCompID)) {
                return list;
            }
            for (ulong i = 0; i < NumDvqmDBs; i++) {
                DvqmDB? dvqmDBByIndex = GetDvqmDBByIndex(i);
                if (dvqmDBByIndex is null) {
                    continue;
                }
                ulong num2 = dvqmDBByIndex.NumVoiceBankIDs;
                if (num2 == 0L) {
                    list.Add(dvqmDBByIndex);
                    continue;
                }
                // A database that lists the same bank ID more than once is added once per match.
                // For example, IDs ["A","A"] with vbCompID "A" add it twice.
                for (ulong j = 0; j < num2; j++) {
                    string voiceBankID = dvqmDBByIndex.GetVoiceBankID(j);
                    if (string.Compare(vbCompID, voiceBankID, StringComparison.Ordinal) == 0) {
                        list.Add(dvqmDBByIndex);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null when no database has that ID or when the database has no property for
        /// nameID.
        /// </summary>
        public DvqmProperty? GetDvqmProperty(bool isAttack, int dbID, int nameID) {
            DvqmDB? dvqmDBByID = GetDvqmDBByID(dbID);
            return dvqmDBByID?.GetDvqmPropertyByID(isAttack, nameID);
        }

        /// <summary>
        /// Gathers the distinct non-negative language IDs across all DNN banks, in first-seen
        /// order. A null bank at some index is skipped.
        /// </summary>
        public List<int> GetAvailableAiBankSelectList() {
            List<int> list = new();
            for (ulong i = 0; i < NumAiVoiceBanks; i++) {
                VoiceBank? voiceBank = GetVoiceBankByIndex(i, VDMVoiceBankType.Dnn);
                if (voiceBank is null) {
                    continue;
                }
                ulong langIDSize = voiceBank.LangIDSize;
                for (ulong j = 0; j < langIDSize; j++) {
                    int num = voiceBank.LangIDByIndex(j);
                    // Negative IDs are dropped. Contains is a linear check, so the list keeps its
                    // discovery order without duplicates.
                    if (0 <= num && !list.Contains(num)) {
                        list.Add(num);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same collection as the AI variant but over DSE banks, except that the whole result is
        /// discarded if any index yields a null bank.
        /// </summary>
        public List<int> GetAvailableBankSelectList() {
            List<int> list = new();
            for (ulong i = 0; i < NumVoiceBanks; i++) {
                VoiceBank? voiceBank = GetVoiceBankByIndex(i);
                if (voiceBank is null) {
                    // Returns an empty list even if earlier banks already added IDs.
                    return [];
                }
                ulong langIDSize = voiceBank.LangIDSize;
                for (ulong j = 0; j < langIDSize; j++) {
                    int num = voiceBank.LangIDByIndex(j);
                    if (0 <= num && !list.Contains(num)) {
                        list.Add(num);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds the DVQM property list for attack (isAttack true) or release properties.
        /// Properties from bank-specific databases matching compIDs come first, then those from
        /// databases with no bank IDs. A null or empty compIDs set returns an empty list.
        /// </summary>
        public List<DvqmProperty> GetAvailableDvqmPropertyList(HashSet<string>? compIDs, bool isAttack) {
            if (compIDs is null || !compIDs.Any()) {
                return [];
            }
            List<DvqmProperty> list = [];
            List<DvqmDB> list2 = [];
            for (ulong i = 0; i < NumDvqmDBs; i++) {
                DvqmDB? dvqmDBByIndex = GetDvqmDBByIndex(i);
                if (dvqmDBByIndex is null) {
                    continue;
                }
                ulong num2 = dvqmDBByIndex.NumVoiceBankIDs;
                // Databases with no bank IDs contribute all of their properties directly to the
                // trailing list, with no compID check.
                if (num2 == 0L) {
                    for (ulong j = 0; j < dvqmDBByIndex.NumDvqmProperties(isAttack); j++) {
                        DvqmProperty? dvqmPropertyByIndex = dvqmDBByIndex.GetDvqmPropertyByIndex(isAttack, j);
                        if (dvqmPropertyByIndex is not null) {
                            list.Add(dvqmPropertyByIndex);
                        }
                    }
                    continue;
                }
                for (ulong k = 0; k < num2; k++) {
                    string voiceBankID = dvqmDBByIndex.GetVoiceBankID(k);
                    // flag stays true only if every non-empty entry in compIDs equals this bank
                    // ID. Example: compIDs {"A"} and DB IDs ["A","B"] add the DB once (for "A").
                    // compIDs {"A","B"} never match a single ID, so the DB is not added. If every
                    // entry is empty, the DB is added once per ID.
                    bool flag = true;
                    foreach (string compID in compIDs) {
                        if (!string.IsNullOrEmpty(compID) && string.Compare(compID, voiceBankID, StringComparison.Ordinal) != 0) {
                            flag = false;
                            break;
                        }
                    }
                    if (flag) {
                        list2.Add(dvqmDBByIndex);
                    }
                }
            }
            // Orders matching databases by the display name of their first bank ID,
            // case-insensitively. A null database or a null first ID compares as equal.
            list2.Sort((DvqmDB? a, DvqmDB? b) => {
                if (a is null || b is null) {
                    return 0;
                }
                string? voiceBankID;
                if ((voiceBankID = a.GetVoiceBankID(0L)) is not null) {
                    string? voiceBankID2;
                    if ((voiceBankID2 = b.GetVoiceBankID(0L)) is not null) {
                        string voiceBankName = GetVoiceBankName(voiceBankID);
                        string voiceBankName2 = GetVoiceBankName(voiceBankID2);
                        return string.Compare(voiceBankName, voiceBankName2, StringComparison.OrdinalIgnoreCase);
                    }
                }
                return 0;
            });
            List<DvqmProperty> list3 = new();
            for (int l = 0; l < list2.Count; l++) {
                DvqmDB dvqmDB = list2[l];
                if (dvqmDB is null) {
                    continue;
                }
                ulong num4 = dvqmDB.NumDvqmProperties(isAttack);
                for (ulong m = 0; m < num4; m++) {
                    DvqmProperty? dvqmPropertyByIndex = dvqmDB.GetDvqmPropertyByIndex(isAttack, m);
                    // Skips properties whose keyword at index 1 is "Hidden_DVQM". Null properties
                    // are skipped too.
                    if (dvqmPropertyByIndex is not null && !(dvqmPropertyByIndex.GetKeyword(1L) == "Hidden_DVQM")) {
                        list3.Add(dvqmPropertyByIndex);
                    }
                }
            }
            // Each part is sorted with DvqmProperty's default comparison, then the generic part is
            // appended after the bank-specific part.
            list3.Sort();
            list.Sort();
            list3.AddRange(list);
            return list3;
        }

        /// <summary>
        /// Returns the first cross-synthesis group, in native index order, that contains the bank's
        /// component ID. It returns null if the bank or its ID is missing, or if no group contains
        /// it.
        /// </summary>
        public XSynthGroup? GetAvailableXSynthGroup(VoiceBank? voiceBank) {
            string? compID = voiceBank?.CompID;
            if (compID is null || string.IsNullOrEmpty(compID)) {
                return null;
            }
            List<XSynthGroup>? allXSynthGroupList = GetAllXSynthGroupList();
            if (allXSynthGroupList is null) {
                return null;
            }
            foreach (XSynthGroup item in allXSynthGroupList) {
                if (item is null) {
                    return null;
                }
                if (item.HasCompID(compID)) {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the group list by index. Null groups are left out, so the list can be shorter
        /// than NumXSynthGroups.
        /// </summary>
        private List<XSynthGroup> GetAllXSynthGroupList() {
            List<XSynthGroup> list = new();
            for (ulong i = 0; i < NumXSynthGroups; i++) {
                XSynthGroup? xSynthGroup = GetXSynthGroup(i);
                if (xSynthGroup is not null) {
                    list.Add(xSynthGroup);
                }
            }
            return list;
        }

        /// <summary>
        /// Gathers every other DSE bank that shares any cross-synthesis group with the given bank,
        /// across all groups that contain its ID.
        /// </summary>
        public List<VoiceBank> GetXSynthesizableVoiceBanks(VoiceBank? voiceBank) {
            List<VoiceBank> list = new();
            string? compID = voiceBank?.CompID;
            if (compID is null || string.IsNullOrEmpty(compID)) {
                return list;
            }
            for (ulong i = 0; i < NumXSynthGroups; i++) {
                XSynthGroup? xSynthGroup = GetXSynthGroup(i);
                if (xSynthGroup is not null && xSynthGroup.HasCompID(compID)) {
                    ulong size = xSynthGroup.Size;
                    for (ulong j = 0; j < size; j++) {
                        string? text = xSynthGroup.CompIDAt(j);
                        // Skips null IDs, the bank's own ID, and IDs already resolved into the
                        // list, so a bank in two shared groups appears once. IDs with no DSE bank
                        // are dropped.
                        if (text is not null && !(text == compID) && list.Find((VoiceBank x) => x.CompID == text) == null) {
                            VoiceBank? voiceBankByCompID = GetVoiceBankByCompID(compID: text, type: VDMVoiceBankType.Dse);
                            if (voiceBankByCompID is not null) {
                                list.Add(voiceBankByCompID);
                            }
                        }
                    }
                }
            }
            // Sorts by name, case-insensitively. A pair where either name is null compares as
            // equal.
            list.Sort((VoiceBank? a, VoiceBank? b) => {
                string? name = a?.Name;
                if (name != null) {
                    string? name2 = b?.Name;
                    if (name2 != null) {
                        return string.Compare(name, name2, StringComparison.OrdinalIgnoreCase);
                    }
                }
                return 0;
            });
            return list;
        }

        /// <summary>
        /// Picks a DNN bank through a fallback chain. First the exact ID if it is usable in
        /// sequence. Then, with aiLangIDs, the default bank if it covers all of them, else the
        /// first bank covering all. Then, for each ID in list order, the default or the first bank
        /// with that ID. Then the same two steps for langID. Finally the default, which may be
        /// null.
        /// </summary>
        public VoiceBank? GetAvailableInSequenceAiVoiceBank(string voiceBankID, List<int> aiLangIDs, int langID) {
            VoiceBank? voiceBankByCompID = GetVoiceBankByCompID(voiceBankID, VDMVoiceBankType.Dnn);
            // Only this first step checks IsAvailableInSequence. Banks returned by the later
            // language-based steps are returned without that check.
            if (voiceBankByCompID is not null && voiceBankByCompID.IsAvailableInSequence) {
                return voiceBankByCompID;
            }
            if (aiLangIDs is not null && aiLangIDs.Count > 0) {
                if (DefaultAiVoiceBank is not null && DefaultAiVoiceBank.ContainsAllLangIDs(aiLangIDs)) {
                    return DefaultAiVoiceBank;
                }
                voiceBankByCompID = GetVoiceBankByLangIDs(aiLangIDs, VDMVoiceBankType.Dnn);
                if (voiceBankByCompID is not null) {
                    return voiceBankByCompID;
                }
                foreach (int aiLangID in aiLangIDs) {
                    if (DefaultAiVoiceBank is not null && DefaultAiVoiceBank.ContainsLangID(aiLangID)) {
                        return DefaultAiVoiceBank;
                    }
                    voiceBankByCompID = GetVoiceBankByLangID(aiLangID, VDMVoiceBankType.Dnn);
                    if (voiceBankByCompID is not null) {
                        return voiceBankByCompID;
                    }
                }
            }
            if (DefaultAiVoiceBank is not null && DefaultAiVoiceBank.ContainsLangID(langID)) {
                return DefaultAiVoiceBank;
            }
            voiceBankByCompID = GetVoiceBankByLangID(langID, VDMVoiceBankType.Dnn);
            if (voiceBankByCompID is not null) {
                return voiceBankByCompID;
            }
            return DefaultAiVoiceBank;
        }

        /// <summary>
        /// DSE counterpart with a different order. The exact ID wins with no availability check.
        /// Next come the default bank, then the first bank containing langID. Then each aiLangID in
        /// order is tried the same way, and the default bank is returned last, possibly null.
        /// </summary>
        public VoiceBank? GetAvailableVoiceBank(string voiceBankID, int langID, List<int> aiLangIDs) {
            VoiceBank? voiceBankByCompID = GetVoiceBankByCompID(voiceBankID);
            if (voiceBankByCompID is not null) {
                return voiceBankByCompID;
            }
            if (DefaultVoiceBank is not null && DefaultVoiceBank.ContainsLangID(langID)) {
                return DefaultVoiceBank;
            }
            voiceBankByCompID = GetVoiceBankByLangID(langID);
            if (voiceBankByCompID is not null) {
                return voiceBankByCompID;
            }
            if (aiLangIDs is not null && aiLangIDs.Count > 0) {
                foreach (int aiLangID in aiLangIDs) {
                    if (DefaultVoiceBank is not null && DefaultVoiceBank.ContainsLangID(aiLangID)) {
                        return DefaultVoiceBank;
                    }
                    voiceBankByCompID = GetVoiceBankByLangID(aiLangID);
                    if (voiceBankByCompID is not null) {
                        return voiceBankByCompID;
                    }
                }
            }
            return DefaultVoiceBank;
        }

        /// <summary>
        /// Linear scan in native index order that returns the first bank with the language. Any
        /// type other than Dse is counted with the DNN bank count.
        /// </summary>
        public VoiceBank? GetVoiceBankByLangID(int langID, VDMVoiceBankType type = VDMVoiceBankType.Dse) {
            ulong num = ((type == VDMVoiceBankType.Dse) ? NumVoiceBanks : NumAiVoiceBanks);
            for (ulong i = 0; i < num; i++) {
                VoiceBank? voiceBankByIndex = GetVoiceBankByIndex(i, type);
                if (voiceBankByIndex is not null && voiceBankByIndex.ContainsLangID(langID)) {
                    return voiceBankByIndex;
                }
            }
            return null;
        }

        /// <summary>
        /// Like GetVoiceBankByLangID but needs a bank containing every listed ID. A null or empty
        /// list returns null without scanning.
        /// </summary>
        public VoiceBank? GetVoiceBankByLangIDs(List<int> langIDs, VDMVoiceBankType type = VDMVoiceBankType.Dse) {
            if (langIDs == null || langIDs.Count == 0) {
                return null;
            }
            ulong num = ((type == VDMVoiceBankType.Dse) ? NumVoiceBanks : NumAiVoiceBanks);
            for (ulong i = 0; i < num; i++) {
                VoiceBank? voiceBankByIndex = GetVoiceBankByIndex(i, type);
                if (voiceBankByIndex is not null && voiceBankByIndex.ContainsAllLangIDs(langIDs)) {
                    return voiceBankByIndex;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the DNN bank only when it exists and is usable in sequence. There is no language
        /// fallback, and an empty ID returns null.
        /// </summary>
        public VoiceBank? GetAvailableInSequenceAiVoiceBank(string voiceBankID) {
            if (!string.IsNullOrEmpty(voiceBankID)) {
                VoiceBank? voiceBankByCompID = GetVoiceBankByCompID(voiceBankID, VDMVoiceBankType.Dnn);
                if (voiceBankByCompID is not null && voiceBankByCompID.IsAvailableInSequence) {
                    return voiceBankByCompID;
                }
            }
            return null;
        }

        /// <summary>
        /// Same as the in-sequence lookup but gated on IsAvailableForVoiceChanger.
        /// </summary>
        public VoiceBank? GetAvailableForVoiceChangerAiVoiceBank(string voiceBankID) {
            if (!string.IsNullOrEmpty(voiceBankID)) {
                VoiceBank? voiceBankByCompID = GetVoiceBankByCompID(voiceBankID, VDMVoiceBankType.Dnn);
                if (voiceBankByCompID is not null && voiceBankByCompID.IsAvailableForVoiceChanger) {
                    return voiceBankByCompID;
                }
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Static entry points for creating a manager and for checking a manager handle. Unlike
    /// DatabaseManager, these imports leave the DLL search path at the runtime default.
    /// </summary>
    public static class DatabaseManagerIF {
        /// <summary>
        /// The native side writes its status into result, and the managed caller reads it after the
        /// call.
        /// </summary>
        [DllImport("vdm", EntryPoint = "VDM_createDatabaseManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VDM_createDatabaseManager([In, MarshalAs(UnmanagedType.LPWStr)] string appID, [In, MarshalAs(UnmanagedType.LPWStr)] string expDBDirPath, ref VDMError result);
        [DllImport("vdm", EntryPoint = "VDM_hasDatabaseManager", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VDM_hasDatabaseManager(IntPtr manager);

        /// <summary>
        /// An empty library path returns null before any native call. Any exception is swallowed
        /// and turned into null, including a zero handle rejected by the constructor or a failure
        /// to load the "vdm" library.
        /// </summary>
        public static DatabaseManager? CreateDatabaseManager(string appID, string expLibPath, ref VDMError result) {
            if (string.IsNullOrEmpty(expLibPath)) {
                return null;
            }
            try {
                DatabaseManager databaseManager = new(VDM_createDatabaseManager(appID, expLibPath, ref result));
                // Any nonzero status is treated as failure and gives null, even when a handle was
                // returned.
                return (int)result != 0 ? null : databaseManager;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// The explicit conversion gives the stored pointer. A null manager returns false without
        /// calling native code.
        /// </summary>
        public static bool HasDatabaseManager(DatabaseManager? manager) {
            return manager != null && VDM_hasDatabaseManager((IntPtr)manager);
        }
    }
    #endregion
}
