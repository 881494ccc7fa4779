/*
 * Gives write access to a MIDI part held by the native "vmm" library: each method and property
 * passes the part's CppObjPtr to one native function and converts the result. Setters return the
 * native success flag unchanged. Lookups and inserts turn a returned native pointer into a new
 * wrapper (MutableClip, MutableAudioEffect, MutableMidiEffect, MutableNote or
 * MutableMidiController), or null when the pointer is zero. The Has methods take such wrappers
 * back and pass their raw pointers to native code, so membership is decided there. No managed
 * state is kept apart from the inherited pointer.
 */
using System;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VMM
{
    public class MutableMidiPart : MidiPartBase
    {

        /// <summary>
        /// All imports follow one pattern: the native part pointer comes first, bool results are
        /// marshalled as a single byte (U1), strings as UTF-16 pointers (LPWStr), and indices as
        /// native-sized unsigned integers (SysUInt); the search-path attribute limits the loader to
        /// user-added directories.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_parent(IntPtr mutableMidiPart);

        /// <summary>
        /// The duration crosses as a 32-bit signed int (I4), which is why SetDuration casts the
        /// tick value to int before calling.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_setDuration(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.I4)] int duration);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_setStyleName(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.LPWStr)] string styleName);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_setStylePresetID(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.LPWStr)] string stylePresetID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_setVoiceBankID(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.LPWStr)] string voiceBankID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_setLangID(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.I4)] int langID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_setAiVoiceBankID(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.LPWStr)] string aiVoiceBankID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_addAiLangID(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.I4)] int aiLangID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_setSecondaryVoiceBankID(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.LPWStr)] string voiceBankID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_setSecondaryAiVoiceBankID(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.LPWStr)] string voiceBankID);

        /// <summary>
        /// Returns a raw pointer; the managed wrappers below treat a zero result as "no such
        /// effect" and map it to null.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_audioEffect(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.SysUInt)] UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_hasAudioEffect(IntPtr mutableMidiPart, IntPtr mutableAudioEffect);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_insertAudioEffect(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.SysUInt)] UIntPtr index, [In][MarshalAs(UnmanagedType.LPWStr)] string effectID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_midiEffect(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.SysUInt)] UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_hasMidiEffect(IntPtr mutableMidiPart, IntPtr mutableMidiEffect);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_insertMidiEffect(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.SysUInt)] UIntPtr index, [In][MarshalAs(UnmanagedType.LPWStr)] string effectID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_note(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.SysUInt)] UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_hasNote(IntPtr mutableMidiPart, IntPtr mutableNote);

        /// <summary>
        /// Arguments go in the order position, duration, lyric, phoneme, language ID; both tick
        /// values cross as 32-bit ints.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_insertNote(IntPtr mutableMidiPart, [In][MarshalAs(UnmanagedType.I4)] int pos, [In][MarshalAs(UnmanagedType.I4)] int duration, [In][MarshalAs(UnmanagedType.LPWStr)] string lyric, [In][MarshalAs(UnmanagedType.LPWStr)] string phoneme, [In][MarshalAs(UnmanagedType.I4)] int langID);

        /// <summary>
        /// The controller type enum is passed by value as its underlying integer, and there is no
        /// index argument, so this lookup yields one controller per type.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_midiController(IntPtr mutableMidiPart, VMMMidiControllerType type);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool VIS_VMM_MutableMidiPart_hasMidiController(IntPtr mutableMidiPart, IntPtr mutableMidiController);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_addMidiController(IntPtr mutableMidiPart, VMMMidiControllerType type);

        /// <summary>
        /// Wraps a pointer handed out by other native calls; being internal, only this assembly can
        /// create a part from a raw pointer.
        /// </summary>
        internal MutableMidiPart(IntPtr pMutableMidiPart) : base(pMutableMidiPart) { }

        /// <summary>
        /// Builds a second wrapper from an existing one through the base constructor; this class
        /// makes no native call for it.
        /// </summary>
        public MutableMidiPart(MutableMidiPart mutableMidiPart) : base(mutableMidiPart) { }

        public MutableClip? Parent
        {
            get
            {
                // Native code is asked for the owning clip on every read, so each access builds a
                // new MutableClip wrapper, and two reads give different wrapper objects even for
                // the same clip.
                IntPtr clipPtr = VIS_VMM_MutableMidiPart_parent(CppObjPtr);
                if (clipPtr != IntPtr.Zero)
                {
                    return new MutableClip(clipPtr);
                }
                // A zero pointer from native code is reported as null rather than wrapped, so
                // callers must null-check Parent.
                return null;
            }
        }

        /// <summary>
        /// Change Part duration.
        /// </summary>
        /// <param name="durationTick">New duration in tick</param>
        /// <returns>If change successfully, return true, else return false.</returns>
        public bool SetDuration(VSMRelTick durationTick)
        {
            // The tick value is cast to int to match the native I4 parameter, with no range check
            // here; for example a duration of 1920 ticks reaches native code as 1920, and the
            // returned bool is the native result unchanged.
            return VIS_VMM_MutableMidiPart_setDuration(CppObjPtr, (int)durationTick.Value);
        }

        /// <summary>
        /// 設定した値で再生したいスタイルの名前を変更する。スタイルが無い時は失敗を返します。
        /// （例えばChorus1を設定）
        /// </summary>
        /// <param name="styleName">スタイル名（新規取得）</param>
        /// <returns>true if change successfully</returns>
        public bool SetStyleName(string styleName)
        {
            // The name is marshalled as a UTF-16 string for this call only; nothing is stored on
            // the managed side, so a false return leaves this wrapper exactly as it was.
            return VIS_VMM_MutableMidiPart_setStyleName(CppObjPtr, styleName);
        }

        /// <summary>
        /// スタイルプリセットIDを変更する。
        /// （例えばAAAA-BBBB-CCCC-DDDD）
        /// </summary>
        /// <param name="stylePresetID">スタイルプリセットID（新規取得）</param>
        /// <returns>true if change successfully</returns>
        public bool SetStylePresetID(string stylePresetID)
        {
            // Same pattern as SetStyleName: one native call, the string marshalled as UTF-16, and
            // the native success flag returned as is.
            return VIS_VMM_MutableMidiPart_setStylePresetID(CppObjPtr, stylePresetID);
        }

        /// <summary>
        /// 再生する歌声合成用ボイスライブラリを変更する。
        /// </summary>
        /// <param name="voiceBankID">ボイスライブラリID（新規取得）</param>
        /// <returns>変更に成功した場合はtrue、失敗した場合はfalse</returns>
        public bool SetVoiceBankID(string voiceBankID)
        {
            // No managed copy of the ID is kept, so repeated calls each go to native code and only
            // the native part knows which value is current.
            return VIS_VMM_MutableMidiPart_setVoiceBankID(CppObjPtr, voiceBankID);
        }

        /// <summary>
        /// ボイスライブラリの言語を指定する言語IDを設定する。
        /// 指定したIDが存在しない場合は、なにも行われない。
        /// </summary>
        /// <param name="langID">言語ID（新規取得）</param>
        /// <returns>変更に成功した場合はtrue, 失敗した場合はfalse</returns>
        public bool SetLangID(int langID)
        {
            // The language ID crosses as a 32-bit int; an unknown ID shows up only as a false
            // return, since nothing is thrown on this side.
            return VIS_VMM_MutableMidiPart_setLangID(CppObjPtr, langID);
        }

        /// <summary>
        /// AiVoiceボイスライブラリを変更する。
        /// </summary>
        /// <param name="aiVoiceBankID">AiVoiceボイスライブラリID（新規取得）</param>
        /// <returns>変更に成功した場合はtrue、失敗した場合はfalse</returns>
        public bool SetAiVoiceBankID(string aiVoiceBankID)
        {
            // Goes to its own native entry point, separate from SetVoiceBankID, and reports
            // success the same way.
            return VIS_VMM_MutableMidiPart_setAiVoiceBankID(CppObjPtr, aiVoiceBankID);
        }

        /// <summary>
        /// AiVoiceボイスライブラリの言語を指定する言語IDを追加する。
        /// 指定したIDが存在しない場合は、なにも行われない。
        /// </summary>
        /// <param name="aiLangID">言語ID（新規取得）</param>
        /// <returns>変更に成功した場合はtrue、失敗した場合はfalse</returns>
        public bool AddAiLangID(int aiLangID)
        {
            // Each call sends one ID to native code; duplicates and earlier additions are not
            // tracked or filtered on the managed side.
            return VIS_VMM_MutableMidiPart_addAiLangID(CppObjPtr, aiLangID);
        }

        /// <summary>
        /// 複数歌声ライブラリを併用する場合の、再生する歌声合成用ボイスライブラリを変更する。
        /// </summary>
        /// <param name="secondaryVoiceBankID">ボイスライブラリID（新規取得）</param>
        /// <returns>変更に成功した場合はtrue、失敗した場合はfalse</returns>
        public bool SetSecondaryVoiceBankID(string secondaryVoiceBankID)
        {
            // The secondary ID goes through a separate native entry point from the primary one, so
            // setting it does not pass through SetVoiceBankID.
            return VIS_VMM_MutableMidiPart_setSecondaryVoiceBankID(CppObjPtr, secondaryVoiceBankID);
        }

        /// <summary>
        /// 複数歌声ライブラリを併用する場合の、再生するAiVoiceボイスライブラリを変更する。
        /// </summary>
        /// <param name="secondaryAiVoiceBankID">AiVoiceボイスライブラリID（新規取得）</param>
        /// <returns>変更に成功した場合はtrue、失敗した場合はfalse</returns>
        public bool SetSecondaryAiVoiceBankID(string secondaryAiVoiceBankID)
        {
            // Mirrors SetSecondaryVoiceBankID for the AiVoice library, returning the native
            // success flag unchanged.
            return VIS_VMM_MutableMidiPart_setSecondaryAiVoiceBankID(CppObjPtr, secondaryAiVoiceBankID);
        }

        /// <summary>
        /// AudioEffectを取得できるオブジェクトを取得.
        /// </summary>
        /// <param name="index">AudioEffect index</param>
        /// <returns>If has index, return MutableAudioEffect, else return null.</returns>
        public MutableAudioEffect? GetAudioEffect(ulong index)
        {
            // The ulong index is converted to a native-sized unsigned integer for the SysUInt
            // parameter, and each call builds a new wrapper around the returned pointer; nothing
            // is cached.
            IntPtr audioEffectPointer = VIS_VMM_MutableMidiPart_audioEffect(CppObjPtr, (UIntPtr)index);
            if (audioEffectPointer != IntPtr.Zero)
                return new MutableAudioEffect(audioEffectPointer);
            return null;
        }

        ///<summary>
        /// 引数で指定したEFFECTが自身に含まれているかを判定
        /// </summary>
        /// <param name="mutableAudioEffect"> 参照したいAudioEffectのMutableAudioEffectインスタンス</param>
        /// <returns>If it has the AudioEffect, return true, else return false.</returns>
        public bool HasAudioEffect(MutableAudioEffect mutableAudioEffect)
        {
            // The effect's raw pointer, taken through its explicit IntPtr conversion, is what
            // native code checks, so the result does not depend on which wrapper object is passed.
            return VIS_VMM_MutableMidiPart_hasAudioEffect(CppObjPtr, (IntPtr)mutableAudioEffect);
        }

        /// <summary>
        /// Insert AudioEffect.
        /// </summary>
        public MutableAudioEffect? InsertAudioEffect(ulong index, string effectID)
        {
            // The index sets the insertion position and effectID the effect to create; a zero
            // result becomes null, so callers must null-check before using the new effect.
            IntPtr audioEffectPointer = VIS_VMM_MutableMidiPart_insertAudioEffect(CppObjPtr, (UIntPtr)index, effectID);
            if (audioEffectPointer != IntPtr.Zero)
                return new MutableAudioEffect(audioEffectPointer);
            return null;
        }

        /// <summary>
        /// MIDIEffectを取得できるオブジェクトを取得.
        /// </summary>
        /// <param name="index">MIDIEffect index</param>
        /// <returns>If has index，return MutableMidiEffect, else return null</returns>
        public MutableMidiEffect? GetMidiEffect(ulong index)
        {
            // Same lookup pattern as GetAudioEffect, but against the part's MIDI effects; a zero
            // pointer becomes null.
            IntPtr midiEffectPointer = VIS_VMM_MutableMidiPart_midiEffect(CppObjPtr, (UIntPtr)index);
            if (midiEffectPointer != IntPtr.Zero)
                return new MutableMidiEffect(midiEffectPointer);
            return null;
        }

        /// <summary>
        /// 引数で指定したMIDIEFFECTが自身に含まれているかを判定
        /// </summary>
        /// <param name="mutableMidiEffect">取得したいMIDIEffectの MutableMidiEffectインスタンス</param>
        /// <returns>含まれているならtrue、含まれていないならfalse</returns>
        public bool HasMidiEffect(MutableMidiEffect mutableMidiEffect)
        {
            // As with HasAudioEffect, membership is checked by the raw pointer, not by wrapper
            // identity.
            return VIS_VMM_MutableMidiPart_hasMidiEffect(CppObjPtr, (IntPtr)mutableMidiEffect);
        }

        /// <summary>
        /// Insert MIDIEffect.
        /// </summary>
        public MutableMidiEffect? InsertMidiEffect(ulong index, string effectID)
        {
            // Works like InsertAudioEffect: a non-zero pointer is wrapped as the new MIDI effect,
            // and zero gives null.
            IntPtr midiEffectPointer = VIS_VMM_MutableMidiPart_insertMidiEffect(CppObjPtr, (UIntPtr)index, effectID);
            if (midiEffectPointer != IntPtr.Zero)
                return new MutableMidiEffect(midiEffectPointer);
            return null;
        }

        /// <summary>
        /// Noteを取得できるオブジェクトを取得.
        /// </summary>
        /// <param name="index">Note index</param>
        /// <returns>If has index, return MutableNote, else return null.</returns>
        public MutableNote? GetNote(ulong index)
        {
            // Index lookup of a note; each call returns a new MutableNote wrapper, or null when
            // native code returns zero.
            IntPtr notePointer = VIS_VMM_MutableMidiPart_note(CppObjPtr, (UIntPtr)index);
            if (notePointer != IntPtr.Zero)
                return new MutableNote(notePointer);
            return null;
        }

        public bool HasNote(MutableNote mutableNote)
        {
            // Passes the note's raw pointer through its explicit IntPtr conversion, so a note
            // wrapper obtained earlier can be checked against this part.
            return VIS_VMM_MutableMidiPart_hasNote(CppObjPtr, (IntPtr)mutableNote);
        }

        /// <summary>
        /// ノートを挿入する。
        /// </summary>
        /// <param name="insertTick">挿入開始位置</param>
        /// <param name="durationTick">挿入長</param>
        /// <param name="lyric">歌詞</param>
        /// <param name="phoneme">発音記号</param>
        /// <param name="langID">言語ID</param>
        /// <returns>成功なら挿入されたノートのMutableNote。失敗ならnullを返す</returns>
        public MutableNote? InsertNote(VSMRelTick insertTick, VSMRelTick durationTick, string lyric, string phoneme, int langID)
        {
            // Both ticks are cast to int for the native I4 parameters, so insertTick 480 and
            // durationTick 240 reach native code as 480 and 240; lyric and phoneme are marshalled
            // as UTF-16 strings, and a zero result becomes null.
            IntPtr notePointer = VIS_VMM_MutableMidiPart_insertNote(CppObjPtr, (int)insertTick.Value, (int)durationTick.Value, lyric, phoneme, langID);
            if (notePointer != IntPtr.Zero)
                return new MutableNote(notePointer);
            return null;
        }

        /// <summary>
        /// MidiControllerを取得できるオブジェクトを取得.
        /// </summary>
        /// <param name="type">バンク・プログラム切り替え情報</param>
        /// <returns>If has MidiController，return MutableMidiController, else return null</returns>
        public MutableMidiController? GetMidiController(VMMMidiControllerType type)
        {
            // Looked up by controller type rather than by index; a zero result becomes null
            // instead of a wrapper.
            IntPtr midiControllerPointer = VIS_VMM_MutableMidiPart_midiController(CppObjPtr, type);
            if (midiControllerPointer != IntPtr.Zero)
                return new MutableMidiController(midiControllerPointer);
            return null;
        }

        /// <summary>
        /// 引数で指定したMidiControllerが自身に含まれているか　
        /// </summary>
        /// <param name="mutableMidiController">MidiControllerのMutableMidiController</param>
        /// <returns>含まれているならtrue、含まれていないならfalse</returns>
        public bool HasMidiController(MutableMidiController mutableMidiController)
        {
            // Like the other Has methods, this compares by raw pointer in native code.
            return VIS_VMM_MutableMidiPart_hasMidiController(CppObjPtr, (IntPtr)mutableMidiController);
        }

        /// <summary>
        /// 引数で指定した情報を持つ MidiController を追加する。
        /// </summary>
        /// <param name="type">バンク・プログラム切り替え情報</param>
        /// <returns>成功なら追加された MidiController のオブジェクト、失敗なら null</returns>
        public MutableMidiController? AddMidiController(VMMMidiControllerType type)
        {
            var midiControllerPointer = VIS_VMM_MutableMidiPart_addMidiController(CppObjPtr, type);

            // Wraps the newly added controller, or returns null when native code returns zero, so
            // callers must null-check before use.
            return midiControllerPointer != IntPtr.Zero ? new MutableMidiController(midiControllerPointer) : null;
        }
    }
}
