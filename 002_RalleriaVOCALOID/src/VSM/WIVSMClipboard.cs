/*
 * Wraps a native clipboard object from the vsm library in a managed handle, CppObjPtr, which every
 * method passes as the first argument of a Cdecl P/Invoke call. Time signatures, tempos, master
 * volumes, tracks, track volumes, panpots, MIDI parts, audio parts and notes each have a count, an
 * indexed getter, a push and a clear on the native side. MIDI part controllers and vibrato events
 * have the same four calls, each also keyed by a type. The managed methods forward to these calls,
 * turning a zero pointer result into null and any other pointer into a new wrapper object.
 * Equality and hashing follow the native pointer alone. The native object is released only by
 * Destroy, which zeroes the handle when the native call reports success.
 */
using System;
using System.Runtime.InteropServices;

#nullable disable

namespace Ralleria.VOCALOID.VSM
{
    public partial class WIVSMClipboard : IDisposable
    {
        /// <summary>
        /// Native destructor; its result is marshalled from a single byte (U1) into bool, and
        /// Destroy uses it to decide whether to zero the handle. The UserDirectories search path
        /// restricts loading of "vsm" to directories added to the process search path
        /// (AddDllDirectory or SetDllDirectory), so the library must be reachable there before the
        /// first call.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_destroy", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMClipboard_destroy(nint cppobjptr);

        /// <summary>
        /// Result code held by the native clipboard; none of the wrappers in these files read it,
        /// so a caller that gets null from a getter or push has to query LastError itself to learn
        /// more.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_lastError", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMResult VIS_VSM_WIVSMClipboard_lastError(nint cppobjptr);

        /// <summary>
        /// Count of stored time signatures as size_t; the extension loops use it as the exclusive
        /// upper bound for indices passed to the getter below.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numTimeSig", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numTimeSig(nint cppobjptr);

        /// <summary>
        /// Indexed getter; GetTimeSig treats a zero return as "no item" and returns null.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_timeSig", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_timeSig(nint cppobjptr, nuint size_t_index);

        /// <summary>
        /// Takes the item's pointer and returns a native pointer, which PushTimeSig wraps in a
        /// fresh object; a zero return is reported as null.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushTimeSig", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushTimeSig(nint cppobjptr, nint timeSig);

        /// <summary>
        /// Clears the time signature list; the same count, get, push and clear set of calls repeats
        /// below for every other item kind.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearTimeSig", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearTimeSig(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numTempo", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numTempo(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_tempo", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_tempo(nint cppobjptr, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushTempo", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushTempo(nint cppobjptr, nint tempo);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearTempo", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearTempo(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numMasterVolume", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numMasterVolume(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_masterVolume", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_masterVolume(nint cppobjptr, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushMasterVolume", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushMasterVolume(nint cppobjptr, nint mastrervolume);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearMasterVolume", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearMasterVolume(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numTrack", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numTrack(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_track", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_track(nint cppobjptr, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushTrack", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushTrack(nint cppobjptr, nint track);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearTrack", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearTrack(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numTrackVolume", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numTrackVolume(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_trackVolume", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_trackVolume(nint cppobjptr, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushTrackVolume", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushTrackVolume(nint cppobjptr, nint trackVolume);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearTrackVolume", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearTrackVolume(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numPanpot", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numPanpot(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_panpot", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_panpot(nint cppobjptr, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushPanpot", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushPanpot(nint cppobjptr, nint panpot);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearPanpot", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearPanpot(nint cppobjptr);

        /// <summary>
        /// MIDI parts and audio parts live in two separate native lists with separate counts, so
        /// index 0 here and index 0 in the audio part calls name different items.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numMidiPart", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numMidiPart(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_midiPart", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_midiPart(nint cppobjptr, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushMidiPart", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushMidiPart(nint cppobjptr, nint midiPart);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearMidiPart", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearMidiPart(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numAudioPart", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numAudioPart(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_audioPart", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_audioPart(nint cppobjptr, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushAudioPart", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushAudioPart(nint cppobjptr, nint audioPart);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearAudioPart", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearAudioPart(nint cppobjptr);

        /// <summary>
        /// Controller entries are stored per VSMControllerType, and count, get, push and clear all
        /// take the type, so the same index names a different item under each type.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numMidiPartController", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numMidiPartController(nint cppobjptr, VSMControllerType type);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_midiPartController", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_midiPartController(nint cppobjptr, VSMControllerType type, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushMidiPartController", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushMidiPartController(nint cppobjptr, VSMControllerType type, nint midiController);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearMidiPartController", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearMidiPartController(nint cppobjptr, VSMControllerType type);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numNote", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numNote(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_note", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_note(nint cppobjptr, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushNote", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushNote(nint cppobjptr, nint note);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearNote", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearNote(nint cppobjptr);

