using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// 音声エフェクトを鳴らすエンジン(App.EffectEngine)。トラック・パート・シーケンスごとに
    /// エフェクトブロックを持ち、VSM 側の AUDIO エフェクト(保存値)をブロックに反映する。
    /// ネイティブのエフェクトマネージャーはオーディオエンジンに登録して使う。
    /// </summary>
    public sealed class WEffectEngine : IDisposable
    {
        #region DLL Import
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMCreateEffectManager();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern void VEMDestroyEffectManager(IntPtr manager);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMEffectManager_createEffectBlock(IntPtr manager, IntPtr ownerKey, [MarshalAs(UnmanagedType.U1)] bool isPart);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern void VEMEffectManager_destroyEffectBlock(IntPtr manager, IntPtr block);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMEffectManager_collectedEffectName(IntPtr manager, [MarshalAs(UnmanagedType.LPWStr)] string guid);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectManager_setTempoInfo(IntPtr manager, [In] int[] posTicks, [In] int[] tempos, int numTempos);
        #endregion

        private IntPtr manager;

        /// <summary>
        /// 持ち主(トラック・パート・シーケンスのポインタ)ごとのエフェクトブロック
        /// </summary>
        private readonly Dictionary<IntPtr, WEffectBlock> blocks = new Dictionary<IntPtr, WEffectBlock>();

        /// <exception cref="ApplicationException">エフェクトマネージャーを作れなかった、またはオーディオエンジンが受け付けなかった</exception>
        public WEffectEngine()
        {
            IntPtr ptr = VEMCreateEffectManager();
            if (ptr == IntPtr.Zero)
            {
                throw new ApplicationException("エフェクトマネージャーの生成に失敗した");
            }
            // The manager is stored only after the audio engine accepts it. If registration fails,
            // the manager just created is destroyed, so nothing is left behind.
            if (!VEAudioEngine.SetEffectManager(ptr))
            {
                VEMDestroyEffectManager(ptr);
                throw new ApplicationException("エフェクトマネージャーの登録に失敗した");
            }
            manager = ptr;
        }

        public void Dispose()
        {
            // Blocks are destroyed first because destroyEffectBlock needs the manager still alive.
            // A second call finds no blocks and a zero manager, so it does nothing.
            ResetAll();
            if (manager != IntPtr.Zero)
            {
                VEMDestroyEffectManager(manager);
                manager = IntPtr.Zero;
            }
        }

        /// <summary>
        /// 持ち主のポインタ。トラック・パート・シーケンス以外は IntPtr.Zero。
        /// </summary>
        private static IntPtr OwnerKeyOf(object? owner)
        {
            switch (owner)
            {
                case WIVSMPart part: return (IntPtr)part;
                case WIVSMTrack track: return (IntPtr)track;
                case WIVSMSequence sequence: return (IntPtr)sequence;
                default: return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 持ち主のエフェクトブロック。無ければ null。
        /// </summary>
        public WEffectBlock? EffectBlockOf(object? owner)
        {
            IntPtr key = OwnerKeyOf(owner);
            if (key == IntPtr.Zero)
            {
                return null;
            }
            return blocks.TryGetValue(key, out var block) ? block : null;
        }

        /// <summary>
        /// 持ち主のエフェクトブロックを返す。無ければ作って、VSM 側の AUDIO エフェクトを読み込む。
        /// 作れなかったら null。
        /// </summary>
        public WEffectBlock? AddEffectBlockIfNoExist(object? owner)
        {
            IntPtr key = OwnerKeyOf(owner);
            // The manager is zero after Dispose, so no blocks can be created then.
            if (key == IntPtr.Zero || manager == IntPtr.Zero)
            {
                return null;
            }
            if (blocks.TryGetValue(key, out var existing))
            {
                return existing;
            }
            bool isPart = owner is WIVSMPart;
            IntPtr ptr = VEMEffectManager_createEffectBlock(manager, key, isPart);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            // Part owners get a WPartEffectBlock; tracks and sequences get a plain WEffectBlock.
            WEffectBlock block = isPart ? new WPartEffectBlock(ptr, key) : new WEffectBlock(ptr, key);
            // The block is registered before the VSM effects are synchronised, because
            // SynchronizeAudioEffect finds the block through EffectBlockOf.
            blocks[key] = block;

            WIVSMEffectManager? effectManager = owner switch
            {
                WIVSMPart part => part.EffectManager,
                WIVSMTrack track => track.EffectManager,
                WIVSMSequence sequence => sequence.EffectManager,
                _ => null,
            };
            if (effectManager != null)
            {
                foreach (var audioEffect in effectManager.AudioEffects)
                {
                    if (!SynchronizeAudioEffect(audioEffect))
                    {
                        return null;
                    }
                }
            }
            return block;
        }

        /// <summary>
        /// VSM の AUDIO エフェクト(バイパスと保存値)をエフェクトブロックに反映する。
        /// 仮想エフェクトはブロックに読み込まないので、何もせず true。
        /// </summary>
        public bool SynchronizeAudioEffect(WIVSMAudioEffect? vsmEffect)
        {
            if (vsmEffect == null)
            {
                return false;
            }
            string guid = vsmEffect.Id;
            // Virtual effects are checked before the block lookup, so they succeed even when the
            // owner has no block.
            if (WEffectController.IsVirtualEffect(guid))
            {
                return true;
            }
            // Two levels up from the effect must be the track, part or sequence that owns the
            // block. Any other owner gives a zero key and no block.
            WEffectBlock? block = EffectBlockOf(vsmEffect.Parent?.Parent);
            if (block == null)
            {
                return false;
            }
            WEffectController? controller = block.EffectController(guid) ?? block.AddLoadEffect(guid);
            if (controller == null || !controller.IsInitialized())
            {
                return false;
            }
            // Bypass is applied through SetBypass, which is why the loop below skips the value
            // with the bypass name.
            if (!block.SetBypass(guid, vsmEffect.IsBypassed))
            {
                return false;
            }
            foreach (var value in vsmEffect.GetEffectValues)
            {
                if (value.Name == WEffectBypass.Name)
                {
                    continue;
                }
                float normalized;
                // Float values are stored normalized and used as they are. Int values are plain
                // and get converted. Other types are skipped, and the first failed set stops the
                // loop, leaving earlier values applied.
                switch (value.Type)
                {
                    case VSMEffectValueType.Float:
                        normalized = value.RawFloat;
                        break;
                    case VSMEffectValueType.Int:
                        // 整数で保存された値はプレーン値
                        normalized = block.ToNormalized(guid, value.Name, value.RawInt);
                        break;
                    default:
                        continue;
                }
                if (!block.SetParameterValue(guid, value.Name, normalized))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// エフェクトの表示名(エンジンが集めたエフェクトの一覧から)。
        /// </summary>
        public string CollectedEffectName(string guid)
        {
            if (manager == IntPtr.Zero || string.IsNullOrEmpty(guid))
            {
                return string.Empty;
            }
            return Marshal.PtrToStringUni(VEMEffectManager_collectedEffectName(manager, guid)) ?? string.Empty;
        }

        /// <summary>
        /// テンポに同期するエフェクト(ディレイ、トレモロ等)のためにテンポ情報を渡し直す。
        /// </summary>
        public bool RecreateTempoInfo(Sequence? sequence)
        {
            WIVSMSequence? vsmSequence = sequence?.VSMSequence;
            if (vsmSequence == null || manager == IntPtr.Zero)
            {
                return false;
            }
            List<WIVSMTempo> tempos = vsmSequence.Tempos;
            // These are parallel arrays of the same length, one entry per tempo, in the order of
            // the VSM list.
            int[] posTicks = tempos.Select(tempo => (int)tempo.RelPosTick.Value).ToArray();
            int[] values = tempos.Select(tempo => tempo.Value).ToArray();
            return VEMEffectManager_setTempoInfo(manager, posTicks, values, tempos.Count);
        }

        /// <summary>
        /// エフェクトブロックを全て破棄する(シーケンスを閉じるとき)。
        /// </summary>
        public void ResetAll()
        {
            // Each native block is destroyed before its wrapper is invalidated. The dictionary is
            // cleared only after the loop, since it cannot change during enumeration.
            foreach (var block in blocks.Values)
            {
                if (manager != IntPtr.Zero && block.Handle != IntPtr.Zero)
                {
                    VEMEffectManager_destroyEffectBlock(manager, block.Handle);
                }
                block.Invalidate();
            }
            blocks.Clear();
        }
    }
}
