/*
 * Wraps a native effect-manager pointer from the "vsm" library and forwards each query and edit to
 * a cdecl export that takes that pointer as its first argument. Audio effects are addressed by
 * position: the ID lists, enumerators, lookup by ID and index search all loop from zero to the
 * native count and fetch each position through GetAudioEffect. MIDI effects found by index or by
 * ID are wrapped only long enough to read their type, which is then passed to GetMidiEffectByType
 * to get the per-type subclass. Two wrappers are equal when they hold the same native pointer, and
 * nothing in this class releases that pointer.
 */
using System;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// エフェクトマネージャークラス
    /// </summary>
    public class WIVSMEffectManager
    {
        #region プロパティ

        /// <summary>
        /// Native manager pointer that every wrapper call passes first. The constructor sets it to
        /// a non-zero value, and Equals and GetHashCode use it as the wrapper's identity.
        /// </summary>
        protected IntPtr CppObjPtr {
            get;
            set;
        } = IntPtr.Zero;

        #endregion

        #region インポートメソッド

        /// <summary>
        /// 最終操作結果
        /// </summary>
        /// <param name="cppobjptr">VSMEffectManagerのポインタ</param>
        /// <returns>結果</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern VSMResult
        VIS_VSM_WIVSMEffectManager_lastError(IntPtr cppobjptr);

        /// <summary>
        /// このマネージャーを持つ親オブジェクトを取得する
        /// </summary>
        /// <param name="cppobjptr">VSMEffectManagerのポインタ</param>
        /// <param name="type">取得した親オブジェクトの種類</param>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_parent(
            IntPtr cppobjptr,
            out WIVSMUpdateObserver.VSMObjectType type);

        /// <summary>
        /// オーディオエフェクトの数を取得する
        /// </summary>
        /// <param name="cppobjptr">VSMEffectManagerのポインタ</param>
        /// <returns>個数</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr
        VIS_VSM_WIVSMEffectManager_numAudioEffect(
            IntPtr cppobjptr);

        /// <summary>
        /// オーディオエフェクトを取得する
        /// </summary>
        /// <param name="cppobjptr">VSMEffectManagerのポインタ</param>
        /// <param name="size_t_index">インデックス</param>
        /// <returns>オーディオエフェクトのポインタ</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_audioEffect(
            IntPtr cppobjptr,
            UIntPtr size_t_index);

        /// <summary>
        /// オーディオエフェクトを追加する
        /// </summary>
        /// <param name="cppobjptr">VSMEffectManagerのポインタ</param>
        /// <param name="size_t_index">挿入位置インデックス</param>
        /// <param name="id">追加するエフェクトを表す識別子</param>
        /// <returns>追加に使用したオーディオエフェクトのポインタ</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_insertAudioEffect(
            IntPtr cppobjptr,
            UIntPtr size_t_index,
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string id);

        /// <summary>
        /// Removes the native effect given by its handle. I1 marshals the result as a one-byte bool
        /// instead of the default four-byte BOOL, and the move, MIDI-enabled and value setter
        /// imports use the same marshalling.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        private static extern bool
        VIS_VSM_WIVSMEffectManager_removeAudioEffect(
            IntPtr cppobjptr,
            IntPtr effect);

        /// <summary>
        /// Moves an existing effect, given by its handle, to the native position size_t_index.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        private static extern bool
        VIS_VSM_WIVSMEffectManager_moveAudioEffect(
            IntPtr cppobjptr,
            UIntPtr size_t_index,
            IntPtr effect);

        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        private static extern bool
        VIS_VSM_WIVSMEffectManager_isEnabledMidiEffect(
            IntPtr cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr
        VIS_VSM_WIVSMEffectManager_numMidiEffect(
            IntPtr cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_midiEffect(
            IntPtr cppobjptr,
            UIntPtr size_t_index);

        /// <summary>
        /// Looks up a MIDI effect by a UTF-16 identifier. A zero result is turned into null by
        /// GetMidiEffectById.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_midiEffectById(
            IntPtr cppobjptr,
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string effectId);

        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void
        VIS_VSM_WIVSMEffectManager_setupAndResetAllMidiEffects(
            IntPtr cppobjptr);

        /// <summary>
        /// This accessor and the four below it take no index and return the single native effect of
        /// their kind, or zero. The matching properties wrap the result or return null.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_singingSkillEffect(
            IntPtr cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_voiceColorEffect(
            IntPtr cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_robotVoiceEffect(
            IntPtr cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_breathEffect(
            IntPtr cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectManager_takeEffect(
            IntPtr cppobjptr);


        #endregion




        /// <summary>
        /// Equalsで利用
        /// </summary>
        public override bool Equals(object? obj)
        {
            // A null argument is never equal to this wrapper.
            if (obj == null)
            {
                return false;
            }

            // The as-cast gives null for any object that is not a manager wrapper, so other types
            // also compare unequal.
            WIVSMEffectManager? otherManager = obj as WIVSMEffectManager;
            if (otherManager == null)
            {
                return false;
            }

            // Equality is pointer identity, so separate wrappers built around the same native
            // manager compare equal.
            return CppObjPtr == otherManager.CppObjPtr;
        }
        /// <summary>
        /// Equalsで利用
        /// </summary>
        public override int GetHashCode()
        {
            // The 64-bit pointer value is cast to int, which in the default unchecked context
            // keeps only the low 32 bits. For example, 0x00007FF612345678 hashes to 0x12345678.
            // Equal pointers always give equal hashes, which keeps this consistent with Equals.
            return (int)CppObjPtr.ToInt64();
        }

        /// <summary>
        /// エフェクトマネージャークラスのラッパー作成
        /// </summary>
        /// <param name="pManager">VSMEffectManager構造体のポインタ、Nullptr以外が必要</param>
        internal WIVSMEffectManager(IntPtr pManager)
        {
            // Rejecting a zero pointer here lets every other member pass CppObjPtr to native code
            // without checking it again.
            if (pManager == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pManager;
        }

        /// <summary>
        /// VSMAPIの操作の最終結果取得
        /// </summary>
        public VSMResult LastError
        {
            get
            {
                // Reads the result code that the native manager holds. It is queried on demand and
                // not cached.
                return VIS_VSM_WIVSMEffectManager_lastError(CppObjPtr);
            }
        }

        /// <summary>
        /// エフェクトマネージャーの親オブジェクトを取得
        /// </summary>
        public object? Parent
        {
            get
            {
                WIVSMUpdateObserver.VSMObjectType type;
                // The native call returns the parent pointer and writes a type tag into the out
                // parameter. The tag decides which wrapper is built.
                IntPtr ret = VIS_VSM_WIVSMEffectManager_parent(CppObjPtr, out type);

                if (ret == IntPtr.Zero)
                {
                    return null;
                }

                // A tag outside the five listed cases gives null even when the pointer is
                // non-zero. Sequence is the only wrapper built with an extra argument (false).
                switch (type)
                {
                    case WIVSMUpdateObserver.VSMObjectType.Sequence:
                        return new WIVSMSequence(ret, false);
                    case WIVSMUpdateObserver.VSMObjectType.MidiTrack:
                        return new WIVSMMidiTrack(ret);
                    case WIVSMUpdateObserver.VSMObjectType.AudioTrack:
                        return new WIVSMAudioTrack(ret);
                    case WIVSMUpdateObserver.VSMObjectType.MidiPart:
                        return new WIVSMMidiPart(ret);
                    case WIVSMUpdateObserver.VSMObjectType.AudioPart:
                        return new WIVSMAudioPart(ret);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// AUDIOエフェクトの数を取得する
        /// </summary>
        public UInt64 NumAudioEffect
        {
            get
            {
                var num = VIS_VSM_WIVSMEffectManager_numAudioEffect(CppObjPtr);
                // UIntPtr.Size is 4 in a 32-bit process, where the native size_t count is read as
                // 32 bits and widened. In a 64-bit process all 64 bits are read.
                if (UIntPtr.Size == 4)
                {
                    return num.ToUInt32();
                }

                return num.ToUInt64();
            }
        }

        /// <summary>
        /// MIDIエフェクトの有効無効を取得する
        /// </summary>
        public bool IsEnabledMidiEffect
        {
            get
            {
                return VIS_VSM_WIVSMEffectManager_isEnabledMidiEffect(CppObjPtr);
            }
        }

        /// <summary>
        /// MIDIエフェクトの数を取得する
        /// </summary>
        public UInt64 NumMidiEffect
        {
            get
            {
                var num = VIS_VSM_WIVSMEffectManager_numMidiEffect(CppObjPtr);
                // Same size_t widening as NumAudioEffect, applied to the MIDI effect count.
                if (UIntPtr.Size == 4)
                {
                    return num.ToUInt32();
                }

                return num.ToUInt64();
            }
        }

        /// <summary>
        /// 歌唱スキルエフェクトを取得する
        /// </summary>
        public WIVSMSingingSkillEffect? SingingSkillEffect
        {
            get
            {
                var pEffect = VIS_VSM_WIVSMEffectManager_singingSkillEffect(CppObjPtr);
                // A zero pointer means the manager has no effect of this kind, and it is returned
                // as null. Each call builds a new wrapper, so repeated reads give distinct but
                // equal-pointer objects.
                if (pEffect == IntPtr.Zero) return null;
                return new(pEffect);
            }
        }

        /// <summary>
        /// 声色エフェクトを取得する
        /// </summary>
        public WIVSMVoiceColorEffect? VoiceColorEffect
        {
            get
            {
                var pEffect = VIS_VSM_WIVSMEffectManager_voiceColorEffect(CppObjPtr);
                if (pEffect == IntPtr.Zero) return null;
                return new(pEffect);
            }
        }

        /// <summary>
        /// ロボット声エフェクトを取得する
        /// </summary>
        public WIVSMRobotVoiceEffect? RobotVoiceEffect
        {
            get
            {
                var pEffect = VIS_VSM_WIVSMEffectManager_robotVoiceEffect(CppObjPtr);
                if (pEffect == IntPtr.Zero) return null;
                return new(pEffect);
            }
        }

        /// <summary>
        /// ブレスエフェクトを取得する
        /// </summary>
        public WIVSMBreathEffect? BreathEffect
        {
            get
            {
                var pEffect = VIS_VSM_WIVSMEffectManager_breathEffect(CppObjPtr);
                if (pEffect == IntPtr.Zero) return null;
                return new(pEffect);
            }
        }

        /// <summary>
        /// テイクエフェクトを取得する
        /// </summary>
        public WIVSMTakeEffect? TakeEffect
        {
            get
            {
                var pEffect = VIS_VSM_WIVSMEffectManager_takeEffect(CppObjPtr);
                if (pEffect == IntPtr.Zero) return null;
                return new(pEffect);
            }
        }

        /// <summary>
        /// AUDIOエフェクトを取得する
        /// </summary>
        /// <param name="index">取得元の位置</param>
        /// <returns>AUDIOエフェクトオブジェクト</returns>
        public WIVSMAudioEffect? GetAudioEffect(UInt64 index)
        {
            // The index is converted to the native size_t, and a zero result becomes null. Every
            // call builds a fresh wrapper.
            var pEffect = VIS_VSM_WIVSMEffectManager_audioEffect(CppObjPtr, (UIntPtr)index);
            return pEffect != IntPtr.Zero ? new WIVSMAudioEffect(pEffect) : null;
        }

        /// <summary>
        /// AUDIOエフェクトを挿入する
        /// </summary>
        /// <param name="index">挿入位置</param>
        /// <param name="audioEffectId">指定した挿入位置インデックスに挿入するAUDIOエフェクトのスタティックID</param>
        /// <returns>挿入したAUDIOエフェクトオブジェクト</returns>
        public WIVSMAudioEffect? InsertAudioEffect(UInt64 index, string audioEffectId)
        {
            // A null ID returns null before any native call is made.
            if (audioEffectId == null)
            {
                return null;
            }
            // The ID is marshalled as UTF-16, and index is the insertion position. A non-zero
            // result wraps the newly inserted effect, and zero becomes null.
            var pEffect = VIS_VSM_WIVSMEffectManager_insertAudioEffect(CppObjPtr, (UIntPtr)index, audioEffectId);
            return pEffect != IntPtr.Zero ? new WIVSMAudioEffect(pEffect) : null;
        }

        /// <summary>
        /// AUDIOエフェクトを削除する
        /// </summary>
        /// <param name="audioEffect">除去するAUDIOエフェクトオブジェクト</param>
        /// <returns>成功・失敗</returns>
        public bool RemoveAudioEffect(WIVSMAudioEffect? audioEffect)
        {
            // A null effect gives false without calling native code. Otherwise the native side
            // receives the effect's own handle, not its index.
            return audioEffect == null ? false : VIS_VSM_WIVSMEffectManager_removeAudioEffect(CppObjPtr, audioEffect.AudioEffectHandle);
        }

        /// <summary>
        /// AUDIOエフェクトを移動する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="audioEffect">移動するAUDIOエフェクトオブジェクト</param>
        /// <returns>成功・失敗</returns>
        public bool MoveAudioEffect(UInt64 index, WIVSMAudioEffect? audioEffect)
        {
            // A null effect gives false without a native call. Otherwise the effect's handle and
            // the target position are passed to the native move.
            return audioEffect == null ? false : VIS_VSM_WIVSMEffectManager_moveAudioEffect(CppObjPtr, (UIntPtr)index, audioEffect.AudioEffectHandle);
        }

        /// <summary>
        /// MIDIエフェクトを取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>MIDIエフェクト</returns>
        public WIVSMMidiEffect? GetMidiEffect(UInt64 index)
        {
            // The pointer at this index is used only to learn the effect's type. The object
            // returned comes from the per-type accessor. For example, if position 2 holds a Breath
            // effect, the result is BreathEffect. A type outside the five handled cases gives
            // null.
            var pMidiEffect = VIS_VSM_WIVSMEffectManager_midiEffect(CppObjPtr, (UIntPtr)index);
            if (pMidiEffect == IntPtr.Zero)
            {
                return null;
            }
            var genericMidiEffect = new WIVSMMidiEffect(pMidiEffect);
            if (genericMidiEffect == null)
            {
                return null;
            }
            return GetMidiEffectByType(genericMidiEffect.MidiEffectType);
        }

        /// <summary>
        /// 種類を使ってMIDIエフェクトを取得する
        /// </summary>
        /// <param name="midiEffectType">MIDIエフェクトの種類</param>
        /// <returns>MIDIエフェクト</returns>
        public WIVSMMidiEffect? GetMidiEffectByType(VSMMidiEffectType midiEffectType)
        {
            // Each case calls the matching property again, so every lookup makes a fresh native
            // call and builds a new typed wrapper. Unlisted types give null.
            switch (midiEffectType)
            {
                case VSMMidiEffectType.SingingSkill:
                    return SingingSkillEffect;
                case VSMMidiEffectType.VoiceColor:
                    return VoiceColorEffect;
                case VSMMidiEffectType.RobotVoice:
                    return RobotVoiceEffect;
                case VSMMidiEffectType.Breath:
                    return BreathEffect;
                case VSMMidiEffectType.Take:
                    return TakeEffect;
                default:
                    return null;
            }
        }

        /// <summary>
        /// 識別子を使ってMIDIエフェクトを取得する
        /// </summary>
        /// <param name="id">識別子</param>
        /// <returns>MIDIエフェクト</returns>
        public WIVSMMidiEffect? GetMidiEffectById(string id)
        {
            // Resolves by ID, then maps through the effect's type exactly as GetMidiEffect does.
            // An unknown ID, for which native returns zero, yields null.
            var pMidiEffect = VIS_VSM_WIVSMEffectManager_midiEffectById(CppObjPtr, id);
            if (pMidiEffect == IntPtr.Zero)
            {
                return null;
            }

            var genericMidiEffect = new WIVSMMidiEffect(pMidiEffect);
            if (genericMidiEffect == null)
            {
                return null;
            }
            return GetMidiEffectByType(genericMidiEffect.MidiEffectType);
        }
        
        /// <summary>
        /// All MIDIエフェクトを初期値にリセットする。
        /// </summary>
        public void SetupAndResetAllMidiEffects()
        {
            // A single native call with no return value.
            VIS_VSM_WIVSMEffectManager_setupAndResetAllMidiEffects(CppObjPtr);
        }

        /// <summary>
        /// MIDIエフェクトのID一覧をすべて取得する
        /// </summary>
        /// <returns>MIDIエフェクトIDのリスト</returns>
        public List<string> MidiEffectIDs
        {
            get
            {
                List<string> ret = new List<string>();

                // The count is read once before the loop, so the native count query runs once per
                // call.
                UInt64 num = NumMidiEffect;

                for (UInt64 i = 0; i < num; ++i)
                {
                    // Positions that yield no effect, or an effect with a null or empty Id, are
                    // skipped, so the list can be shorter than NumMidiEffect.
                    var effectId = GetMidiEffect(i)?.Id;
                    if (!string.IsNullOrEmpty(effectId))
                    {
                        ret.Add(effectId);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// オーディオエフェクトのID一覧をすべて取得する
        /// </summary>
        /// <returns>オーディオエフェクトIDのリスト</returns>
        public List<string> AudioEffectIDs
        {
            get
            {
                List<string> ret = new List<string>();
                // NumAudioEffect is evaluated on every iteration, which means one extra native
                // count call per step. A count change during the loop moves the bound.
                for (UInt64 i = 0; i < NumAudioEffect; ++i)
                {
                    var effectId = GetAudioEffect(i)?.Id;
                    // As with the MIDI list, null or empty Ids are dropped, so the list can hold
                    // fewer entries than the effect count.
                    if (!string.IsNullOrEmpty(effectId))
                    {
                        ret.Add(effectId);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// MIDIエフェクトを走査する列挙子を取得する。
        /// </summary>
        public IEnumerable<WIVSMMidiEffect> MidiEffects
        {
            get
            {
                // As an iterator this runs lazily, only while the caller enumerates. The count is
                // re-read on every step, so effects added or removed during enumeration change how
                // far it goes. Null lookups are skipped.
                for (UInt64 index = 0; index < NumMidiEffect; index++)
                {
                    var midiEffect = GetMidiEffect(index);
                    if (midiEffect != null)
                    {
                        yield return midiEffect;
                    }
                }
            }
        }

        /// <summary>
        /// オーディオエフェクトを走査する列挙子を取得する。
        /// </summary>
        public IEnumerable<WIVSMAudioEffect> AudioEffects
        {
            get
            {
                // Lazy and re-counted on every step, like MidiEffects, with null lookups skipped.
                for (UInt64 index = 0; index < NumAudioEffect; index++)
                {
                    var audioEffect = GetAudioEffect(index);
                    if (audioEffect != null)
                    {
                        yield return audioEffect;
                    }
                }
            }
        }

        /// <summary>
        /// 指定されたIDを持つオーディオエフェクトを取得する
        /// </summary>
        /// <param name="guid">ID</param>
        /// <returns>オーディオエフェクトオブジェクト</returns>
        public WIVSMAudioEffect? GetAudioEffect(string guid)
        {
            // Linear scan in index order that returns the first effect whose Id equals guid.
            // String == is ordinal and case-sensitive. No match gives null.
            for (UInt64 i = 0; i < NumAudioEffect; ++i)
            {
                var effect = GetAudioEffect(i);
                if (effect != null)
                {
                    if (guid == effect.Id)
                    {
                        return effect;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// 指定AUDIOエフェクトインデックスを調べる
        /// </summary>
        /// <param name="audioEffect">インデックスが知りたいAUDIOエフェクトオブジェクト</param>
        /// <returns>インデックス</returns>
        public UInt64 IndexOfAudioEffect(WIVSMAudioEffect audioEffect)
        {
            // A null argument throws at once, before any native call.
            if (audioEffect == null)
            {
                throw new ArgumentNullException("audioEffect", "AUDIOエフェクトオブジェクト引数がnull");
            }
            for (UInt64 i = 0; i < NumAudioEffect; ++i)
            {
                // Compares through the argument's Equals against a freshly built wrapper for each
                // position. The first match wins.
                if (audioEffect.Equals(GetAudioEffect(i)))
                {
                    return i;
                }
            }

            // An effect absent from this manager throws instead of returning a sentinel index.
            throw new ApplicationException("エフェクトマネージャーに指定AUDIOエフェクトオブジェクトが存在しない");

        }

        /// <summary>
        /// インデックスを使ってMIDIエフェクトを取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>MIDIエフェクト</returns>
        public WIVSMMidiEffect? GetMidiEffectByIndex(UInt64 index)
        {
            // GetMidiEffect already returns the per-type instance, so this maps that instance's
            // type through GetMidiEffectByType once more.
            var midiEffect = GetMidiEffect(index);
            if (midiEffect == null) return null;
            return GetMidiEffectByType(midiEffect.MidiEffectType);
        }

        /// <summary>
        /// 各MIDIエフェクトの派生インターフェースが持つComplementValuesを走査し一時的に実装依存のパラメータの補完
        /// </summary>
        /// <returns>成功・失敗</returns>
        public static bool Complement(WIVSMMidiEffect midiEffect)
        {
            // Static helper. ComplementValues runs first. Lua-capable effects then also run
            // ComplementScriptFilePath. Any false result stops the process and returns false, and
            // true needs every applicable step to succeed.
            if (midiEffect == null) return false;
            if (!midiEffect.ComplementValues()) return false;
            // The is-test gates the as-cast, so luamidiEffect is non-null inside this block.
            if (midiEffect is IVSMMidiEffectLua)
            {
                IVSMMidiEffectLua? luamidiEffect = midiEffect as IVSMMidiEffectLua;
                if (luamidiEffect != null && !luamidiEffect.ComplementScriptFilePath()) return false;
            }
            return true;
        }
    }
}
