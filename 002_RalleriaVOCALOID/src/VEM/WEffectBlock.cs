using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// トラック(またはシーケンス)に付く、エフェクトを直列につないだブロック。
    /// エフェクトは GUID で指定し、パラメーターは名前と正規化値で読み書きする。
    /// </summary>
    public class WEffectBlock
    {
        #region DLL Import
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern ulong VEMEffectBlock_numEffects(IntPtr block);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMEffectBlock_effectController(IntPtr block, [MarshalAs(UnmanagedType.LPWStr)] string guid);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMEffectBlock_insertLoadEffect(IntPtr block, [MarshalAs(UnmanagedType.LPWStr)] string guid, ulong position);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectBlock_unloadEffect(IntPtr block, [MarshalAs(UnmanagedType.LPWStr)] string guid);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectBlock_moveEffect(IntPtr block, ulong index, ulong position);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VEMEffectBlock_indexOf(IntPtr block, [MarshalAs(UnmanagedType.LPWStr)] string guid);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectBlock_setBypass(IntPtr block, [MarshalAs(UnmanagedType.LPWStr)] string guid, [MarshalAs(UnmanagedType.U1)] bool bypass);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectBlock_bypass(IntPtr block, [MarshalAs(UnmanagedType.LPWStr)] string guid);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectBlock_setParameterValue(IntPtr block, [MarshalAs(UnmanagedType.LPWStr)] string guid, [MarshalAs(UnmanagedType.LPWStr)] string name, float valueNormalized);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern float VEMEffectBlock_parameterValue(IntPtr block, [MarshalAs(UnmanagedType.LPWStr)] string guid, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern float VEMEffectBlock_gainReduction(IntPtr block, [MarshalAs(UnmanagedType.LPWStr)] string guid, int channel);
        #endregion

        /// <summary>
        /// Zero once Invalidate has run; every member checks it and returns its not-found value
        /// instead of calling the engine.
        /// </summary>
        internal IntPtr Handle { get; private set; }

        /// <summary>
        /// ブロックの持ち主(トラック、パート、シーケンス)のポインタ
        /// </summary>
        public IntPtr OwnerKey { get; }

        internal WEffectBlock(IntPtr block, IntPtr ownerKey)
        {
            // ownerKey itself is not checked and may be zero.
            if (block == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            Handle = block;
            OwnerKey = ownerKey;
        }

        /// <summary>
        /// Afterwards NumEffect is 0, lookups give null or -1, setters and GetBypass give false,
        /// GetParameterValue gives float.MinValue and GetGainReduction 1.0.
        /// </summary>
        internal void Invalidate()
        {
            Handle = IntPtr.Zero;
        }

        public ulong NumEffect => Handle == IntPtr.Zero ? 0 : VEMEffectBlock_numEffects(Handle);

        /// <summary>
        /// 読み込まれているエフェクトのコントローラー。読み込まれていなければ null。
        /// </summary>
        public WEffectController? EffectController(string guid)
        {
            if (Handle == IntPtr.Zero || string.IsNullOrEmpty(guid))
            {
                return null;
            }
            IntPtr ptr = VEMEffectBlock_effectController(Handle, guid);
            // Each call wraps the pointer in a new WEffectController, so two results for the same
            // effect are not reference-equal.
            return ptr == IntPtr.Zero ? null : new WEffectController(ptr);
        }

        /// <summary>
        /// 末尾にエフェクトを読み込む。
        /// </summary>
        public WEffectController? AddLoadEffect(string guid)
        {
            // NumEffect is read first, so the effect goes after the last one; an invalid handle
            // still gets null from the insert.
            return InsertLoadEffect(guid, NumEffect);
        }

        /// <summary>
        /// position の位置にエフェクトを読み込む。仮想エフェクトや不明な GUID は読み込まない。
        /// </summary>
        public WEffectController? InsertLoadEffect(string guid, ulong position)
        {
            // Virtual effects are refused before the engine is called, so they can never be loaded
            // through this block.
            if (Handle == IntPtr.Zero || string.IsNullOrEmpty(guid) || WEffectController.IsVirtualEffect(guid))
            {
                return null;
            }
            IntPtr ptr = VEMEffectBlock_insertLoadEffect(Handle, guid, position);
            return ptr == IntPtr.Zero ? null : new WEffectController(ptr);
        }

        public bool UnloadEffect(string guid)
        {
            return Handle != IntPtr.Zero && !string.IsNullOrEmpty(guid) && VEMEffectBlock_unloadEffect(Handle, guid);
        }

        public bool MoveEffect(ulong index, ulong position)
        {
            return Handle != IntPtr.Zero && VEMEffectBlock_moveEffect(Handle, index, position);
        }

        /// <summary>
        /// 読み込まれているエフェクトの位置。無ければ -1。
        /// </summary>
        public int IndexOf(string guid)
        {
            if (Handle == IntPtr.Zero || string.IsNullOrEmpty(guid))
            {
                return -1;
            }
            return VEMEffectBlock_indexOf(Handle, guid);
        }

        public bool SetBypass(string guid, bool bypass)
        {
            return Handle != IntPtr.Zero && !string.IsNullOrEmpty(guid) && VEMEffectBlock_setBypass(Handle, guid, bypass);
        }

        public bool GetBypass(string guid)
        {
            // Also false for an invalid handle or empty GUID, so false does not tell "not
            // bypassed" apart from "not found".
            return Handle != IntPtr.Zero && !string.IsNullOrEmpty(guid) && VEMEffectBlock_bypass(Handle, guid);
        }

        /// <summary>
        /// パラメーターを名前と正規化値で設定する。
        /// </summary>
        public bool SetParameterValue(string guid, string name, float valueNormalized)
        {
            // An empty GUID or parameter name returns false without calling the engine.
            if (Handle == IntPtr.Zero || string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name))
            {
                return false;
            }
            return VEMEffectBlock_setParameterValue(Handle, guid, name, valueNormalized);
        }

        /// <summary>
        /// パラメーターの正規化値。取得できなければ float.MinValue。
        /// </summary>
        public float GetParameterValue(string guid, string name)
        {
            if (Handle == IntPtr.Zero || string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name))
            {
                // Callers detect failure by comparing with float.MinValue exactly.
                return float.MinValue;
            }
            return VEMEffectBlock_parameterValue(Handle, guid, name);
        }

        /// <summary>
        /// エフェクトの編集可能なパラメーターの名前(GetEditableParameterIndexs の順)。エフェクトが読み込まれていなければ null。
        /// </summary>
        public string[]? GetEditableParameterNames(string guid)
        {
            var controller = EffectController(guid);
            if (controller == null)
            {
                return null;
            }
            // The indexes come from the GUID alone, not from the loaded controller, and set both
            // the length and the order of the result.
            var indexes = WEffectControllerExtension.GetEditableParameterIndexs(guid);
            var names = new string[indexes.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = controller.ParameterName((ulong)indexes[i]);
            }
            return names;
        }

        /// <summary>
        /// 正規化値をプレーン値にする。エフェクトやパラメーターが無ければ 0。
        /// </summary>
        public int ToPlain(string guid, string name, float valueNormalized)
        {
            var controller = EffectController(guid);
            int index = controller?.ToParameterIndex(name) ?? -1;
            // An unknown effect or name gives 0, and 0 may also be a real plain value, so 0 alone
            // does not mean failure.
            return index < 0 ? 0 : controller!.NormalizedParamToPlain((ulong)index, valueNormalized);
        }

        /// <summary>
        /// プレーン値を正規化値にする。エフェクトやパラメーターが無ければ 0。
        /// </summary>
        public float ToNormalized(string guid, string name, int valuePlain)
        {
            var controller = EffectController(guid);
            int index = controller?.ToParameterIndex(name) ?? -1;
            // Same rule for the normalized result: 0.0 for an unknown effect or name.
            return index < 0 ? 0.0f : controller!.PlainParamToNormalized((ulong)index, valuePlain);
        }

        /// <summary>
        /// コンプレッサーなどのゲインリダクション(1.0 で減衰なし)。
        /// </summary>
        public float GetGainReduction(string guid, int channel)
        {
            if (Handle == IntPtr.Zero || string.IsNullOrEmpty(guid))
            {
                // 1.0 reads as no reduction, so an invalid block or empty GUID looks like an idle
                // effect.
                return 1.0f;
            }
            return VEMEffectBlock_gainReduction(Handle, guid, channel);
        }
    }

    /// <summary>
    /// パートに付くエフェクトブロック(オーディオパートの音声エフェクト)。
    /// </summary>
    public class WPartEffectBlock : WEffectBlock
    {
        /// <summary>
        /// Adds nothing to WEffectBlock; the separate type marks a block owned by a part.
        /// </summary>
        internal WPartEffectBlock(IntPtr block, IntPtr ownerKey) : base(block, ownerKey)
        {
        }
    }
}
