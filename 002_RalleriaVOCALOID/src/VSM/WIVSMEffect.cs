/*
 * Wraps one native effect handle from the "vsm" library and exposes its state and its named values
 * through Cdecl P/Invoke calls. Nearly every member passes EffectHandle straight to a native
 * export. Pointers that come back for the parent manager or for values are wrapped in new managed
 * objects, and a zero pointer becomes null. The convenience region is built only on the basic
 * calls: enumeration pairs NumValue with GetValueByIndex, AddValue dispatches on the value's type,
 * and each Replace method looks the name up first and then either sets the value or adds it.
 * Equality and hashing use the handle alone, so two wrappers around the same native effect are
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// エフェクト
    /// </summary>
    /// <remarks>
    /// このオブジェクトはデストラクタを持たない管理クラスです。このオブジェクトが
    /// 取得したエフェクトのハンドルの解放責任はこのオブジェクトを持ちません。
    /// </remarks>
    public class WIVSMEffect
    {
        /// <summary>
        /// エフェクトを表すポインタです。
        /// </summary>
        private nint EffectHandle { get; }

        /// <summary>
        /// VSMEffectTypeを定義します。
        /// </summary>
        protected VSMEffectType EffectType { get; set; } = VSMEffectType.Audio;

        /// <summary>
        /// マネージオブジェクトを構築します。
        /// このコンストラクタは内部限定です。外部からの呼び出しは不可です。
        /// </summary>
        internal WIVSMEffect(nint effectHandle)
        {
            // A zero handle is rejected here, so every later native call receives a non-zero
            // pointer. The property is get-only, so the handle never changes after construction.
            if (effectHandle == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            EffectHandle = effectHandle;
        }

        #region public
        /// <summary>
        /// 最後のエラーを取得します。
        /// </summary>
        public VSMResult LastError => VIS_VSM_WIVSMEffect_lastError(EffectHandle);

        /// <summary>
        /// このエフェクトの親となるエフェクトマネージャーを返します。
        /// </summary>
        public WIVSMEffectManager? Parent
        {
            get
            {
                // Each read builds a fresh WIVSMEffectManager around the returned pointer. Callers
                // comparing parents should therefore rely on that type's own equality rather than
                // on reference identity.
                var p = VIS_VSM_WIVSMEffect_parent(EffectHandle);
                if (p != IntPtr.Zero)
                {
                    return new WIVSMEffectManager(p);
                }
                return null;
            }
        }

        /// <summary>
        /// このエフェクトのタイプを返します。
        /// </summary>
        public VSMEffectType Type => VIS_VSM_WIVSMEffect_type(EffectHandle);

        /// <summary>
        /// IDを取得します。
        /// IDの指すポインタはメモリが解放される可能性があるので保持しないで下さい。
        /// </summary>
        public string Id => Marshal.PtrToStringUni(VIS_VSM_WIVSMEffect_id(EffectHandle)) ?? string.Empty;

        /// <summary>
        /// バイパスになっているかを返します。
        /// </summary>
        public bool IsBypassed => VIS_VSM_WIVSMEffect_isBypassed(EffectHandle);

        /// <summary>
        /// 折りたたみ表示になっているかを返します。
        /// </summary>
        public bool IsFolded
        {
            get => VIS_VSM_WIVSMEffect_isFolded(EffectHandle);
            // The native fold call returns void, so the setter gives no sign of success. LastError
            // is the only way to inspect a failure.
            set => VIS_VSM_WIVSMEffect_fold(EffectHandle, value);
        }

        /// <summary>
        /// バリューの数を返します。
        /// </summary>
        public ulong NumValue
        {
            get
            {
                // The native count is a size_t, received as nuint.
                var i = VIS_VSM_WIVSMEffect_numValue(EffectHandle);
                // The count is unpacked at the width of the current process and widened to ulong
                // either way. A native count of 5 therefore reads as 5 on both 32-bit and 64-bit
                // processes.
                if (UIntPtr.Size == 4)
                {
                    return i.ToUInt32();
                }
                else
                {
                    return i.ToUInt64();
                }
            }
        }

        /// <summary>
        /// 指定した位置のバリューを取得します。
        /// 範囲外の場合はnullを返します。
        /// </summary>
        public WIVSMEffectValue? GetValueByIndex(ulong index)
        {
            // The ulong index is converted to the native size type before the call. A zero
            // pointer, such as for an index at or past NumValue, is returned as null.
            var p = VIS_VSM_WIVSMEffect_valueByIndex(EffectHandle, (nuint)index);
            if(p != IntPtr.Zero)
            {
                return new WIVSMEffectValue(p);
            }
            return null;
        }

        /// <summary>
        /// 指定した名前のバリューを取得します。
        /// 見つからない場合はnullを返します。
        /// </summary>
        public WIVSMEffectValue? GetValueByName(string name)
        {
            // A null name returns null before any native call, which is the same result a caller
            // sees when the name is not found.
            if(name == null)
            {
                return null;
            }
            var p = VIS_VSM_WIVSMEffect_valueByName(EffectHandle, name);
            if (p != IntPtr.Zero)
            {
                return new WIVSMEffectValue(p);
            }
            return null;
        }

        /// <summary>
        /// int型のバリューを追加します。
        /// </summary>
        public WIVSMEffectValue? AddValueInt(string name, int value)
        {
            if (name == null)
            {
                return null;
            }
            // Success is judged only by a non-zero pointer for the new value. A zero pointer
            // becomes null, and LastError can then be read for the cause.
            var p = VIS_VSM_WIVSMEffect_addValueInt(EffectHandle, name, value);
            if (p != IntPtr.Zero)
            {
                return new WIVSMEffectValue(p);
            }
            return null;
        }
        /// <summary>
        /// float型のバリューを追加します。
        /// </summary>
        public WIVSMEffectValue? AddValueFloat(string name, float value)
        {
            var p = VIS_VSM_WIVSMEffect_addValueFloat(EffectHandle, name, value);
            if (p != IntPtr.Zero)
            {
                return new WIVSMEffectValue(p);
            }
            return null;
        }
        /// <summary>
        /// String型のバリューを追加します。
        /// </summary>
        public WIVSMEffectValue? AddValueString(string name, string value)
        {
            // A null name or a null value returns null without calling into the library.
            if (name == null || value == null)
            {
                return null;
            }
            var p = VIS_VSM_WIVSMEffect_addValueString(EffectHandle, name, value);
            if (p != IntPtr.Zero)
            {
                return new WIVSMEffectValue(p);
            }
            return null;
        }

        /// <summary>
        /// 指定した名前のバリューを削除します。
        /// 見つからない場合はfalseを返します。
        /// </summary>
        public bool RemoveValue(string name)
        {
            if(name == null)
            {
                return false;
            }
            // The native boolean is returned unchanged. A null name short-circuits to false, the
            // same as a name that is not found.
            return VIS_VSM_WIVSMEffect_removeValue(EffectHandle, name);
        }

        /// <summary>
        /// エフェクトのバイパス状態を設定します。
        /// </summary>
        public bool SetBypass(bool bypass)
        {
            // The requested bypass state goes to native code as a single byte. Whatever the
            // library reports is passed back as the return value.
            return VIS_VSM_WIVSMEffect_bypass(EffectHandle, bypass);
        }
        #endregion

        #region C# Extension
        /// <summary>
        /// エフェクトバリューを列挙します。
        /// </summary>
        public IEnumerable<WIVSMEffectValue> GetEffectValues
        {
            get
            {
                // Evaluation is lazy, so nothing is read until the sequence is enumerated.
                // NumValue is re-read on every iteration, which makes one native count call per
                // step. An index whose lookup returns null is skipped rather than ending the loop.
                // For example, a count of 3 where index 1 yields null produces two values.
                for (ulong i = 0; i < NumValue; i++)
                {
                    var effectValue = GetValueByIndex(i);
                    if (effectValue != null)
                    {
                        yield return effectValue;
                    }
                }
            }
        }
        /// <summary>
        ///エフェクトバリューを追加し、WIVSMEffectValueを返します。
        /// </summary>
        public WIVSMEffectValue? AddValue(WIVSMEffectValue effectValue)
        {
            // A null argument returns null before its Type is read.
            if (effectValue == null)
            {
                return null;
            }
            // A new native value is created from the argument's name and raw data using the Add
            // method that matches its type. The argument itself is not attached to this effect.
            // Any type other than Int, Float or String adds nothing and returns null.
            return effectValue.Type switch
            {
                VSMEffectValueType.Int => AddValueInt(effectValue.Name, effectValue.RawInt),
                VSMEffectValueType.Float => AddValueFloat(effectValue.Name, effectValue.RawFloat),
                VSMEffectValueType.String => AddValueString(effectValue.Name, effectValue.RawString),
                _ => null,
            };
        }
        /// <summary>
        /// エフェクトバリューをint型で置換または追加します。
        /// </summary>
        public bool ReplaceValueInt(string name, int value)
        {
            // The name is looked up first. If it exists, the result of SetRawInt is returned.
            // Otherwise a new int value is added, and success means a non-null wrapper came back.
            // A null name gets null from both the lookup and AddValueInt, so the method returns
            // false.
            var v = GetValueByName(name);
            if (v != null)
            {
                return v.SetRawInt(value);
            }
            else
            {
                return AddValueInt(name, value) != null;
            }
        }
        /// <summary>
        /// エフェクトバリューをfloat型置換または追加します。
        /// </summary>
        public bool ReplaceValueFloat(string name, float value)
        {
            // Follows the same lookup-then-set-or-add order as the int version, with the float
            // setter and adder.
            var v = GetValueByName(name);
            if (v != null)
            {
                return v.SetRawFloat(value);
            }
            else
            {
                return AddValueFloat(name, value) != null;
            }
        }
        /// <summary>
        /// エフェクトバリューをstring型で置換または追加します。
        /// </summary>
        public bool ReplaceValueString(string name, string value)
        {
            // Follows the same lookup-then-set-or-add order as the int version. When the name is
            // absent, a null value makes AddValueString return null, so the method returns false.
            var v = GetValueByName(name);
            if (v != null)
            {
                return v.SetRawString(value);
            }
            else
            {
                return AddValueString(name, value) != null;
            }
        }
        #endregion

        #region Dll
        // Dll Interface
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern VSMResult VIS_VSM_WIVSMEffect_lastError(nint effectHandle);
        /// <summary>
        /// Every import uses the Cdecl convention and searches user directories for the "vsm"
        /// library. Booleans are marshaled as one byte (U1), and strings are passed in as
        /// null-terminated UTF-16 pointers (LPWStr).
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern nint VIS_VSM_WIVSMEffect_parent(nint effectHandle);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern VSMEffectType VIS_VSM_WIVSMEffect_type(nint effectHandle);
        /// <summary>
        /// The raw pointer to a wide string is not kept by this class. The Id property copies it at
        /// once with PtrToStringUni and maps a null result to an empty string.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern nint VIS_VSM_WIVSMEffect_id(nint effectHandle);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] private static extern bool VIS_VSM_WIVSMEffect_isBypassed(nint effectHandle);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] private static extern bool VIS_VSM_WIVSMEffect_bypass(nint effectHandle, [MarshalAs(UnmanagedType.U1)] bool bypass);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] private static extern bool VIS_VSM_WIVSMEffect_isFolded(nint effectHandle);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern void VIS_VSM_WIVSMEffect_fold(nint effectHandle, [MarshalAs(UnmanagedType.U1)] bool fold);
        /// <summary>
        /// The count and the index are size_t on the native side, which is why nuint appears here
        /// and conversions happen in NumValue and GetValueByIndex.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern nuint VIS_VSM_WIVSMEffect_numValue(nint effectHandle);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern nint VIS_VSM_WIVSMEffect_valueByIndex(nint effectHandle, nuint size_t_index);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern nint VIS_VSM_WIVSMEffect_valueByName(nint effectHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string name);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern nint VIS_VSM_WIVSMEffect_addValueInt(nint effectHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string name, int value);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern nint VIS_VSM_WIVSMEffect_addValueFloat(nint effectHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string name, float value);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] private static extern nint VIS_VSM_WIVSMEffect_addValueString(nint effectHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string name, [In, MarshalAs(UnmanagedType.LPWStr)] string value);
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories), DllImport("vsm", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] private static extern bool VIS_VSM_WIVSMEffect_removeValue(nint effectHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string name);
        #endregion

        #region object
        /// <summary>
        /// Equality means wrapping the same native effect handle, regardless of which wrapper
        /// instance made the call.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The as-cast returns false for objects of other types. An instance of a derived class
            // still compares equal when its handle matches.
            var other = obj as WIVSMEffect;
            if (other == null)
            {
                return false;
            }
            return EffectHandle == other.EffectHandle;
        }

        public override int GetHashCode()
        {
            // The 64-bit handle is truncated to its low 32 bits; for example, 0x1_0000_0010 hashes
            // to 16. Equal handles always give equal hashes, which keeps hashing consistent with
            // Equals.
            return (int)EffectHandle.ToInt64();
        }
        #endregion
    }
}
