/*
 * Wraps a native style handle from the vsstyle library and exposes its metadata, such as
 * identifiers, languages, singers, genres, colours and vendor, as count/index pairs. To read one
 * of these, take a NumX property and then call the matching X(i) for i from 0 to NumX minus 1.
 * Most members first check the handle and return a default (an empty string, zero, null or false)
 * when it is IntPtr.Zero, so a wrapper built from a zero handle can still be queried. Audio and
 * MIDI effects are read the same way, and the helpers at the end use those counts and index
 * getters to search, filter and collect effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VSStyle
{
    public class Style
    {
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_parent(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSStyleType Style_type(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_id(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_path(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_name(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr Style_numLanguage(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int Style_language(IntPtr styleHandle, UIntPtr size_t_index);

        /// <summary>
        /// Takes no style handle, so the language ID range is the same for every style.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int Style_minLangID();

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int Style_maxLangID();

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr Style_numSingerGroup(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_singerGroup(IntPtr styleHandle, UIntPtr size_t_index);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr Style_numSingerID(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_singerID(IntPtr styleHandle, UIntPtr size_t_index);

        /// <summary>
        /// Like the language ID range, the singer ID length is queried without a style handle.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr Style_singerIDLength();

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr Style_numGenre(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_genre(IntPtr styleHandle, UIntPtr size_t_index);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr Style_numSubGenre(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_subGenre(IntPtr styleHandle, UIntPtr size_t_index);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr Style_numColor(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_color(IntPtr styleHandle, UIntPtr size_t_index);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr Style_numAudioEffect(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr Style_numMidiEffect(IntPtr styleHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Style_hasAudioEffect(IntPtr styleHandle, IntPtr audioEffectHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Style_hasMidiEffect(IntPtr styleHandle, IntPtr midiEffectHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_audioEffect(IntPtr styleHandle, UIntPtr size_t_index);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_midiEffect(IntPtr styleHandle, UIntPtr size_t_index);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr Style_vendor(IntPtr styleHandle);

        /// <summary>
        /// A null style converts to IntPtr.Zero.
        /// </summary>
        public static explicit operator IntPtr(Style obj)
        {
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;
        /// <summary>
        /// A zero handle leaves CppObjPtr at IntPtr.Zero, which the guarded members below treat as
        /// a style with no data.
        /// </summary>
        internal Style(IntPtr pStyle)
        {
            if (pStyle == IntPtr.Zero)
            {
                return;
            }
            CppObjPtr = pStyle;
        }
        /// <summary>
        /// Leaves the handle at IntPtr.Zero; because CppObjPtr has a protected setter, a derived
        /// class can assign it afterwards.
        /// </summary>
        protected Style() { }
        /// <summary>
        /// Shares the source's handle rather than copying the native style, and a null source
        /// leaves the handle at zero.
        /// </summary>
        protected Style(Style style)
        {
            if (style == null)
            {
                return;
            }
            CppObjPtr = style.CppObjPtr;
        }
        /// <summary>
        /// Unlike the members below, this property does not test for a zero handle. A zero result
        /// from native code gives null, and any other result gives a new StyleManager on each read.
        /// </summary>
        public StyleManager Parent
        {
            get
            {
                var parentPtr = Style_parent(CppObjPtr);
                return parentPtr != IntPtr.Zero ? new StyleManager(parentPtr) : null;
            }
        }

        /// <summary>
        /// Without a handle the type defaults to VSStyleType.System.
        /// </summary>
        public VSStyleType Type => CppObjPtr != IntPtr.Zero ? Style_type(CppObjPtr) : VSStyleType.System;
        public string Id => CppObjPtr != IntPtr.Zero ? Marshal.PtrToStringUni(Style_id(CppObjPtr)) ?? string.Empty : string.Empty;
        public string Path => CppObjPtr != IntPtr.Zero ? Marshal.PtrToStringUni(Style_path(CppObjPtr)) ?? string.Empty : string.Empty;
        public string Name => CppObjPtr != IntPtr.Zero ? Marshal.PtrToStringUni(Style_name(CppObjPtr)) ?? string.Empty : string.Empty;
        /// <summary>
        /// The native size_t count passes through Interop.ValidCountFromUIntPtr before it is
        /// returned as ulong. Without a handle the count is 0, so a for loop bounded by it runs no
        /// times.
        /// </summary>
        public ulong NumLanguage => CppObjPtr != IntPtr.Zero ? Interop.ValidCountFromUIntPtr(Style_numLanguage(CppObjPtr)) : 0;
        /// <summary>
        /// Without a handle this returns 0 for any index.
        /// </summary>
        public int Language(ulong index) => CppObjPtr != IntPtr.Zero ? Style_language(CppObjPtr, (UIntPtr)index) : 0;
        /// <summary>
        /// MinLangID and MaxLangID do not use this style's handle, so they also work on a wrapper
        /// around IntPtr.Zero.
        /// </summary>
        public int MinLangID => Style_minLangID();
        public int MaxLangID => Style_maxLangID();
        public ulong NumSingerGroup => CppObjPtr != IntPtr.Zero ? Interop.ValidCountFromUIntPtr(Style_numSingerGroup(CppObjPtr)) : 0;
        /// <summary>
        /// Unlike Name, this getter has no null coalesce, so a zero string pointer from native code
        /// reaches the caller as null, and only a missing handle yields an empty string. SingerID,
        /// Genre, SubGenre and Color behave the same way.
        /// </summary>
        public string SingerGroup(ulong index) => CppObjPtr != IntPtr.Zero ? Marshal.PtrToStringUni(Style_singerGroup(CppObjPtr, (UIntPtr)index)) : string.Empty;
        public ulong NumSingerID => CppObjPtr != IntPtr.Zero ? Interop.ValidCountFromUIntPtr(Style_numSingerID(CppObjPtr)) : 0;
        public string SingerID(ulong index) => CppObjPtr != IntPtr.Zero ? Marshal.PtrToStringUni(Style_singerID(CppObjPtr, (UIntPtr)index)) : string.Empty;
        /// <summary>
        /// The handle check gates the call even though the native function itself takes no handle.
        /// </summary>
        public ulong SingerIDLength => CppObjPtr != IntPtr.Zero ? Interop.ValidCountFromUIntPtr(Style_singerIDLength()) : 0;
        public ulong NumGenre => CppObjPtr != IntPtr.Zero ? Interop.ValidCountFromUIntPtr(Style_numGenre(CppObjPtr)) : 0;
        public string Genre(ulong index) => CppObjPtr != IntPtr.Zero ? Marshal.PtrToStringUni(Style_genre(CppObjPtr, (UIntPtr)index)) : string.Empty;
        public ulong NumSubGenre => CppObjPtr != IntPtr.Zero ? Interop.ValidCountFromUIntPtr(Style_numSubGenre(CppObjPtr)) : 0;
        public string SubGenre(ulong index) => CppObjPtr != IntPtr.Zero ? Marshal.PtrToStringUni(Style_subGenre(CppObjPtr, (UIntPtr)index)) : string.Empty;
        public ulong NumColor => CppObjPtr != IntPtr.Zero ? Interop.ValidCountFromUIntPtr(Style_numColor(CppObjPtr)) : 0;

        public ulong NumAudioEffect => CppObjPtr != IntPtr.Zero ? Interop.ValidCountFromUIntPtr(Style_numAudioEffect(CppObjPtr)) : 0;
        public ulong NumMidiEffect => CppObjPtr != IntPtr.Zero ? Interop.ValidCountFromUIntPtr(Style_numMidiEffect(CppObjPtr)) : 0;
        public string Vendor => CppObjPtr != IntPtr.Zero ? Marshal.PtrToStringUni(Style_vendor(CppObjPtr)) ?? string.Empty : string.Empty;
        /// <summary>
        /// When this style has no handle, the &amp;&amp; short-circuits to false and no native call
        /// is made.
        /// </summary>
        public bool HasAudioEffect(AudioEffect audioEffect) =>
            CppObjPtr != IntPtr.Zero && Style_hasAudioEffect(CppObjPtr, (IntPtr)audioEffect);
        public bool HasMidiEffect(MidiEffect midiEffect) =>
            CppObjPtr != IntPtr.Zero && Style_hasMidiEffect(CppObjPtr, (IntPtr)midiEffect);

        /// <summary>
        /// The native result is wrapped as it is returned, so null comes back only when this style
        /// has no handle.
        /// </summary>
        public AudioEffect AudioEffect(ulong index) => CppObjPtr != IntPtr.Zero ? new AudioEffect(Style_audioEffect(CppObjPtr, (UIntPtr)index)) : null;
        public MidiEffect MidiEffect(ulong index) => CppObjPtr != IntPtr.Zero ? new MidiEffect(Style_midiEffect(CppObjPtr, (UIntPtr)index)) : null;

        public string Color(ulong index) => CppObjPtr != IntPtr.Zero ? Marshal.PtrToStringUni(Style_color(CppObjPtr, (UIntPtr)index)) : string.Empty;
        /// <summary>
        /// True when MidiEffectByType finds a match, so this check also covers effects that
        /// MidiEffects would filter out.
        /// </summary>
        public bool HasEffect(VSMMidiEffectType type) => MidiEffectByType(type) != null;
        /// <summary>
        /// A linear search that compares each effect's Id with the ID derived from type and returns
        /// the first match, or null if none matches. The loop condition re-reads NumMidiEffect, so
        /// every pass makes a native count call. The ignore list used by MidiEffects is not applied
        /// here.
        /// </summary>
        public MidiEffect MidiEffectByType(VSMMidiEffectType type)
        {
            for (ulong i = 0; i < NumMidiEffect; i++)
            {
                var midiEffect = MidiEffect(i);
                if (midiEffect != null && midiEffect.Id == type.GetMidiEffectID())
                {
                    return midiEffect;
                }
            }
            return null;
        }

        /// <summary>
        /// A lazy iterator: nothing is read from native code until enumeration starts. Each new
        /// enumeration reads the count once and then queries the effects again.
        /// </summary>
        public IEnumerable<MidiEffect> MidiEffects
        {
            get
            {
                var numMidiEffects = NumMidiEffect;
                for (ulong i = 0; i < numMidiEffects; i++)
                {
                    var midiEffect = MidiEffect(i);
                    // Null entries and any ID listed in
                    // WIVSMEffectManagerExtension.IgnoringMidiEffectIds are skipped, so fewer
                    // items than NumMidiEffect can be yielded. For example, with 5 effects and one
                    // of their IDs in that list, 4 are yielded.
                    if (midiEffect != null && !WIVSMEffectManagerExtension.IgnoringMidiEffectIds.Contains(midiEffect.Id))
                    {
                        yield return midiEffect;
                    }
                }
            }
        }
        /// <summary>
        /// Returns a new list on every call. It holds the audio effects in index order for Audio,
        /// the filtered MIDI effects for Midi, and nothing for any other type.
        /// </summary>
        public List<Effect> GetEffectsInStyle(VSStyleEffectType type)
        {
            var effectList = new List<Effect>();
            switch (type)
            {
                case VSStyleEffectType.Audio:
                    var numAudios = NumAudioEffect;
                    for (ulong i = 0; i < numAudios; i++)
                    {
                        var audioEffect = AudioEffect(i);
                        // Null results are left out of the list.
                        if (audioEffect != null)
                            effectList.Add(audioEffect);
                    }
                    break;
                case VSStyleEffectType.Midi:
                    // ToList runs the lazy MidiEffects sequence once, so iterating the returned
                    // list makes no further native calls. Each element is cast to Effect to fit
                    // the list type.
                    return MidiEffects.Select(x => (Effect)x).ToList();
                default: break;
            }
            return effectList;
        }
    }
}