        /// <summary>
        /// Vibrato events are keyed by VSMVibratoEventType in the same way as the controller calls
        /// above.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numVibratoEvents", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numVibratoEvents(nint cppobjptr, VSMVibratoEventType type);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_vibratoEvent", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_vibratoEvent(nint cppobjptr, VSMVibratoEventType type, nuint size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_pushVibratoEvent(nint cppobjptr, VSMVibratoEventType type, nint vibratoEvent);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_clearVibratoEvent(nint cppobjptr, VSMVibratoEventType type);

        /// <summary>
        /// SaveTrackOrderPasteObjects forwards here; the count and getter that follow read the
        /// native track-order paste list, and there is no push or clear for it.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_saveTrackOrderPasteObjects", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMClipboard_saveTrackOrderPasteObjects(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numTrackOrderPasteObjects", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboard_numTrackOrderPasteObjects(nint cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_trackOrderPasteObject", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMClipboard_trackOrderPasteObject(nint cppobjptr, nuint size_t_index);

        /// <summary>
        /// Two wrappers are equal when they hold the same native pointer, even if they are distinct
        /// managed instances. Any object that is not a WIVSMClipboard, including null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not WIVSMClipboard other)
            {
                return false;
            }
            return CppObjPtr == other.CppObjPtr;
        }

        public override int GetHashCode()
        {
            // The cast to int keeps only the low 32 bits of the pointer value (conversions are
            // unchecked by default), e.g. 0x1_0000_0010 hashes to 0x10; equal pointers always hash
            // equally, which matches Equals.
            return (int)((IntPtr)CppObjPtr).ToInt64();
        }

