// <summary>
//   Provides part base interfaces for MIDI data.
// </summary>

#nullable enable

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Wraps a native MIDI part object, reached through the CppObjPtr handle inherited from
    /// PartBase, and exposes its timing, style, voice bank and language settings as read-only
    /// members, along with counts of its effects and notes. Every getter calls into the vmm library
    /// on each access, so nothing is cached here and each read reflects the native object at that
    /// moment. Native string pointers are read as UTF-16 text, and size_t results arrive as UIntPtr
    /// and are widened to UInt64. Language IDs can be read one at a time through AiLangIDByIndex,
    /// or all at once through AiLangIDs, which combines the size query with the index query.
    /// </summary>
    public class MidiPartBase : PartBase
    {
        /// <summary>
        /// Every import binds to the vmm library with the cdecl convention and searches user-added
        /// directories for it; each takes the native part pointer as its first argument.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern int VIS_VMM_MidiPartBase_duration(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MidiPartBase_styleName(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MidiPartBase_stylePresetID(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MidiPartBase_voiceBankID(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern int VIS_VMM_MidiPartBase_langID(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MidiPartBase_aiVoiceBankID(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern UIntPtr VIS_VMM_MidiPartBase_aiLangIDSize(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern int VIS_VMM_MidiPartBase_aiLangIDByIndex(IntPtr part, UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MidiPartBase_secondaryVoiceBankID(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MidiPartBase_secondaryAiVoiceBankID(IntPtr part);

        /// <summary>
        /// The count queries report success as a one-byte bool and write the count to the out
        /// parameter; the getters below read that value only when the call succeeds.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MidiPartBase_numAudioEffects(IntPtr part, out UIntPtr numAudioEffects);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MidiPartBase_numMidiEffects(IntPtr part, out UIntPtr numMidiEffects);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MidiPartBase_numNotes(IntPtr part, out UIntPtr numNotes);

        #region (public) Constructor
        /// <summary>
        /// Takes a raw native pointer handed over by other wrappers in this assembly and passes it
        /// straight to PartBase.
        /// </summary>
        internal MidiPartBase(IntPtr pPart) : base(pPart)
        {
            return;
        }

        /// <summary>
        /// Hands the other wrapper to the PartBase copy constructor, which decides what is shared
        /// or copied.
        /// </summary>
        public MidiPartBase(MidiPartBase part) : base(part)
        {
            return;
        }
        #endregion

        #region (public) Properties
        public int Duration
        { // @property
            get
            {
                return VIS_VMM_MidiPartBase_duration(CppObjPtr);
            }
        }
        public string StyleName
        { // @property
            get
            {
                // Marshal.PtrToStringUni returns null for a zero pointer, so a missing native
                // string becomes an empty string rather than null; the other string properties
                // follow the same pattern.
                return Marshal.PtrToStringUni(VIS_VMM_MidiPartBase_styleName(CppObjPtr)) ?? string.Empty;
            }
        }
        public string StylePresetID
        { // @property
            get
            {
                return Marshal.PtrToStringUni(VIS_VMM_MidiPartBase_stylePresetID(CppObjPtr)) ?? string.Empty;
            }
        }
        public string VoiceBankID
        { // @property
            get
            {
                return Marshal.PtrToStringUni(VIS_VMM_MidiPartBase_voiceBankID(CppObjPtr)) ?? string.Empty;
            }
        }
        public int LangID
        { // @property
            get
            {
                return VIS_VMM_MidiPartBase_langID(CppObjPtr);
            }
        }
        public string AiVoiceBankID
        { // @property
            get
            {
                return Marshal.PtrToStringUni(VIS_VMM_MidiPartBase_aiVoiceBankID(CppObjPtr)) ?? string.Empty;
            }
        }
        public UInt64 AiLangIDSize
        { // @property
            get
            {
                UIntPtr retval = VIS_VMM_MidiPartBase_aiLangIDSize(CppObjPtr);
                // On a 32-bit process UIntPtr holds only 32 bits, so the value is read with
                // ToUInt32 and then widened; otherwise it is read as 64 bits.
                return UIntPtr.Size != 4 ? retval.ToUInt64() : retval.ToUInt32();
            }
        }
        public List<int> AiLangIDs
        { // @property
            get
            {
                List<int> retval = new();
                // AiLangIDSize is evaluated again on every pass, so each iteration makes one
                // native size call in addition to the index call.
                for (UInt64 i = 0; i < this.AiLangIDSize; ++i)
                {
                    int langId = this.AiLangIDByIndex(i);
                    // Negative IDs are dropped, so the list can be shorter than AiLangIDSize; for
                    // example, native IDs 1, -1 and 5 yield the list [1, 5].
                    if (0 <= langId)
                    {
                        retval.Add(langId);
                    }
                }
                return retval;
            }
        }
        public UInt64 NumAudioEffects
        { // @property
            get
            {
                // A failed native call yields 0, the same value as a part with no audio effects,
                // so this value alone cannot tell the two cases apart; NumMidiEffects and NumNotes
                // behave the same way.
                return VIS_VMM_MidiPartBase_numAudioEffects(CppObjPtr, out UIntPtr value)
                    ? UIntPtr.Size != 4 ? value.ToUInt64() : value.ToUInt32()
                    : 0;
            }
        }
        public UInt64 NumMidiEffects
        { // @property
            get
            {
                return VIS_VMM_MidiPartBase_numMidiEffects(CppObjPtr, out UIntPtr value)
                    ? (UIntPtr.Size != 4 ? value.ToUInt64() : value.ToUInt32())
                    : 0;
            }
        }
        public UInt64 NumNotes
        { // @property
            get
            {
                return VIS_VMM_MidiPartBase_numNotes(CppObjPtr, out UIntPtr value)
                    ? UIntPtr.Size != 4 ? value.ToUInt64() : value.ToUInt32()
                    : 0;
            }
        }
        #endregion

        #region (public) Methods
        /// <summary>
        /// The index is cast to UIntPtr for the native call, and the returned ID is passed through
        /// unfiltered, negative values included, unlike in AiLangIDs.
        /// </summary>
        public int AiLangIDByIndex(UInt64 index)
        {
            return VIS_VMM_MidiPartBase_aiLangIDByIndex(CppObjPtr, (UIntPtr)index);
        }
        #endregion
    }
}
