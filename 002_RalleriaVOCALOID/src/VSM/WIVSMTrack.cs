/*
 * Wraps a track object that lives in the native vsm library. The class holds only a native
 * pointer, and each property and method forwards to a Cdecl export of that library, turning zero
 * pointers into null results and native size_t counts into ulong. Index-based exports for parts,
 * track volumes and panpots are wrapped into lazy enumerators, list snapshots and selection
 * filters. Part operations are sent, by track type, to MIDI or audio track wrappers built from
 * this same track. Two static helpers divide selected parts at an absolute tick, checking piece
 * lengths for MIDI parts and resetting phonemes on both halves.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// Holds nothing but the native pointer, so several wrappers can refer to one native track at
    /// once; equality and hashing go by that pointer, so compare wrappers from separate calls with
    /// Equals, not ==.
    /// </summary>
    public class WIVSMTrack
    {
        /// <summary>
        /// Fallback heights returned by the lane height getters when the native side reports zero
        /// or a negative height; for example a native track height of 0 reads back as 80.0.
        /// </summary>
        public static readonly double DefaultHeightTrackLane = 80.0;
        public static readonly double DefaultHeightVolumeLane = 40.0;
        public static readonly double DefaultHeightPanpotLane = 40.0;

        /// <summary>
        /// Every import below binds to the same vsm library with the Cdecl convention, searches the
        /// user directories, and takes the native track pointer as its first argument; bool results
        /// are marshalled as one byte (U1) instead of the four-byte default.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMResult VIS_VSM_WIVSMTrack_lastError(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_sequence(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_parent(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMTrackType VIS_VSM_WIVSMTrack_type(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_name(IntPtr cppobjptr);
        /// <summary>
        /// The name is marshalled in only, as a UTF-16 wide string, and the one-byte result reports
        /// whether the native side accepted it.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_setName(IntPtr cppobjptr, [MarshalAs(UnmanagedType.LPWStr), In] string name);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_next(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_prev(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_isSelected(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMTrack_select(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)]bool select);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMTrack_color(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_setColor(IntPtr cppobjptr, int color);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_solo(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMGlobalSoloState VIS_VSM_WIVSMTrack_getGlobalSolo(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMTrack_setSolo(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)]bool solo);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMTrack_setGlobalSolo(IntPtr cppobjptr, VSMGlobalSoloState globalSoloState);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_mute(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMGlobalMuteState VIS_VSM_WIVSMTrack_getGlobalMute(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMTrack_setMute(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)]bool mute);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMTrack_setGlobalMute(IntPtr cppobjptr, VSMGlobalMuteState globalMuteState);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_isFolded(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMTrack_fold(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isFolded);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMTrack_height(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_setHeight(IntPtr cppobjptr, double height);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_isVolumeLaneFolded(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMTrack_foldVolumeLane(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isFolded);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMTrack_heightVolumeLane(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_setHeightVolumeLane(IntPtr cppobjptr, double height);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_isPanpotLaneFolded(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMTrack_foldPanpotLane(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isFolded);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMTrack_heightPanpotLane(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_setHeightPanpotLane(IntPtr cppobjptr, double height);
        /// <summary>
        /// Counts come back as size_t in a UIntPtr, whose width follows the process bitness; the
        /// Num properties convert it to ulong.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VIS_VSM_WIVSMTrack_numPart(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VIS_VSM_WIVSMTrack_numVolume(IntPtr cppobjptr);
        /// <summary>
        /// The index travels as UIntPtr to match the native size_t parameter.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_volume(IntPtr cppobjptr, UIntPtr size_t_index);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_hasVolume(IntPtr cppobjptr, IntPtr trackVolume);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMTrack_minVolumeValue(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMTrack_maxVolumeValue(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMTrack_defaultVolumeValue(IntPtr cppobjptr);
        /// <summary>
        /// The relative tick is passed as an int; the wrapper methods narrow VSMRelTick.Value to
        /// int before calling.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_insertVolume(IntPtr cppobjptr, int relPosTick, int value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_duplicateVolume(IntPtr cppobjptr, int relPosTick, IntPtr trackVolume);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_removeVolume(IntPtr cppobjptr, IntPtr trackVolume);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_moveVolume(IntPtr cppobjptr, int relPosTick, IntPtr trackVolume);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VIS_VSM_WIVSMTrack_numPanpot(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_panpot(IntPtr cppobjptr, UIntPtr size_t_index);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_hasPanpot(IntPtr cppobjptr, IntPtr panpot);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMTrack_minPanpotValue(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMTrack_maxPanpotValue(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMTrack_defaultPanpotValue(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_insertPanpot(IntPtr cppobjptr, int relPosTick, int value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_duplicatePanpot(IntPtr cppobjptr, int relPosTick, IntPtr panpot);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_removePanpot(IntPtr cppobjptr, IntPtr panpot);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_movePanpot(IntPtr cppobjptr, int relPosTick, IntPtr panpot);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrack_effectManager(IntPtr cppobjptr);
        /// <summary>
        /// Bus number reads and writes take the track type as an extra argument; GetBusNo and
        /// SetBusNo supply this track's own Type.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UInt32 VIS_VSM_WIVSMTrack_getBusNo(IntPtr cppobjptr, VSMTrackType type);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMTrack_setBusNo(IntPtr cppobjptr, VSMTrackType type, UInt32 busNo);

        /// <summary>
        /// A null wrapper converts to IntPtr.Zero instead of throwing, so the native pointer of an
        /// optional argument can be taken without a separate null check.
        /// </summary>
        public static explicit operator IntPtr(WIVSMTrack obj)
        {
            if (obj == null)
            {
                return IntPtr.Zero;
            }

            else
            {
                return obj.CppObjPtr;
            }
        }

        /// <summary>
        /// Two wrappers are equal only when both are WIVSMTrack instances holding the same native
        /// pointer; null and other types give false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The as-cast also accepts subclasses, so a derived wrapper built around the same
            // pointer compares equal to this one.
            WIVSMTrack castObj = obj as WIVSMTrack;

            if (castObj == null)
            {
                return false;
            }

            else
            {
                return this.CppObjPtr == castObj.CppObjPtr;
            }
        }

        public override int GetHashCode()
        {
            // Casting the 64-bit address to int keeps only its low 32 bits in the default
            // unchecked context; equal pointers still give equal hashes, matching Equals.
            return (int)CppObjPtr.ToInt64();
        }

        /// <summary>
        /// Starts as Zero but every constructor assigns it; it is protected so derived wrappers can
        /// read and set the shared pointer.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Rejects IntPtr.Zero with an ArgumentException, so a wrapper made here never holds a null
        /// pointer; the getters below check for Zero before calling this constructor.
        /// </summary>
        internal WIVSMTrack(IntPtr pTrack)
        {
            if (pTrack == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            CppObjPtr = pTrack;
        }

        /// <summary>
        /// Shares the other wrapper's pointer rather than copying the native track, so both
        /// wrappers act on the same track and compare equal; a null argument throws
        /// ArgumentNullException.
        /// </summary>
        protected WIVSMTrack(WIVSMTrack track)
        {
            if (track == null)
            {
                throw new ArgumentNullException("track", "オブジェクトがnull");
            }
            CppObjPtr = track.CppObjPtr;
        }

        public VSMResult LastError { get { return VIS_VSM_WIVSMTrack_lastError(CppObjPtr); } }
        /// <summary>
        /// Sequence and Parent each wrap the returned pointer in a new WIVSMSequence with false as
        /// the second argument, and give null when the native side returns Zero.
        /// </summary>
        public WIVSMSequence Sequence { get { IntPtr sequence = VIS_VSM_WIVSMTrack_sequence(CppObjPtr); if (sequence != IntPtr.Zero) { return new WIVSMSequence(sequence, false); } else { return null; } } }
        public WIVSMSequence Parent { get { IntPtr parent = VIS_VSM_WIVSMTrack_parent(CppObjPtr); if (parent != IntPtr.Zero) { return new WIVSMSequence(parent, false); } else { return null; } } }
        public VSMTrackType Type { get { return VIS_VSM_WIVSMTrack_type(CppObjPtr); } }
        /// <summary>
        /// The getter reads a UTF-16 string from the returned pointer; a Zero pointer makes
        /// PtrToStringUni return null, which is mapped to an empty string. The setter discards the
        /// native bool result.
        /// </summary>
        public string Name
        {
            get
            {
                IntPtr ptr = VIS_VSM_WIVSMTrack_name(CppObjPtr);
                return Marshal.PtrToStringUni(ptr) ?? String.Empty;
            }
            set { VIS_VSM_WIVSMTrack_setName(CppObjPtr, value); }
        }
        /// <summary>
        /// Next and Prev build a new wrapper on every read and give null when the native side
        /// returns Zero.
        /// </summary>
        public WIVSMTrack Next { get { IntPtr next = VIS_VSM_WIVSMTrack_next(CppObjPtr); if (next != IntPtr.Zero) { return new WIVSMTrack(next); } else { return null; } } }
        public WIVSMTrack Prev { get { IntPtr prev = VIS_VSM_WIVSMTrack_prev(CppObjPtr); if (prev != IntPtr.Zero) { return new WIVSMTrack(prev); } else { return null; } } }
        public bool IsSelected { get { return VIS_VSM_WIVSMTrack_isSelected(CppObjPtr); } set { VIS_VSM_WIVSMTrack_select(CppObjPtr, value); } }
        /// <summary>
        /// The Color setter discards the native result; call SetColor to learn whether the color
        /// was accepted.
        /// </summary>
        public int Color { get { return VIS_VSM_WIVSMTrack_color(CppObjPtr); } set { VIS_VSM_WIVSMTrack_setColor(CppObjPtr, value); } }
        /// <summary>
        /// Solo and mute are read-only here; they change only through SetSolo, SetGlobalSolo,
        /// SetMute and SetGlobalMute.
        /// </summary>
        public bool IsSolo { get { return VIS_VSM_WIVSMTrack_solo(CppObjPtr); } }
        public VSMGlobalSoloState GlobalSolo { get { return VIS_VSM_WIVSMTrack_getGlobalSolo(CppObjPtr); } }
        public bool IsMute { get { return VIS_VSM_WIVSMTrack_mute(CppObjPtr); } }
        public VSMGlobalMuteState GlobalMute { get { return VIS_VSM_WIVSMTrack_getGlobalMute(CppObjPtr); } }
        public bool IsFoldedTrackLane { get { return VIS_VSM_WIVSMTrack_isFolded(CppObjPtr); } set { VIS_VSM_WIVSMTrack_fold(CppObjPtr, value); } }
        /// <summary>
        /// Non-positive native heights fall back to the matching default constant; the setter
        /// passes the value straight through, without clamping to MinTrackHeight or MaxTrackHeight,
        /// and ignores the native result.
        /// </summary>
        public double HeightTrackLane { get { var height = VIS_VSM_WIVSMTrack_height(CppObjPtr); return height > 0 ? height : DefaultHeightTrackLane; } set { VIS_VSM_WIVSMTrack_setHeight(CppObjPtr, value); } }
        public bool IsFoldedVolumeLane { get { return VIS_VSM_WIVSMTrack_isVolumeLaneFolded(CppObjPtr); } set { VIS_VSM_WIVSMTrack_foldVolumeLane(CppObjPtr, value); } }
        public double HeightVolumeLane { get { var height = VIS_VSM_WIVSMTrack_heightVolumeLane(CppObjPtr); return height > 0 ? height : DefaultHeightVolumeLane; } set { VIS_VSM_WIVSMTrack_setHeightVolumeLane(CppObjPtr, value); } }
        public bool IsFoldedPanpotLane { get { return VIS_VSM_WIVSMTrack_isPanpotLaneFolded(CppObjPtr); } set { VIS_VSM_WIVSMTrack_foldPanpotLane(CppObjPtr, value); } }
        public double HeightPanpotLane { get { var height = VIS_VSM_WIVSMTrack_heightPanpotLane(CppObjPtr); return height > 0 ? height : DefaultHeightPanpotLane; } set { VIS_VSM_WIVSMTrack_setHeightPanpotLane(CppObjPtr, value); } }
        /// <summary>
        /// In a 32-bit process UIntPtr.Size is 4 and the count is read with ToUInt32 and widened;
        /// otherwise ToUInt64 reads it whole. Each read makes a fresh native call.
        /// </summary>
        public ulong NumParts { get { UIntPtr number = VIS_VSM_WIVSMTrack_numPart(CppObjPtr); return (UIntPtr.Size == 4) ? number.ToUInt32() : number.ToUInt64(); } }
        public ulong NumVolumes { get { UIntPtr number = VIS_VSM_WIVSMTrack_numVolume(CppObjPtr); return (UIntPtr.Size == 4) ? number.ToUInt32() : number.ToUInt64(); } }
        public ulong NumPanpots { get { UIntPtr number = VIS_VSM_WIVSMTrack_numPanpot(CppObjPtr); return (UIntPtr.Size == 4) ? number.ToUInt32() : number.ToUInt64(); } }
        /// <summary>
        /// Gives a new effect manager wrapper, or null when the native side returns Zero.
        /// </summary>
        public WIVSMEffectManager EffectManager { get { IntPtr effectManager = VIS_VSM_WIVSMTrack_effectManager(CppObjPtr); if (effectManager != IntPtr.Zero) { return new WIVSMEffectManager(effectManager); } else { return null; } } }

        public void SetSolo(bool isSolo)
        {
            VIS_VSM_WIVSMTrack_setSolo(CppObjPtr, isSolo);
        }

        public void SetGlobalSolo(VSMGlobalSoloState globalSoloState)
        {
            VIS_VSM_WIVSMTrack_setGlobalSolo(CppObjPtr, globalSoloState);
        }

        public void SetMute(bool isMute)
        {
            VIS_VSM_WIVSMTrack_setMute(CppObjPtr, isMute);
        }

        public void SetGlobalMute(VSMGlobalMuteState globalMuteState)
        {
            VIS_VSM_WIVSMTrack_setGlobalMute(CppObjPtr, globalMuteState);
        }

        /// <summary>
        /// Unlike the Color setter, this returns the native success flag.
        /// </summary>
        public bool SetColor(int color)
        {
            return VIS_VSM_WIVSMTrack_setColor(CppObjPtr, color);
        }

        /// <summary>
        /// The ulong index is converted to UIntPtr; in a 32-bit process a value above uint.MaxValue
        /// makes that conversion throw OverflowException. A Zero result from the native side
        /// becomes null.
        /// </summary>
        public WIVSMTrackVolume GetVolume(ulong index)
        {
            IntPtr volume = VIS_VSM_WIVSMTrack_volume(CppObjPtr, (UIntPtr)index);
            if (volume != IntPtr.Zero)
            {
                return new WIVSMTrackVolume(volume);
            }

            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null volume gives false without a native call; otherwise its native pointer is passed
        /// through the explicit IntPtr conversion.
        /// </summary>
        public bool HasVolume(WIVSMTrackVolume trackVolume)
        {
            if (trackVolume == null)
            {
                return false;
            }

            return VIS_VSM_WIVSMTrack_hasVolume(CppObjPtr, (IntPtr)trackVolume);
        }

        /// <summary>
        /// The minimum, maximum and default volume values come from the native side on each call
        /// and are not cached.
        /// </summary>
        public int GetMinVolumeValue()
        {
            return VIS_VSM_WIVSMTrack_minVolumeValue(CppObjPtr);
        }

        public int GetMaxVolumeValue()
        {
            return VIS_VSM_WIVSMTrack_maxVolumeValue(CppObjPtr);
        }

        public int GetDefaultVolumeValue()
        {
            return VIS_VSM_WIVSMTrack_defaultVolumeValue(CppObjPtr);
        }

        /// <summary>
        /// Returns a wrapper for the newly inserted volume point, or null when the native insert
        /// returns Zero.
        /// </summary>
        public WIVSMTrackVolume InsertVolume(VSMRelTick relPosTick, int value)
        {
            IntPtr volume = VIS_VSM_WIVSMTrack_insertVolume(CppObjPtr, (int)relPosTick.Value, value);
            if (volume != IntPtr.Zero)
            {
                return new WIVSMTrackVolume(volume);
            }

            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null source gives null without a native call; otherwise the copy is placed at
        /// relPosTick and wrapped, or null when the native side returns Zero.
        /// </summary>
        public WIVSMTrackVolume DuplicateVolume(VSMRelTick relPosTick, WIVSMTrackVolume trackVolume)
        {
            if (trackVolume == null)
            {
                return null;
            }

            IntPtr volume = VIS_VSM_WIVSMTrack_duplicateVolume(CppObjPtr, (int)relPosTick.Value, (IntPtr)trackVolume);
            if (volume != IntPtr.Zero)
            {
                return new WIVSMTrackVolume(volume);
            }

            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null volume gives false without a native call; otherwise the native removal result is
        /// returned.
        /// </summary>
        public bool RemoveVolume(WIVSMTrackVolume trackVolume)
        {
            if (trackVolume == null)
            {
                return false;
            }

            return VIS_VSM_WIVSMTrack_removeVolume(CppObjPtr, (IntPtr)trackVolume);
        }

        /// <summary>
        /// A null volume gives false without a native call; otherwise the point is moved to
        /// relPosTick and the native result is returned.
        /// </summary>
        public bool MoveVolume(VSMRelTick relPosTick, WIVSMTrackVolume trackVolume)
        {
            if (trackVolume == null)
            {
                return false;
            }

            return VIS_VSM_WIVSMTrack_moveVolume(CppObjPtr, (int)relPosTick.Value, (IntPtr)trackVolume);
        }

        /// <summary>
        /// Works like GetVolume: the index becomes a UIntPtr and a Zero result becomes null.
        /// </summary>
        public WIVSMPanpot GetPanpot(ulong index)
        {
            IntPtr panpot = VIS_VSM_WIVSMTrack_panpot(CppObjPtr, (UIntPtr)index);
            if (panpot != IntPtr.Zero)
            {
                return new WIVSMPanpot(panpot);
            }

            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null panpot gives false without a native call.
        /// </summary>
        public bool HasPanpot(WIVSMPanpot panpot)
        {
            if (panpot == null)
            {
                return false;
            }

            return VIS_VSM_WIVSMTrack_hasPanpot(CppObjPtr, (IntPtr)panpot);
        }

        /// <summary>
        /// The panpot value range and default come from the native side on each call.
        /// </summary>
        public int GetMinPanpotValue()
        {
            return VIS_VSM_WIVSMTrack_minPanpotValue(CppObjPtr);
        }

        public int GetMaxPanpotValue()
        {
            return VIS_VSM_WIVSMTrack_maxPanpotValue(CppObjPtr);
        }

        public int GetDefaultPanpotValue()
        {
            return VIS_VSM_WIVSMTrack_defaultPanpotValue(CppObjPtr);
        }

        /// <summary>
        /// Returns a wrapper for the inserted panpot point, or null when the native insert returns
        /// Zero.
        /// </summary>
        public WIVSMPanpot InsertPanpot(VSMRelTick relPosTick, int value)
        {
            IntPtr panpot = VIS_VSM_WIVSMTrack_insertPanpot(CppObjPtr, (int)relPosTick.Value, value);
            if (panpot != IntPtr.Zero)
            {
                return new WIVSMPanpot(panpot);
            }

            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null source gives null without a native call; a Zero result from the native copy also
        /// gives null.
        /// </summary>
        public WIVSMPanpot DuplicatePanpot(VSMRelTick relPosTick, WIVSMPanpot panpot)
        {
            if (panpot == null)
            {
                return null;
            }

            IntPtr addedPanpot = VIS_VSM_WIVSMTrack_duplicatePanpot(CppObjPtr, (int)relPosTick.Value, (IntPtr)panpot);
            if (addedPanpot != IntPtr.Zero)
            {
                return new WIVSMPanpot(addedPanpot);
            }

            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null panpot gives false without a native call.
        /// </summary>
        public bool RemovePanpot(WIVSMPanpot panpot)
        {
            if (panpot == null)
            {
                return false;
            }

            return VIS_VSM_WIVSMTrack_removePanpot(CppObjPtr, (IntPtr)panpot);
        }

        /// <summary>
        /// A null panpot gives false without a native call; otherwise the native move result is
        /// returned.
        /// </summary>
        public bool MovePanpot(VSMRelTick relPosTick, WIVSMPanpot panpot)
        {
            if (panpot == null)
            {
                return false;
            }

            return VIS_VSM_WIVSMTrack_movePanpot(CppObjPtr, (int)relPosTick.Value, (IntPtr)panpot);
        }

        /// <summary>
        /// Reads Type first, which is a native call of its own, then asks for the bus number of
        /// this track under that type.
        /// </summary>
        public UInt32 GetBusNo()
        {
            return VIS_VSM_WIVSMTrack_getBusNo(CppObjPtr, this.Type);
        }

        /// <summary>
        /// Passes this track's current Type along with the new bus number and returns the native
        /// success flag.
        /// </summary>
        public bool SetBusNo(UInt32 busNo)
        {
            return VIS_VSM_WIVSMTrack_setBusNo(CppObjPtr, this.Type, busNo);
        }

        #region 加工アクセス

        /// <summary>
        /// Static track height bounds; nothing in this class clamps heights to them.
        /// </summary>
        public static double MinTrackHeight => 30.0;
        public static double MaxTrackHeight => 320.0;

        /// <summary>
        /// A snapshot list; it does not follow later native changes.
        /// </summary>
        public List<WIVSMPart> Parts { get { return PartsEnumerator.ToList(); } }
        /// <summary>
        /// Lazy: NumParts is read again on every pass of the loop and each part is fetched through
        /// the type-dispatched GetPart, so parts added or removed during enumeration change how far
        /// it runs; null parts are skipped.
        /// </summary>
        public IEnumerable<WIVSMPart> PartsEnumerator
        {
            get
            {
                for (ulong partNo = 0; partNo < NumParts; partNo++)
                {
                    var part = GetPart(partNo);
                    if (part != null)
                    {
                        yield return part;
                    }
                }
            }
        }
        /// <summary>
        /// Editable when the track has no panpot points, or exactly one point at relative tick 0;
        /// one point elsewhere, a null point or two or more points give false.
        /// </summary>
        public bool IsEditablePanpot
        {
            get
            {
                if (NumPanpots == 0)
                    return true;
                if (NumPanpots == 1)
                {
                    var panpot = GetPanpot(0);
                    if (panpot != null)
                        return panpot.RelPosTick.Value == 0;
                }
                return false;
            }
        }
        /// <summary>
        /// Unions the tick ranges of all parts starting from default(VSMAbsTickRange), so a track
        /// without parts yields that default range.
        /// </summary>
        public VSMAbsTickRange AbsTickRange => PartsEnumerator.Where(part => part is not null).Aggregate(default(VSMAbsTickRange), (range, part) => range.Union(part.AbsTickRange));

        /// <summary>
        /// Any stops at the first selected part, so not every part is necessarily fetched.
        /// </summary>
        public bool HasSelectedPart => PartsEnumerator.Any(part => part.IsSelected);
        public List<WIVSMPart> SelectedParts => SelectedPartsEnumerator.ToList();
        public IEnumerable<WIVSMPart> SelectedPartsEnumerator => PartsEnumerator.Where(part => part.IsSelected);
        public List<WIVSMMidiPart> SelectedMidiParts => SelectedMidiPartsEnumerator.ToList();
        /// <summary>
        /// A part is yielded only when its Type is Midi and it is also a WIVSMMidiPart instance;
        /// parts failing either check are skipped.
        /// </summary>
        public IEnumerable<WIVSMMidiPart> SelectedMidiPartsEnumerator
        {
            get
            {
                foreach (var part in SelectedPartsEnumerator)
                {
                    if (part.Type == VSMPartType.Midi)
                    {
                        if (part is WIVSMMidiPart midiPart)
                        {
                            yield return midiPart;
                        }
                    }
                }
            }
        }
        public List<WIVSMAudioPart> SelectedAudioParts => SelectedAudioPartsEnumerator.ToList();
        /// <summary>
        /// As with MIDI parts, both the Audio type and the WIVSMAudioPart instance check must pass.
        /// </summary>
        public IEnumerable<WIVSMAudioPart> SelectedAudioPartsEnumerator
        {
            get
            {
                foreach (var part in SelectedPartsEnumerator)
                {
                    if (part.Type == VSMPartType.Audio)
                    {
                        if (part is WIVSMAudioPart audioPart)
                        {
                            yield return audioPart;
                        }
                    }
                }
            }
        }

        public List<WIVSMTrackVolume> Volumes { get { return VolumesEnumerator.ToList(); } }
        /// <summary>
        /// Lazy like PartsEnumerator: NumVolumes is re-read on each pass and null volumes are
        /// skipped.
        /// </summary>
        public IEnumerable<WIVSMTrackVolume> VolumesEnumerator
        {
            get
            {
                for (ulong volumeNo = 0; volumeNo < NumVolumes; volumeNo++)
                {
                    var volume = GetVolume(volumeNo);
                    if (volume != null)
                    {
                        yield return volume;
                    }
                }
            }
        }

        public bool HasSelectedVolume => VolumesEnumerator.Any(volume => volume.IsSelected);
        public List<WIVSMTrackVolume> SelectedVolumes => SelectedVolumesEnumerator.ToList();
        public IEnumerable<WIVSMTrackVolume> SelectedVolumesEnumerator => VolumesEnumerator.Where(volume => volume.IsSelected);
        /// <summary>
        /// Count walks every volume on the track and checks its selection each time it is read.
        /// </summary>
        public ulong NumSelectedVolume => (ulong)SelectedVolumesEnumerator.Count();
        /// <summary>
        /// The first selected volume in index order, or null when none is selected.
        /// </summary>
        public WIVSMTrackVolume HeadSelectedVolume => SelectedVolumesEnumerator.FirstOrDefault();

        /// <summary>
        /// トラックボリュームが現行仕様で編集可能であるか
        /// </summary>
        public bool IsEditableVolume
        {
            // True for no volume points, or for exactly one point at relative tick 0; a single
            // point elsewhere, a null point or two or more points give false.
            get
            {
                if (NumVolumes == 0)
                    return true;
                if (NumVolumes == 1)
                {
                    var volume = GetVolume(0);
                    if (volume != null)
                        return volume.RelPosTick.Value == 0;
                }
                return false;
            }
        }

        public List<WIVSMPanpot> Panpots { get { return PanpotsEnumerator.ToList(); } }
        /// <summary>
        /// Lazy like VolumesEnumerator: NumPanpots is re-read on each pass and null panpots are
        /// skipped.
        /// </summary>
        public IEnumerable<WIVSMPanpot> PanpotsEnumerator
        {
            get
            {
                for (ulong panpotNo = 0; panpotNo < NumPanpots; panpotNo++)
                {
                    var panpot = GetPanpot(panpotNo);
                    if (panpot != null)
                    {
                        yield return panpot;
                    }
                }
            }
        }

        public bool HasSelectedPanpot => PanpotsEnumerator.Any(panpot => panpot.IsSelected);
        public List<WIVSMPanpot> SelectedPanpots => SelectedPanpotsEnumerator.ToList();
        public IEnumerable<WIVSMPanpot> SelectedPanpotsEnumerator => PanpotsEnumerator.Where(panpot => panpot.IsSelected);
        public ulong NumSelectedPanpot => (ulong)SelectedPanpotsEnumerator.Count();
        /// <summary>
        /// Gives the same result as the first of SelectedPanpotsEnumerator: the first selected
        /// panpot in index order, or null.
        /// </summary>
        public WIVSMPanpot HeadSelectedPanpot => PanpotsEnumerator.FirstOrDefault(panpot => panpot.IsSelected);

        /// <summary>
        /// 指定したパートがトラックに含まれているか
        /// </summary>
        /// <param name="part">パート</param>
        /// <returns>含まれているならtrue</returns>
        public bool HasPart(WIVSMPart part)
        {
            // A linear scan calling each part's Equals with the argument; it stops at the first
            // match.
            return PartsEnumerator.Any((obj) => obj.Equals(part));
        }

        /// <summary>
        /// トラックからパートを取得する
        /// </summary>
        /// <param name="index">パート番号</param>
        /// <returns>パート</returns>
        public WIVSMPart GetPart(ulong index)
        {
            // Midi and MidiAi tracks read parts through a MIDI track wrapper; any other type,
            // including types added later, goes through the audio track wrapper.
            switch (this.Type)
            {
                case VSMTrackType.Midi:
                case VSMTrackType.MidiAi:
                    return new WIVSMMidiTrack(this).GetPart(index);
                default:
                    return new WIVSMAudioTrack(this).GetPart(index);
            }
        }

        /// <summary>
        /// トラック内のパートのインデクスを返す
        /// </summary>
        /// <param name="part">パート</param>
        /// <returns>トラック内のパートのインデクス。見つからない場合、0xFFFFFFFFFFFFFFFFを返す。</returns>
        public ulong IndexOf(WIVSMPart part)
        {
            // A null part gives ulong.MaxValue at once, the same value used for not found.
            if (part == null)
                return ulong.MaxValue;
            // NumParts is re-read on each pass and each GetPart call is a fresh native fetch, so
            // the scan costs one lookup per index until a match.
            for (ulong i = 0; i < NumParts; i++)
            {
                if (part.Equals(GetPart(i)))
                    return i;
            }
            return ulong.MaxValue;
        }

        /// <summary>
        /// パートをコピーし、コピーしたパートを返す
        /// </summary>
        /// <param name="absPosTick">開始絶対位置</param>
        /// <param name="part">パート</param>
        public WIVSMPart DuplicatePart(VSMAbsTick absPosTick, WIVSMPart part)
        {
            // The track type chooses the wrapper, and the given part is rewrapped as the matching
            // part kind before the call.
            switch (this.Type)
            {
                case VSMTrackType.Midi:
                case VSMTrackType.MidiAi:
                    {
                        var midiTrack = new WIVSMMidiTrack(this);
                        return midiTrack.DuplicatePart(absPosTick, new WIVSMMidiPart(part));
                    }
                default:
                    {
                        var audioTrack = new WIVSMAudioTrack(this);
                        return audioTrack.DuplicatePart(absPosTick, new WIVSMAudioPart(part));
                    }
            }
        }

        /// <summary>
        /// パートを削除する
        /// </summary>
        /// <param name="part">パート</param>
        /// <returns>成功ならばtrue</returns>
        public bool RemovePart(WIVSMPart part)
        {
            // The part is rewrapped as a MIDI or audio part according to this track's type, not
            // the part's own type.
            switch (this.Type)
            {
                case VSMTrackType.Midi:
                case VSMTrackType.MidiAi:
                    {
                        var midiTrack = new WIVSMMidiTrack(this);
                        return midiTrack.RemovePart(new WIVSMMidiPart(part));
                    }
                default:
                    {
                        var audioTrack = new WIVSMAudioTrack(this);
                        return audioTrack.RemovePart(new WIVSMAudioPart(part));
                    }
            } 
        }

        /// <summary>
        /// パートを移動する
        /// </summary>
        /// <param name="absPosTick">移動先での開始絶対位置</param>
        /// <param name="toTrack">トラック</param>
        /// <param name="part">パート</param>
        /// <returns>成功ならばtrue</returns>
        public bool MovePart(VSMAbsTick absPosTick, WIVSMTrack toTrack, WIVSMPart part)
        {
            // The kind is chosen from this source track; the destination track is wrapped as the
            // same kind, so moves between a MIDI track and an audio track go through the source
            // track's wrapper.
            switch (this.Type)
            {
                case VSMTrackType.Midi:
                case VSMTrackType.MidiAi:
                    {
                        var midiTrack = new WIVSMMidiTrack(this);
                        return midiTrack.MovePart(absPosTick, new WIVSMMidiTrack(toTrack), new WIVSMMidiPart(part));
                    }
                default:
                    {
                        var audioTrack = new WIVSMAudioTrack(this);
                        return audioTrack.MovePart(absPosTick, new WIVSMAudioTrack(toTrack), new WIVSMAudioPart(part));
                    }
            }
        }

        #endregion

        #region クロスパート（グループ）操作

        /// <summary>
        /// Works on a snapshot list, so changing selection inside the loop cannot disturb the
        /// enumeration; the excluded entry is matched with each volume's Equals and left as it is.
        /// </summary>
        public void SetSelectedAllVolumes(bool isSelected, WIVSMTrackVolume excludedVolume = null)
        {
            foreach (var volume in Volumes)
            {
                if (!volume.Equals(excludedVolume))
                {
                    volume.IsSelected = isSelected;
                }
            }
        }

        /// <summary>
        /// Same as for volumes: a snapshot list, with the excluded panpot matched by Equals and
        /// left unchanged.
        /// </summary>
        public void SetSelectedAllPanpots(bool isSelected, WIVSMPanpot excludedPanpot = null)
        {
            foreach (var panpot in Panpots)
            {
                if (!panpot.Equals(excludedPanpot))
                {
                    panpot.IsSelected = isSelected;
                }
            }
        }


        /// <summary>
        /// 選択状態のパートを、指定した小節位置で分割する
        /// </summary>
        /// <param name="divideTick">パート分割位置絶対TICK値</param>
        /// <returns>分割に成功した場合はtrue 失敗した場合はfalse</returns>
        /// <remarks>
        /// 引数に指定された位置ではパートを分割できない場合もfalseを返す
        /// 同位置で複数パートに対して分割処理を行うので、処理途中でエラーは起きないはず
        /// </remarks>
        public static bool DivideSelectedParts(VSMAbsTick divideTick, WIVSMTrack track)
        {
            // A null track gives false before any part is touched.
            if (track is null)
                return false;

            // The count is read once, so the loop runs that many times even if dividing adds parts
            // to the track.
            var numParts = track.NumParts;
            for (ulong i = 0; i < numParts; i++)
            {
                var part = track.GetPart(i);
                // A missing part ends the whole run with false; divisions done earlier in the loop
                // are kept.
                if (part is null)
                {
                    return false;
                }

                if (part.IsSelected)
                {
                    var partBeginAbsPosTick = part.AbsBeginTick.Value;
                    var partEndAbsPosTick = part.AbsEndTick.Value;

                    // Only parts that strictly contain the tick are divided; for a part spanning
                    // 480 to 1920, a tick of 960 divides it, while 480 or 1920 skip it.
                    if (partBeginAbsPosTick >= divideTick.Value)
                        continue;
                    if (partEndAbsPosTick <= divideTick.Value)
                        continue;

                    // The first failed division stops the loop with false; parts divided before it
                    // stay divided.
                    if (!DividePart(divideTick, part))
                    {
                        return false;
                    }
                }
            }

            // True also when no selected part spans the tick and nothing was divided.
            return true;
        }

        /// <summary>
        /// Divides one part at an absolute tick through its parent track; a part that is neither
        /// MIDI nor audio, or one whose parent is null, gives false with no message.
        /// </summary>
        public static bool DividePart(VSMAbsTick divideTick, WIVSMPart part)
        {
            bool ret = false;

            var midiPart = part as WIVSMMidiPart;
            if (midiPart != null)
            {
                var track = midiPart.Parent;
                if (track != null)
                {
                    // The end is position plus duration, and tick0 and tick1 are the lengths of
                    // the left and right pieces; for a part at 0 lasting 1920 divided at 960, both
                    // are 960.
                    long partTickBegin = part.AbsPosTick.Value;
                    long partTickEnd = part.AbsPosTick.Value + part.DurationTick.Value;
                    long tick0 = (long)divideTick - partTickBegin;
                    long tick1 = partTickEnd - (long)divideTick;
                    // If either piece would be shorter than Sequence.minPartTick, the division is
                    // refused with false and no message is shown.
                    if (tick0 < (long)Ralleria.VOCALOID.Design.Sequence.minPartTick ||
                        tick1 < (long)Ralleria.VOCALOID.Design.Sequence.minPartTick)
                    {
                        return false;
                    }

                    // MIDI tracks take the split point relative to the part start, so the absolute
                    // tick is converted by subtracting the part's begin tick.
                    var splitPart = track.DividePart(new VSMRelTick((long)divideTick - partTickBegin), midiPart);
                    if (splitPart != null)
                    {
                        ret = true;
                    }
                    // Phonemes are reset first on the original part, then on the new part, and the
                    // second reset runs only if the first succeeded.
                    if (ret)
                    {
                        ret = midiPart.ResetPhonemes();
                    }
                    if (ret && splitPart != null)
                    {
                        ret = splitPart.ResetPhonemes();
                    }
                    // A failed split or a failed phoneme reset shows one general error message; a
                    // split that succeeded stays in place even when a reset fails.
                    if (!ret)
                    {
                        MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Divide_MidiPart_Error);
                    }
                }
            }

            else
            {
                var audioPart = part as WIVSMAudioPart;
                if (audioPart != null)
                {
                    var track = audioPart.Parent;
                    if (track != null)
                    {
                        // Audio tracks take the absolute tick directly, and no minimum piece
                        // length is checked on this path.
                        var splitPart = track.DividePart(divideTick, audioPart);
                        if (splitPart != null)
                        {
                            ret = true;
                        }
                        else
                        {
                            MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Divide_AudioPart_Error);
                        }
                    }
                }
            }

            // True only when the split, and for MIDI parts both phoneme resets, succeeded.
            return ret;
        }

        #endregion
    }
}
#pragma warning restore 1591
