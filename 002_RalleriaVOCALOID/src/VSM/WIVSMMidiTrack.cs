/*
 * Wraps a native MIDI track object from the "vsm" library, so that managed code can query and edit
 * its parts, its freeze state and its editor settings. Every member forwards to a cdecl export and
 * passes the handle kept by the base class (CppObjPtr) along with marshalled arguments. Null
 * managed arguments are screened out before any native call and yield false or null. Every
 * non-zero part pointer that comes back gets a fresh WIVSMMidiPart wrapper, and a zero pointer
 * becomes null. The part, note and selected-note sequences are built lazily by indexing parts from
 * 0 up to NumParts, flattening each part's notes and then filtering on selection.
 */
namespace Ralleria.VOCALOID.VSM
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// MIDI トラック
    /// </summary>
    public class WIVSMMidiTrack : WIVSMTrack
    {
        /// <summary>
        /// Every import loads the library named vsm from the user-added DLL directories and uses
        /// the cdecl convention. Each bool result or argument is marshalled as a single byte (I1)
        /// to match a one-byte C++ bool rather than the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMMidiTrack_isEnabledMidiRecording(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiTrack_setMidiRecording(IntPtr cppobjptr
            , [MarshalAs(UnmanagedType.I1)] bool isEnabled);
        /// <summary>
        /// The index travels as UIntPtr so that its width matches a native size_t in both 32-bit
        /// and 64-bit processes.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiTrack_part(IntPtr cppobjptr
            , UIntPtr size_t_index);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMMidiTrack_hasPart(IntPtr cppobjptr
            , IntPtr part);
        /// <summary>
        /// The name is marshalled in only, as a null-terminated UTF-16 string (LPWStr), so nothing
        /// the native side does to its copy comes back to the managed string.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiTrack_insertPart(IntPtr cppobjptr
            , int absPosition
            , int duration
            , [MarshalAs(UnmanagedType.LPWStr), In] string name);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiTrack_duplicatePart(IntPtr cppobjptr
            , int absPosition
            , IntPtr part);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMMidiTrack_removePart(IntPtr cppobjptr
            , IntPtr part);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMMidiTrack_movePart(IntPtr cppobjptr
            , int absPosition
            , IntPtr toTrack
            , IntPtr midiPart);
        /// <summary>
        /// Unlike the other part edits, the split position here is an offset within the part, not
        /// an absolute track tick.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiTrack_dividePart(IntPtr cppobjptr
            , int relPosTick
            , IntPtr part);
        /// <summary>
        /// The managed IntPtr array reaches native code as a pointer to its first element, and its
        /// element count travels separately as a 64-bit value.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiTrack_joinParts(IntPtr cppobjptr
            , IntPtr[] parts
            , ulong size);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiTrack_minPartDuration(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiTrack_maxPartDuration(IntPtr cppobjptr
            , int tickStart);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMMidiTrack_isFrozen(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMMidiTrack_canFreeze(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiTrack_setFreeze(IntPtr cppobjptr
            , [MarshalAs(UnmanagedType.I1)] bool isFrozen);
        /// <summary>
        /// This returns a pointer to a UTF-16 string, and the managed getter copies that string
        /// out.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiTrack_waveFilePath(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiTrack_setWaveFilePath(IntPtr cppobjptr
            , [MarshalAs(UnmanagedType.LPWStr), In] string renderedFilePath);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiTrack_storeAudioEffectBypass(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiTrack_lastScrollPositionNoteNumber(IntPtr cppobjptr);
        /// <summary>
        /// The boolean result reports whether the native side accepted the note number.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMMidiTrack_setLastScrollPositionNoteNumber(IntPtr cppobjptr
            , int noteNumber);

        #region 構築
        /// <summary>
        /// Wraps a raw native track pointer, for use where a native call has already produced a
        /// track handle; the public overload builds from an existing WIVSMTrack.
        /// </summary>
        internal WIVSMMidiTrack(IntPtr pTrack)
            : base(pTrack)
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WIVSMMidiTrack(WIVSMTrack track)
            : base(track)
        {
        }
        #endregion

        #region 公開メソッド
        /// <summary>
        /// MIDI レコーダの有効性
        /// </summary>
        public bool IsEnabledMidiRecording
        {
            get
            {
                // Nothing is cached on the managed side, so every read asks the native track
                // again.
                return VIS_VSM_WIVSMMidiTrack_isEnabledMidiRecording(this.CppObjPtr);
            }
            set
            {
                VIS_VSM_WIVSMMidiTrack_setMidiRecording(this.CppObjPtr, value);
            }
        }
        /// <summary>
        /// 書き出し(フリーズ)状態
        /// </summary>
        public bool IsFrozen
        {
            get
            {
                return VIS_VSM_WIVSMMidiTrack_isFrozen(this.CppObjPtr);
            }
            set
            {
                VIS_VSM_WIVSMMidiTrack_setFreeze(this.CppObjPtr, value);
            }
        }
        /// <summary>
        /// 書き出し(フリーズ)音声ファイルパス
        /// </summary>
        public string WaveFilePath
        {
            get
            {
                // PtrToStringUni returns null for a zero pointer, and the ?? turns that into an
                // empty string, so this getter never returns null.
                return Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiTrack_waveFilePath(this.CppObjPtr)) ?? string.Empty;
            }
            set
            {
                // A null value marshals as a null pointer and is passed on unchanged.
                VIS_VSM_WIVSMMidiTrack_setWaveFilePath(this.CppObjPtr, value);
            }
        }

        /// <summary>
        /// トラック内にある MIDI パートを取得する。
        /// </summary>
        /// <param name="index">[in] インデックス(0 ～ NumClips-1)</param>
        /// <returns>MIDI パート。指定パートがない場合は null</returns>
        public WIVSMMidiPart? GetPart(ulong index)
        {
            // A zero pointer means there is no part at this index, and it becomes null rather than
            // a wrapper around an empty handle.
            IntPtr ptr = VIS_VSM_WIVSMMidiTrack_part(this.CppObjPtr, (UIntPtr)index);
            if (ptr != IntPtr.Zero)
            {
                // A new wrapper is built on every call, so two calls with the same index return
                // two separate instances around the same native pointer.
                return new WIVSMMidiPart(ptr);
            }

            return null;
        }
        /// <summary>
        /// 指定の WIVSMMidiPart を含むかどうかを返します。
        /// </summary>
        /// <param name="midiPart">確認対象 WIVSMMidiPart</param>
        /// <returns>含む場合は true, 含んでいないか引数が不正の場合は false</returns>
        public bool HasPart(WIVSMMidiPart? midiPart)
        {
            // The null check comes first because the explicit IntPtr conversion below needs a real
            // object.
            if (midiPart == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiTrack_hasPart(this.CppObjPtr, (IntPtr)midiPart);
        }

        /// <summary>
        /// 絶対位置(ティック単位)から duration (デュレーション、ティック単位)長の MIDI パートを挿入する。
        /// 名称変更はこの時点では行わない。
        /// </summary>
        /// <param name="absPosTick">[in] 挿入開始絶対位置</param>
        /// <param name="durationTick">[in] MIDI パートの長さ</param>
        /// <param name="name">[in] 名前。NULL はだめ</param>
        /// <returns>挿入した MIDI パート。リソース不足の場合は null</returns>
        public WIVSMMidiPart? InsertPart(VSMAbsTick absPosTick, VSMRelTick durationTick, string name)
        {
            // A null name is refused here and never reaches native code, but it returns the same
            // null as a failed insert, so a caller cannot tell the two apart.
            if (name == null)
            {
                return null;
            }
            // Both tick structs are narrowed to int as the native signature expects; for example,
            // absPosTick 1920 with durationTick 480 asks for a part starting at tick 1920 that is
            // 480 ticks long.
            IntPtr ptr = VIS_VSM_WIVSMMidiTrack_insertPart(this.CppObjPtr, (int)absPosTick.Value, (int)durationTick.Value, name);
            if (ptr != IntPtr.Zero)
            {
                return new WIVSMMidiPart(ptr);
            }

            return null;
        }
        /// <summary>
        /// 指定の MIDI パートを削除する。
        /// </summary>
        /// <param name="midiPart">[in] 削除対象となる MIDI パート</param>
        /// <returns>削除の成否</returns>
        public bool RemovePart(WIVSMMidiPart? midiPart)
        {
            // A null part reports failure right away, with no native call.
            if (midiPart == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiTrack_removePart(this.CppObjPtr, (IntPtr)midiPart);
        }

        /// <summary>
        /// 絶対位置(ティック単位)に指定の MIDI パートを移動する。同一トラック内でも移動可能。
        /// </summary>
        /// <param name="absPosTick">[in] 挿入開始絶対位置</param>
        /// <param name="toMidiTrack">[in] 移動先 MIDI トラック</param>
        /// <param name="midiPart">[in] 移動元 MIDI パート</param>
        /// <returns>成否</returns>
        public bool MovePart(VSMAbsTick absPosTick, WIVSMMidiTrack? toMidiTrack, WIVSMMidiPart? midiPart)
        {
            // If either the target track or the part is null, the move is reported as failed and
            // native code is never reached; to move a part within this track, pass this track as
            // toMidiTrack.
            if (toMidiTrack == null || midiPart == null)
            {
                return false;
            }
            // The target is cast up to WIVSMTrack first so that the base class's IntPtr conversion
            // supplies its handle, while this track's own handle goes as the first argument.
            return VIS_VSM_WIVSMMidiTrack_movePart(this.CppObjPtr, (int)absPosTick.Value, (IntPtr)(WIVSMTrack)toMidiTrack, (IntPtr)midiPart);
        }
        /// <summary>
        /// 指定の MIDI パートを複製して指定位置に配置する。
        /// </summary>
        /// <param name="absPosTick">[in] 挿入開始絶対位置</param>
        /// <param name="midiPart">[in] 複製する MIDI パート</param>
        /// <returns>複製後の MIDI パート</returns>
        public WIVSMMidiPart? DuplicatePart(VSMAbsTick absPosTick, WIVSMMidiPart? midiPart)
        {
            // A null source part returns null, the same result as a native failure.
            if (midiPart == null)
            {
                return null;
            }
            // The absolute position sets where the copy is placed, and a zero pointer from native
            // code means no copy was produced.
            IntPtr ptr = VIS_VSM_WIVSMMidiTrack_duplicatePart(this.CppObjPtr, (int)absPosTick.Value, (IntPtr)midiPart);
            if (ptr != IntPtr.Zero)
            {
                return new WIVSMMidiPart(ptr);
            }
            return null;
        }
        /// <summary>
        /// 指定の位置で MIDI パートを２分割する。新しく分割された MIDI パートのハンドルを返す。分割された新しい MIDI パートは必ず直後に生成される。
        /// </summary>
        /// <param name="relPosTick">[in] 分割位置相対位置 [ティック]</param>
        /// <param name="midiPart">[in] 元となる MIDI パート</param>
        /// <returns>分割された MIDI パート</returns>
        public WIVSMMidiPart? DividePart(VSMRelTick relPosTick, WIVSMMidiPart? midiPart)
        {
            // A null source part returns null without calling native code.
            if (midiPart == null)
            {
                return null;
            }
            // The split point is given relative to the part, so the same relPosTick value splits
            // any part at the same distance into it, wherever that part sits on the track.
            IntPtr ptr = VIS_VSM_WIVSMMidiTrack_dividePart(this.CppObjPtr, (int)relPosTick.Value, (IntPtr)midiPart);
            if (ptr != IntPtr.Zero)
            {
                return new WIVSMMidiPart(ptr);
            }
            return null;
        }

        /// <summary>
        /// MIDI パート結合
        /// 全て同じトラック上にあって時系列に並んでいるときのみ結合可能
        /// </summary>
        /// <param name="parts">[in] 結合対象 MIDI パートのハンドル</param>
        /// <returns>結合された MIDI パート</returns>
        public WIVSMMidiPart? JoinParts(WIVSMMidiPart[]? parts)
        {
            // A null or empty array returns null without calling native code, since there would be
            // nothing to join.
            if (parts == null || parts.Length == 0)
            {
                return null;
            }

            // The handle array keeps the caller's order, and any null entry becomes a zero pointer
            // instead of throwing, which leaves the native join to accept or reject it.
            IntPtr[] partsArray = new IntPtr[parts.Length];
            for (int i = 0; i < parts.Length; ++i)
            {
                partsArray[i] = parts[i] == null ? IntPtr.Zero : (IntPtr)parts[i];
            }

            // The length goes as ulong to match the 64-bit count parameter of the import; a zero
            // return pointer means the join failed.
            IntPtr ptr = VIS_VSM_WIVSMMidiTrack_joinParts(this.CppObjPtr, partsArray, (ulong)partsArray.Length);

            if (ptr != IntPtr.Zero)
            {
                return new WIVSMMidiPart(ptr);
            }

            return null;
        }

        /// <summary>
        /// 最小パート長
        /// </summary>
        /// <returns>最小パート長</returns>
        public int GetMinPartDuration()
        {
            // The value comes straight from native code on each call, with no managed caching.
            return VIS_VSM_WIVSMMidiTrack_minPartDuration(this.CppObjPtr);
        }
        /// <summary>
        /// 最大パート長
        /// パート最終メロディ・ノートの終了位置からトラック終了位置までの長さ
        /// </summary>
        /// <param name="tickStart">[in] パートの開始位置</param>
        public int GetMaxPartDuration(int tickStart)
        {
            // Unlike the other members, the start position here is a plain int rather than a tick
            // struct, so the caller passes the raw tick count.
            return VIS_VSM_WIVSMMidiTrack_maxPartDuration(this.CppObjPtr, tickStart);
        }
        /// <summary>
        /// パートの書き出し可能性
        /// 以下の条件であれば書き出し可能
        /// - オーディオエフェクトにハードウェア専用のエフェクトが設定されていない
        /// - ボーカルラインにフリーズされていない MIDI パートが存在しない
        /// - ボーカルライン非フリーズの時オーディオエフェクトの PitchShift が enabled=false になっていない
        /// </summary>
        /// <returns>書き出し可能か</returns>
        public bool CanFreeze()
        {
            // The whole freeze-eligibility test runs on the native side; this wrapper adds no
            // conditions of its own.
            return VIS_VSM_WIVSMMidiTrack_canFreeze(this.CppObjPtr);
        }
        /// <summary>
        /// オーディオエフェクトのバイパス値を保存
        /// </summary>
        public void StoreAudioEffectBypass()
        {
            // This only triggers the native store, and no managed state changes.
            VIS_VSM_WIVSMMidiTrack_storeAudioEffectBypass(this.CppObjPtr);
        }
        /// <summary>
        /// 音符編集表のモデル値が最後に最前面でスクロールした時のノート番号を取得
        /// </summary>
        /// <returns>最後に最前面でスクロールした時のノート番号</returns>
        public int GetLastScrollPositionNoteNumber()
        {
            // This reads the stored note number from the native track each time it is called.
            return VIS_VSM_WIVSMMidiTrack_lastScrollPositionNoteNumber(this.CppObjPtr);
        }
        /// <summary>
        /// 音符編集表のモデル値に記録する最後に最前面でスクロールした時のノート番号を設定
        /// </summary>
        /// <param name="noteNumber">最後に最前面でスクロールした時のノート番号</param>
        /// <returns>引数のノート番号が正常(ボーカルライン番号の範囲内)かどうか</returns>
        public bool SetLastScrollPositionNoteNumber(int noteNumber)
        {
            // A false result means the native side rejected the note number, so callers should
            // check it before relying on the new value.
            return VIS_VSM_WIVSMMidiTrack_setLastScrollPositionNoteNumber(this.CppObjPtr, noteNumber);
        }
        #endregion

        #region 公開プロパティ
        /// <summary>
        /// MIDI パート列
        /// </summary>
        public List<WIVSMMidiPart> MidiParts => this.MidiPartsEnumerator.ToList<WIVSMMidiPart>();
        /// <summary>
        /// MIDI パート列
        /// </summary>
        public IEnumerable<WIVSMMidiPart> MidiPartsEnumerator
        {
            get
            {
                // The loop condition reads NumParts again on every iteration, so the bound follows
                // the track's current part count while enumeration is in progress.
                for (ulong i = 0; i < this.NumParts; ++i)
                {
                    WIVSMMidiPart? part = this.GetPart(i);
                    // An index that yields no part is skipped, so the sequence can hold fewer
                    // items than NumParts.
                    if (part != null)
                    {
                        yield return part;
                    }
                }
            }
        }
        /// <summary>
        /// 先頭の開始位置にある選択 MIDI パート
        /// </summary>
        public WIVSMMidiPart? FirstSelectedPart => this.SelectedMidiPartsEnumerator.FirstOrDefault();
        /// <summary>
        /// 選択された音符があるかどうか
        /// </summary>
        public bool HasSelectedNote => this.MidiPartsEnumerator.Any(part => part.HasSelectedNote);

        /// <summary>
        /// MIDI ノート列
        /// </summary>
        public List<WIVSMNote> Notes => this.NotesEnumerator.ToList<WIVSMNote>();
        /// <summary>
        /// MIDI ノートを列挙する。
        /// </summary>
        public IEnumerable<WIVSMNote> NotesEnumerator
        {
            get
            {
                // Both loops are deferred, so notes come part by part in index order, each part's
                // notes in the order its own enumerator gives them, and nothing is read until the
                // caller iterates.
                foreach (var part in this.MidiPartsEnumerator)
                {
                    foreach (var note in part.NotesEnumerator)
                    {
                        yield return note;
                    }
                }
            }
        }

        /// <summary>
        /// 選択された MIDI ノート列
        /// </summary>
        public List<WIVSMNote> SelectedNotes => this.SelectedNotesEnumerator.ToList<WIVSMNote>();
        /// <summary>
        /// 選択された MIDI ノートを列挙する。
        /// </summary>
        public IEnumerable<WIVSMNote> SelectedNotesEnumerator
        {
            get
            {
                // The filter stays deferred and keeps only the notes whose IsSelected is exactly
                // true; it re-queries every part each time it is enumerated.
                return this.NotesEnumerator.Where(note => note.IsSelected == true);
            }
        }
        #endregion
    }
}