        /// <summary>
        /// Native clipboard handle. It is set once by the constructor and set to zero by a
        /// successful Destroy. After that, every call below passes zero to the native side.
        /// </summary>
        protected nint CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Internal, so only this assembly builds clipboards from native pointers. A zero pointer
        /// throws ArgumentException, so a new instance always starts with a non-zero handle.
        /// </summary>
        internal WIVSMClipboard(nint pClipboard)
        {
            if (pClipboard == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            CppObjPtr = pClipboard;
        }

        /// <summary>
        /// Read from the native side on every access; nothing is cached.
        /// </summary>
        public VSMResult LastError => VIS_VSM_WIVSMClipboard_lastError(CppObjPtr);

        /// <summary>
        /// Every count property calls the native side on each read and widens nuint to ulong. Loops
        /// in the extension files read the count again on each pass, so a push or clear made during
        /// such a loop changes its bound.
        /// </summary>
        public ulong NumTimeSig => (ulong)VIS_VSM_WIVSMClipboard_numTimeSig(CppObjPtr);

        public ulong NumTempo => (ulong)VIS_VSM_WIVSMClipboard_numTempo(CppObjPtr);

        public ulong NumMasterVolume => (ulong)VIS_VSM_WIVSMClipboard_numMasterVolume(CppObjPtr);

        public ulong NumTrack => (ulong)VIS_VSM_WIVSMClipboard_numTrack(CppObjPtr);

        public ulong NumTrackVolume => (ulong)VIS_VSM_WIVSMClipboard_numTrackVolume(CppObjPtr);

        public ulong NumPanpot => (ulong)VIS_VSM_WIVSMClipboard_numPanpot(CppObjPtr);

        public ulong NumMidiPart => (ulong)VIS_VSM_WIVSMClipboard_numMidiPart(CppObjPtr);

        public ulong NumAudioPart => (ulong)VIS_VSM_WIVSMClipboard_numAudioPart(CppObjPtr);

        public ulong NumNote => (ulong)VIS_VSM_WIVSMClipboard_numNote(CppObjPtr);

        public ulong NumTrackOrderPasteObject => (ulong)VIS_VSM_WIVSMClipboard_numTrackOrderPasteObjects(CppObjPtr);

        /// <summary>
        /// Native release of the clipboard. On success the handle is zeroed so Equals and
        /// GetHashCode see zero afterwards. On failure the handle is kept and false is returned.
        /// </summary>
        public bool Destroy()
        {
            bool destroyed = VIS_VSM_WIVSMClipboard_destroy(CppObjPtr);
            if (destroyed)
            {
                CppObjPtr = IntPtr.Zero;
            }
            return destroyed;
        }

        /// <summary>
        /// The ulong index is narrowed to nuint for the call. Each call builds a new wrapper, so
        /// two reads of one index give distinct objects that wrap the same pointer.
        /// </summary>
        public WIVSMTimeSig GetTimeSig(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_timeSig(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMTimeSig(ptr) : null;
        }

        /// <summary>
        /// A null argument returns null without a native call, so a null result means either
        /// "nothing given" or "native push failed". PushTimeSigs treats both as failure. The cast
        /// to nint uses the wrapper type's explicit conversion.
        /// </summary>
        public WIVSMTimeSig PushTimeSig(WIVSMTimeSig timeSig)
        {
            if (timeSig == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushTimeSig(CppObjPtr, (nint)timeSig);
            // The returned wrapper holds whatever pointer the native push returned, not the
            // argument's pointer.
            return ptr != IntPtr.Zero ? new WIVSMTimeSig(ptr) : null;
        }

        public void ClearTimeSig()
        {
            VIS_VSM_WIVSMClipboard_clearTimeSig(CppObjPtr);
        }

        public WIVSMTempo GetTempo(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_tempo(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMTempo(ptr) : null;
        }

        /// <summary>
        /// Same rules as PushTimeSig: null in, or a zero native result, gives null.
        /// </summary>
        public WIVSMTempo PushTempo(WIVSMTempo tempo)
        {
            if (tempo == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushTempo(CppObjPtr, (nint)tempo);
            return ptr != IntPtr.Zero ? new WIVSMTempo(ptr) : null;
        }

        public void ClearTempo()
        {
            VIS_VSM_WIVSMClipboard_clearTempo(CppObjPtr);
        }

        public WIVSMMasterVolume GetMasterVolume(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_masterVolume(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMMasterVolume(ptr) : null;
        }

        public WIVSMMasterVolume PushMasterVolume(WIVSMMasterVolume masterVolume)
        {
            if (masterVolume == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushMasterVolume(CppObjPtr, (nint)masterVolume);
            return ptr != IntPtr.Zero ? new WIVSMMasterVolume(ptr) : null;
        }

        public void ClearMasterVolume()
        {
            VIS_VSM_WIVSMClipboard_clearMasterVolume(CppObjPtr);
        }

        public WIVSMTrack GetTrack(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_track(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMTrack(ptr) : null;
        }

        /// <summary>
        /// Same null handling as the other push methods; PushTracks stops at the first null result.
        /// </summary>
        public WIVSMTrack PushTrack(WIVSMTrack track)
        {
            if (track == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushTrack(CppObjPtr, (nint)track);
            return ptr != IntPtr.Zero ? new WIVSMTrack(ptr) : null;
        }

        public void ClearTrack()
        {
            VIS_VSM_WIVSMClipboard_clearTrack(CppObjPtr);
        }

        public WIVSMTrackVolume GetTrackVolume(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_trackVolume(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMTrackVolume(ptr) : null;
        }

        public WIVSMTrackVolume PushTrackVolume(WIVSMTrackVolume trackVolume)
        {
            if (trackVolume == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushTrackVolume(CppObjPtr, (nint)trackVolume);
            return ptr != IntPtr.Zero ? new WIVSMTrackVolume(ptr) : null;
        }

        public void ClearTrackVolume()
        {
            VIS_VSM_WIVSMClipboard_clearTrackVolume(CppObjPtr);
        }

        public WIVSMPanpot GetPanpot(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_panpot(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMPanpot(ptr) : null;
        }

        public WIVSMPanpot PushPanpot(WIVSMPanpot panpot)
        {
            if (panpot == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushPanpot(CppObjPtr, (nint)panpot);
            return ptr != IntPtr.Zero ? new WIVSMPanpot(ptr) : null;
        }

        public void ClearPanpot()
        {
            VIS_VSM_WIVSMClipboard_clearPanpot(CppObjPtr);
        }

        /// <summary>
        /// Indexes the MIDI part list only; GetParts in the enumerable extension concatenates this
        /// list with the audio part list, MIDI first.
        /// </summary>
        public WIVSMMidiPart GetMidiPart(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_midiPart(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMMidiPart(ptr) : null;
        }

        public WIVSMMidiPart PushMidiPart(WIVSMMidiPart midiPart)
        {
            if (midiPart == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushMidiPart(CppObjPtr, (nint)midiPart);
            return ptr != IntPtr.Zero ? new WIVSMMidiPart(ptr) : null;
        }

        public void ClearMidiPart()
        {
            VIS_VSM_WIVSMClipboard_clearMidiPart(CppObjPtr);
        }

        /// <summary>
        /// Indexes the audio part list, which is separate from the MIDI part list.
        /// </summary>
        public WIVSMAudioPart GetAudioPart(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_audioPart(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMAudioPart(ptr) : null;
        }

        public WIVSMAudioPart PushAudioPart(WIVSMAudioPart audioPart)
        {
            if (audioPart == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushAudioPart(CppObjPtr, (nint)audioPart);
            return ptr != IntPtr.Zero ? new WIVSMAudioPart(ptr) : null;
        }

        public void ClearAudioPart()
        {
            VIS_VSM_WIVSMClipboard_clearAudioPart(CppObjPtr);
        }

        /// <summary>
        /// Per-type count; ClearAll and HasCopyMidiController walk every VSMControllerType value
        /// through the controller calls.
        /// </summary>
        public ulong GetNumMidiPartController(VSMControllerType type)
        {
            return (ulong)VIS_VSM_WIVSMClipboard_numMidiPartController(CppObjPtr, type);
        }

        public WIVSMMidiController GetMidiPartController(VSMControllerType type, ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_midiPartController(CppObjPtr, type, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMMidiController(ptr) : null;
        }

        /// <summary>
        /// The type argument selects which controller list receives the item; a null controller
        /// returns null without a native call.
        /// </summary>
        public WIVSMMidiController PushMidiPartController(VSMControllerType type, WIVSMMidiController midiController)
        {
            if (midiController == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushMidiPartController(CppObjPtr, type, (nint)midiController);
            return ptr != IntPtr.Zero ? new WIVSMMidiController(ptr) : null;
        }

        public void ClearMidiPartController(VSMControllerType type)
        {
            VIS_VSM_WIVSMClipboard_clearMidiPartController(CppObjPtr, type);
        }

        public WIVSMNote GetNote(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_note(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMNote(ptr) : null;
        }

        public WIVSMNote PushNote(WIVSMNote note)
        {
            if (note == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushNote(CppObjPtr, (nint)note);
            return ptr != IntPtr.Zero ? new WIVSMNote(ptr) : null;
        }

        public void ClearNote()
        {
            VIS_VSM_WIVSMClipboard_clearNote(CppObjPtr);
        }

        /// <summary>
        /// Per-type vibrato event count, read fresh from the native side on each call.
        /// </summary>
        public ulong GetNumVibratoEvents(VSMVibratoEventType type)
        {
            return (ulong)VIS_VSM_WIVSMClipboard_numVibratoEvents(CppObjPtr, type);
        }

        public WIVSMVibratoEvent GetVibratoEvent(VSMVibratoEventType type, ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_vibratoEvent(CppObjPtr, type, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMVibratoEvent(ptr) : null;
        }

        /// <summary>
        /// Null vibratoEvent returns null without calling the native side; otherwise the type
        /// chooses the target list.
        /// </summary>
        public WIVSMVibratoEvent PushVibratoEvent(VSMVibratoEventType type, WIVSMVibratoEvent vibratoEvent)
        {
            if (vibratoEvent == null)
            {
                return null;
            }
            nint ptr = VIS_VSM_WIVSMClipboard_pushVibratoEvent(CppObjPtr, type, (nint)vibratoEvent);
            return ptr != IntPtr.Zero ? new WIVSMVibratoEvent(ptr) : null;
        }

        public void ClearVibratoEvent(VSMVibratoEventType type)
        {
            VIS_VSM_WIVSMClipboard_clearVibratoEvent(CppObjPtr, type);
        }

        /// <summary>
        /// Forwards to the native save call; NumTrackOrderPasteObject and GetTrackOrderPasteObjects
        /// read what the native side holds afterwards.
        /// </summary>
        public void SaveTrackOrderPasteObjects()
        {
            VIS_VSM_WIVSMClipboard_saveTrackOrderPasteObjects(CppObjPtr);
        }

        /// <summary>
        /// Private; reached only through GetTrackOrderPasteObjects, which drops the null results
        /// this returns for zero pointers.
        /// </summary>
        private WIVSMClipboardTrackOrderPasteObject GetTrackOrderPasteObject(ulong index)
        {
            nint ptr = VIS_VSM_WIVSMClipboard_trackOrderPasteObject(CppObjPtr, (nuint)index);
            return ptr != IntPtr.Zero ? new WIVSMClipboardTrackOrderPasteObject(ptr) : null;
        }

        /// <summary>
        /// Only suppresses finalization; it neither calls Destroy nor changes CppObjPtr, so the
        /// native clipboard is released only by Destroy.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
