using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// エフェクトブロックに読み込まれた 1 つのエフェクト(VEFX)のコントローラー。
    /// パラメーターは正規化値(0..1)とプレーン値(整数)の 2 通りで表され、相互の変換や
    /// 表示文字列への変換はエフェクト自身(ネイティブ)が行う。
    /// エフェクトの GUID の一覧もエンジンから取得する。
    /// </summary>
    public class WEffectController
    {
        #region DLL Import
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMGetEffectGuid(int type);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMGetVirtualEffectParameterName(int type);

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectController_isInitialized(IntPtr controller);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMEffectController_guid(IntPtr controller);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMEffectController_parameterName(IntPtr controller, ulong index);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMEffectController_parameterLabel(IntPtr controller, ulong index);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VEMEffectController_parameterIndex(IntPtr controller, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern float VEMEffectController_defaultParamNormalized(IntPtr controller, ulong index);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VEMEffectController_normalizedParamToPlain(IntPtr controller, ulong index, float valueNormalized);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern float VEMEffectController_plainParamToNormalized(IntPtr controller, ulong index, int valuePlain);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectController_setParamNormalized(IntPtr controller, ulong index, float valueNormalized);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectController_paramNormalizedToString(IntPtr controller, ulong index, float valueNormalized, [Out] char[] buffer, int bufferSize);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectController_stringToParamNormalized(IntPtr controller, ulong index, [MarshalAs(UnmanagedType.LPWStr)] string text, out float valueNormalized);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectController_paramNormalizedInterlockDispToString(IntPtr controller, [In] VEMBatchParameterInfo[] parameters, int numParameters, float valueNormalized, [Out] char[] buffer, int bufferSize);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectController_stringToParamNormalizedInterlockDisp(IntPtr controller, [In] VEMBatchParameterInfo[] parameters, int numParameters, [MarshalAs(UnmanagedType.LPWStr)] string text, out float valueNormalized);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VEMEffectController_numParameters(IntPtr controller);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VEMEffectController_numPresets(IntPtr controller);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VEMEffectController_presetName(IntPtr controller, int index);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VEMEffectController_presetValues(IntPtr controller, int index, [Out] float[] values, int numValues);
        #endregion

        /// <summary>
        /// エフェクトの種類。値は guidList の添字で、Invalid より前が読み込めるエフェクト、
        /// REVERSE と PITCHSHIFT は波形を書き換える仮想エフェクト(ブロックには読み込まない)。
        /// </summary>
        public enum Type
        {
            GAIN = 0,
            DEESSER,
            COMPRESSOR,
            EQUALIZER,
            DISTORTION,
            CHORUS,
            PHASER,
            TREMOLO,
            AUTOPAN,
            DELAY,
            REVERB,
            /// <summary>
            /// Invalid is both the count of loadable effects and the divider from the virtual ones.
            /// Each value is passed to the engine as its type number, so inserting or reordering
            /// members changes what every later member asks for.
            /// </summary>
            Invalid,
            REVERSE,
            PITCHSHIFT,

            /// <summary>
            /// These aliases share their values with COMPRESSOR and EQUALIZER. ToString on such a
            /// value may give either name.
            /// </summary>
            COMP = COMPRESSOR,
            EQ = EQUALIZER,
        }

        /// <summary>
        /// 読み込めるエフェクトの数
        /// </summary>
        public static int NumEffects => (int)Type.Invalid;

        /// <summary>
        /// 種類ごとの GUID(添字は Type の値)。エンジンに問い合わせて初回に作る。
        /// </summary>
        public static ReadOnlyCollection<string> guidList => guids.Value;

        /// <summary>
        /// Built once, on first use. It asks the engine for every value from 0 to PITCHSHIFT, so
        /// list index equals the Type value and Count is PITCHSHIFT + 1 (14). The virtual effects
        /// after Invalid are included.
        /// </summary>
        private static readonly Lazy<ReadOnlyCollection<string>> guids = new Lazy<ReadOnlyCollection<string>>(() =>
        {
            var list = new List<string>();
            for (int i = 0; i <= (int)Type.PITCHSHIFT; i++)
            {
                // The Invalid slot (11) holds an empty string and is never asked of the engine. A
                // null from the engine also becomes empty, and GetType never matches either one
                // because it rejects empty input first.
                list.Add(i == (int)Type.Invalid ? string.Empty : (Marshal.PtrToStringUni(VEMGetEffectGuid(i)) ?? string.Empty));
            }
            return list.AsReadOnly();
        });

        public static string GetGuid(Type type)
        {
            int index = (int)type;
            // An out-of-range value, such as a negative cast, gives an empty string instead of
            // throwing.
            return (0 <= index && index < guidList.Count) ? guidList[index] : string.Empty;
        }

        /// <summary>
        /// GUID から種類を得る。分からなければ Invalid。
        /// </summary>
        public static Type GetType(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return Type.Invalid;
            }
            // List IndexOf compares ordinally and is case-sensitive, so the GUID must match the
            // engine's text exactly. If two entries are equal, the first index wins.
            int index = guidList.IndexOf(guid);
            return index < 0 ? Type.Invalid : (Type)index;
        }

        /// <summary>
        /// 読み込めるエフェクトの GUID かどうか(仮想エフェクトは含まない: エフェクト画面に並ばない)
        /// </summary>
        public static bool IsCorrectGuid(string guid)
        {
            // Invalid and everything after it (REVERSE, PITCHSHIFT) count as not loadable, as do
            // unknown GUIDs.
            return GetType(guid) < Type.Invalid;
        }

        /// <summary>
        /// 仮想エフェクト(リバース、ピッチシフト)かどうか
        /// </summary>
        public static bool IsVirtualEffect(string guid)
        {
            // The empty check keeps an empty input from matching when the engine returned no GUID
            // for a virtual effect.
            return !string.IsNullOrEmpty(guid) && (guid == ReverseGUID || guid == PitchShiftGUID);
        }

        public static string ReverseGUID => GetGuid(Type.REVERSE);

        public static string PitchShiftGUID => GetGuid(Type.PITCHSHIFT);

        public static string ReverseParamName => Marshal.PtrToStringUni(VEMGetVirtualEffectParameterName((int)Type.REVERSE)) ?? string.Empty;

        public static string PitchShiftParamName => Marshal.PtrToStringUni(VEMGetVirtualEffectParameterName((int)Type.PITCHSHIFT)) ?? string.Empty;

        /// <summary>
        /// 表示が他のパラメーターの値に連動するときに渡す、パラメーター番号とプレーン値の組。
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VEMBatchParameterInfo
        {
            public uint Index;
            public int PlainValue;

            public VEMBatchParameterInfo(uint index, int plainValue)
            {
                Index = index;
                PlainValue = plainValue;
            }
        }

        /// <summary>
        /// 表示文字列の最大長
        /// </summary>
        private const int StringBufferSize = 128;

        internal IntPtr Handle { get; }

        /// <summary>
        /// Zero is rejected here, so Handle is never zero afterwards. This class never releases the
        /// handle.
        /// </summary>
        internal WEffectController(IntPtr controller)
        {
            if (controller == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            Handle = controller;
        }

        public bool IsInitialized() => VEMEffectController_isInitialized(Handle);

        public string EffectGUID => Marshal.PtrToStringUni(VEMEffectController_guid(Handle)) ?? string.Empty;

        public Type EffectType => GetType(EffectGUID);

        public int NumParameters => VEMEffectController_numParameters(Handle);

        public string ParameterName(ulong index) => Marshal.PtrToStringUni(VEMEffectController_parameterName(Handle, index)) ?? string.Empty;

        /// <summary>
        /// Takes a signed index so that a -1 from ToParameterIndex can be passed straight in; it
        /// gives an empty string.
        /// </summary>
        public string ParameterLabel(long index) => index < 0 ? string.Empty : (Marshal.PtrToStringUni(VEMEffectController_parameterLabel(Handle, (ulong)index)) ?? string.Empty);

        /// <summary>
        /// 名前からパラメーター番号を得る。無ければ -1。
        /// </summary>
        public int ToParameterIndex(string name) => string.IsNullOrEmpty(name) ? -1 : VEMEffectController_parameterIndex(Handle, name);

        public float DefaultParamNormalized(ulong index) => VEMEffectController_defaultParamNormalized(Handle, index);

        public int NormalizedParamToPlain(ulong index, float valueNormalized) => VEMEffectController_normalizedParamToPlain(Handle, index, valueNormalized);

        public float PlainParamToNormalized(ulong index, int valuePlain) => VEMEffectController_plainParamToNormalized(Handle, index, valuePlain);

        public bool SetParamNormalized(ulong index, float valueNormalized) => VEMEffectController_setParamNormalized(Handle, index, valueNormalized);

        public bool ParamNormalizedToString(ulong index, float valueNormalized, out string text)
        {
            var buffer = new char[StringBufferSize];
            bool result = VEMEffectController_paramNormalizedToString(Handle, index, valueNormalized, buffer, buffer.Length);
            text = result ? BufferToString(buffer) : string.Empty;
            return result;
        }

        public bool StringToParamNormalized(ulong index, string text, out float valueNormalized)
        {
            // Set before the null check because an out parameter must be assigned on every path.
            valueNormalized = 0.0f;
            if (text == null)
            {
                return false;
            }
            return VEMEffectController_stringToParamNormalized(Handle, index, text, out valueNormalized);
        }

        /// <summary>
        /// 連動表示の値(parameters の最初の組が表示するパラメーター)を文字列にする。
        /// </summary>
        public bool ParamNormalizedInterlockDispToString(List<VEMBatchParameterInfo> parameters, float valueNormalized, out string text)
        {
            text = string.Empty;
            // An empty list is rejected before the native call, since the first entry names the
            // displayed parameter.
            if (parameters == null || parameters.Count == 0)
            {
                return false;
            }
            var buffer = new char[StringBufferSize];
            // ToArray copies the list, and the count passed always equals the array length.
            bool result = VEMEffectController_paramNormalizedInterlockDispToString(Handle, parameters.ToArray(), parameters.Count, valueNormalized, buffer, buffer.Length);
            if (result)
            {
                text = BufferToString(buffer);
            }
            return result;
        }

        public bool StringToParamNormalizedInterlockDisp(List<VEMBatchParameterInfo> parameters, string text, out float valueNormalized)
        {
            valueNormalized = 0.0f;
            if (parameters == null || parameters.Count == 0 || text == null)
            {
                return false;
            }
            return VEMEffectController_stringToParamNormalizedInterlockDisp(Handle, parameters.ToArray(), parameters.Count, text, out valueNormalized);
        }

        /// <summary>
        /// 入力文字列の末尾に付いた単位(ParameterLabel)を取り除く。
        /// </summary>
        public string RemoveLabelString(ulong index, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text ?? string.Empty;
            }
            string label = ParameterLabel((long)index);
            // Ordinal, case-insensitive suffix match. With label "dB", both "12 dB" and "12db"
            // become "12". A trailing space after the label prevents the match.
            if (!string.IsNullOrEmpty(label) && text.EndsWith(label, StringComparison.OrdinalIgnoreCase))
            {
                return text.Substring(0, text.Length - label.Length).TrimEnd();
            }
            return text;
        }

        public int NumPresets => VEMEffectController_numPresets(Handle);

        public string PresetName(int index) => Marshal.PtrToStringUni(VEMEffectController_presetName(Handle, index)) ?? string.Empty;

        /// <summary>
        /// プリセットの全パラメーターの正規化値(添字はパラメーター番号)。
        /// </summary>
        public bool PresetValues(int index, out float[] values)
        {
            // Sized from the current NumParameters, and a negative count gives an empty array. The
            // length passed tells the engine how many values to fill.
            values = new float[Math.Max(0, NumParameters)];
            return VEMEffectController_presetValues(Handle, index, values, values.Length);
        }

        private static string BufferToString(char[] buffer)
        {
            int length = Array.IndexOf(buffer, '\0');
            return new string(buffer, 0, length < 0 ? buffer.Length : length);
        }
    }
}
