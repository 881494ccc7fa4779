/*
 * Base wrapper around a native style-effect pointer held in CppObjPtr. Each member passes that
 * pointer to a vsstyle export and converts the result: wide strings become string, size_t becomes
 * UInt64, and non-zero pointers become new Style or Parameter wrappers. IsBypassed builds on
 * NumParameter and Parameter to search the parameters by name. The class never frees the pointer,
 * and wrappers made by copying share it.
 */
using System;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VEM;

namespace Ralleria.VOCALOID.VSStyle
{
#pragma warning disable CS8602 // null 参照の可能性があるものの逆参照です

    public class Effect
    {
        #region DLLImports

        /// <returns>VSStyleEffectType</returns>
        /// <remarks>VSStyleEffect* を渡す</remarks>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSStyleEffectType Effect_type(IntPtr effectHandle);

        /// <returns>const wchar_t*</returns>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Effect_id(IntPtr effectHandle);

        /// <remarks>VSStyleEffect* を渡す</remarks>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Effect_numParameter(IntPtr effectHandle);

        /// <returns>bool</returns>
        /// <remarks>VSStyleEffect*, VSStyleParameter* を渡す</remarks>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Effect_hasParameter(IntPtr effectHandle, IntPtr parameterHandle);

        /// <returns>VSStyle*</returns>
        /// <remarks>VSStyleEffect* を渡す</remarks>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Effect_parent(IntPtr effectHandle);

        /// <returns>VSStyleParameter*</returns>
        /// <remarks>VSStyleEffect* を渡す</remarks>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Effect_parameter(IntPtr effectHandle, UIntPtr size_t_index);

        #endregion

        #region 演算子オーバーロード

        /// <summary>
        /// A null Effect converts to IntPtr.Zero instead of throwing.
        /// </summary>
        public static explicit operator IntPtr(Effect obj)
        {
            if (obj != null)
            {
                return obj.CppObjPtr;
            }
            return IntPtr.Zero;
        }

        #endregion

        #region 公開プロパティ

        public VSStyleEffectType Type => Effect_type(CppObjPtr);
        /// <summary>
        /// PtrToStringUni returns null for a zero pointer, so a missing id becomes an empty string.
        /// </summary>
        public string Id => Marshal.PtrToStringUni(Effect_id(CppObjPtr)) ?? string.Empty;

        public UInt64 NumParameter
        {
            get
            {
                UIntPtr ptr = Effect_numParameter(CppObjPtr);
                // On a 32-bit process the count is read as 32 bits and widened to UInt64.
                if (UIntPtr.Size == 4)
                {
                    return ptr.ToUInt32();
                }
                else
                {
                    return ptr.ToUInt64();
                }
            }
        }

        public Style? Parent
        {
            get
            {
                // A zero pointer means there is no parent and yields null. The Style wrapper is
                // built only for non-zero values.
                IntPtr pStyle = Effect_parent(CppObjPtr);
                if (pStyle != IntPtr.Zero)
                {
                    return new Style(pStyle);
                }
                else
                {
                    return null;
                }
            }
        }

        public bool HasParameter(Parameter parameter)
        {
            return Effect_hasParameter(CppObjPtr, (IntPtr)parameter);
        }

        /// <summary>
        /// On a 32-bit process the UIntPtr cast throws OverflowException if index does not fit in
        /// 32 bits. The index is not checked against NumParameter here.
        /// </summary>
        public Parameter Parameter(UInt64 index)
        {
            return new Parameter(Effect_parameter(CppObjPtr, (UIntPtr)index));
        }

        /// <summary>
        /// このエフェクトがバイパスされているかを返します。
        /// </summary>
        /// <returns>
        /// バイパスされているかどうかを表します。
        /// バイパスされている場合は true、そうでない場合は false を、
        /// <see cref="WEffectBypass"/> がパラメーターとして見つからない場合は null を返します。
        /// </returns>
        public bool? IsBypassed
        {
            get
            {
                // NumParameter is read again through the native library on every pass. The first
                // parameter whose name matches decides the result: ValueInt 1 gives true, and 0 or
                // 2 gives false.
                for (ulong i = 0; i < NumParameter; i++)
                {
                    var param = this.Parameter(i);

                    if (param.Name == WEffectBypass.Name)
                    {
                        return param.ValueInt == 1;
                    }
                }
                return null;
            }
        }

        #endregion

        #region CppObjPtr

        /// <summary>
        /// The internal constructor refuses zero, and the copy constructor takes the pointer of an
        /// existing Effect.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        #endregion

        #region public:

        /// <summary>
        /// Throws ArgumentException for a zero pointer, so this constructor never stores a zero
        /// handle.
        /// </summary>
        internal Effect(IntPtr pEffect)
        {
            if (pEffect == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            this.CppObjPtr = pEffect;
        }

        /// <summary>
        /// Copies only the pointer. The new object and the source refer to the same native effect.
        /// </summary>
        protected Effect(Effect effect)
        {
            if (effect == null)
            {
                throw new ArgumentNullException("effect", "オブジェクトがnull");
            }
            CppObjPtr = effect.CppObjPtr;
        }

        #endregion

    }
#pragma warning restore CS8602 // null 参照の可能性があるものの逆参照です
}
