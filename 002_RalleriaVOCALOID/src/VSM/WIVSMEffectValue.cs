/*
 * Wraps a native effect-value pointer from the "vsm" library and exposes its name, type tag and
 * value as int, float or string through cdecl exports. Strings returned by native code arrive as
 * UTF-16 pointers that are copied into managed strings, with null mapped to empty. Setters report
 * success as one-byte bools. Parent reads a type tag together with the pointer and builds the
 * matching effect wrapper. The class never checks Type before a raw read or write, so the caller
 * chooses the accessor.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    ///エフェクト値クラス
    /// </summary>
    public class WIVSMEffectValue
    {
        #region プロパティ

        /// <summary>
        /// Native value pointer passed first to every import. The constructor sets it to a non-zero
        /// value.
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
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <returns>結果</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern VSMResult
        VIS_VSM_WIVSMEffectValue_lastError(IntPtr cppobjptr);

        /// <summary>
        /// エフェクト値を持つ親のエフェクトインスタンスへのポインタを取得
        /// </summary>
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <param name="type">専門オブジェクトの種類</param>
        /// <returns>親オブジェクトへのポインタ</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectValue_parent(
            IntPtr cppobjptr,
            out VSMEffectType type);


        /// <summary>
        /// 値名取得
        /// </summary>
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <returns>値名</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectValue_name(IntPtr cppobjptr);

        /// <summary>
        /// タイプを取得
        /// </summary>
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <returns>タイプ</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern VSMEffectValueType
        VIS_VSM_WIVSMEffectValue_type(IntPtr cppobjptr);


        /// <summary>
        /// 値取得
        /// </summary>
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <returns>値(int)</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int
        VIS_VSM_WIVSMEffectValue_rawInt(IntPtr cppobjptr);


        /// <summary>
        /// 値取得
        /// </summary>
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <returns>値(float)</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern float
        VIS_VSM_WIVSMEffectValue_rawFloat(IntPtr cppobjptr);

        /// <summary>
        /// 値取得
        /// </summary>
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <returns>値(string)</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr
        VIS_VSM_WIVSMEffectValue_rawString(IntPtr cppobjptr);

        /// <summary>
        /// 値設定
        /// </summary>
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <param name="value">値(int)</param>
        /// <returns>成功可否</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        private static extern bool
        VIS_VSM_WIVSMEffectValue_setInt(IntPtr cppobjptr, int value);

        /// <summary>
        /// 値設定
        /// </summary>
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <param name="value">値(float)</param>
        /// <returns>成功可否</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        private static extern bool
        VIS_VSM_WIVSMEffectValue_setFloat(IntPtr cppobjptr, float value);

        /// <summary>
        /// 値設定
        /// </summary>
        /// <param name="cppobjptr">VSMEffectValueのポインタ</param>
        /// <param name="value">値(string)</param>
        /// <returns>成功可否</returns>
        [System.Runtime.InteropServices.DllImport("vsm", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        private static extern bool
        VIS_VSM_WIVSMEffectValue_setString(
            IntPtr cppobjptr, 
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string value);

        #endregion

        /// <summary>
        /// WIVSMEffectValueクラスの作成
        /// </summary>
        /// <param name="pEffectValue">VSMEffectValue構造体のポインタ、Nullptr以外が必要</param>
        internal WIVSMEffectValue(IntPtr pEffectValue)
        {
            // A zero pointer is rejected, so every member can hand CppObjPtr to native code
            // directly.
            if (pEffectValue == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            CppObjPtr = pEffectValue;
        }

        /// <summary>
        /// VSMAPIの操作の最終結果取得
        /// </summary>
        public VSMResult LastError
        {
            get
            {
                // Reads the result code held by the native value object on each access. Nothing is
                // cached.
                return VIS_VSM_WIVSMEffectValue_lastError(CppObjPtr);
            }
        }

        /// <summary>
        /// 親エフェクトクラスのラッパーインスタンス取得
        /// </summary>
        public WIVSMEffect? Parent
        {
            get
            {
                VSMEffectType type;
                // Native code returns the parent effect pointer and fills the out tag that selects
                // the wrapper type.
                IntPtr ret = VIS_VSM_WIVSMEffectValue_parent(CppObjPtr, out type);

                if (ret == IntPtr.Zero)
                {
                    return null;
                }

                // Each case builds the WIVSMEffect subclass that matches the tag. An unlisted tag
                // gives null even for a non-zero pointer, and every access creates a new wrapper.
                switch (type)
                {
                    case VSMEffectType.Audio:
                        return new WIVSMAudioEffect(ret);
                    case VSMEffectType.SingingSkill:
                        return new WIVSMSingingSkillEffect(ret);
                    case VSMEffectType.VoiceColor:
                        return new WIVSMVoiceColorEffect(ret);
                    case VSMEffectType.RobotVoice:
                        return new WIVSMRobotVoiceEffect(ret);
                    case VSMEffectType.Breath:
                        return new WIVSMBreathEffect(ret);
                    case VSMEffectType.Take:
                        return new WIVSMTakeEffect(ret);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// 値名の取得
        /// </summary>
        public string Name
        {
            get
            {
                // PtrToStringUni copies characters up to the null terminator, and a null native
                // pointer becomes an empty string. A missing name and an empty name therefore look
                // the same to the caller.
                return Marshal.PtrToStringUni(VIS_VSM_WIVSMEffectValue_name(CppObjPtr)) ?? string.Empty;
            }
        }

        /// <summary>
        /// タイプの取得
        /// </summary>
        public VSMEffectValueType Type
        {
            get
            {
                // The type tag reported by native code. It tells the caller which of RawInt,
                // RawFloat and RawString to use, because those accessors do not check it.
                return VIS_VSM_WIVSMEffectValue_type(CppObjPtr);
            }
        }

        /// <summary>
        /// 値の取得(int)
        /// </summary>
        public int RawInt
        {
            get
            {
                // Passes the native int result through with no check against Type.
                return VIS_VSM_WIVSMEffectValue_rawInt(CppObjPtr);
            }
        }

        /// <summary>
        /// 値の取得(float)
        /// </summary>
        public float RawFloat
        {
            get
            {
                // Passes the native float result through with no check against Type.
                return VIS_VSM_WIVSMEffectValue_rawFloat(CppObjPtr);
            }
        }

        /// <summary>
        /// 値の取得(string)
        /// </summary>
        public string RawString
        {
            get
            {
                // Copied and null-mapped the same way as Name, so a null native string reads as
                // empty.
                return Marshal.PtrToStringUni(VIS_VSM_WIVSMEffectValue_rawString(CppObjPtr)) ?? string.Empty;
            }
        }

        /// <summary>
        /// 値の設定(int)
        /// </summary>
        /// <param name="value">値(int)</param>
        /// <returns>成功可否</returns>
        public bool SetRawInt(int value)
        {
            // Returns the native success flag. The managed side does no range or type validation
            // first.
            return VIS_VSM_WIVSMEffectValue_setInt(CppObjPtr, value);
        }

        /// <summary>
        /// 値の設定(float)
        /// </summary>
        /// <param name="value">値(float)</param>
        /// <returns>成功可否</returns>
        public bool SetRawFloat(float value)
        {
            // Returns the native success flag for the float write, with no managed validation.
            return VIS_VSM_WIVSMEffectValue_setFloat(CppObjPtr, value);

        }

        /// <summary>
        /// 値の設定(string)
        /// </summary>
        /// <param name="value">値(string)</param>
        /// <returns>成功可否</returns>
        public bool SetRawString(string value)
        {
            // The string is marshalled In-only as a null-terminated UTF-16 copy that lasts for the
            // call. The native result is returned as the success flag.
            return VIS_VSM_WIVSMEffectValue_setString(CppObjPtr, value);
        }
    }
}
