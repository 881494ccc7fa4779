/*
 * Wraps a native system style handle as a Style and adds Next and Prev, which ask the native
 * library for the neighboring handle and return it in a new SystemStyle, or null when it is zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Data.Common;
using System.Security;

#pragma warning disable CA1838
namespace Ralleria.VOCALOID.VSStyle
{
    #region SystemStyle

    public class SystemStyle : Ralleria.VOCALOID.VSStyle.Style
    {
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(SystemStyle_next),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint SystemStyle_next(
            nint systemStyleHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(SystemStyle_prev),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint SystemStyle_prev(
            nint systemStyleHandle);

        /// <summary>
        /// 内部生成オブジェクトのみが使用するコンストラクタ
        /// </summary>
        /// <param name="pSystemStyle"></param>
        internal SystemStyle(nint pSystemStyle) : base(pSystemStyle)
        {
        }

        public SystemStyle(SystemStyle systemStyle) : base(systemStyle as Style)
        {
        }

        public SystemStyle? Next
        {
            get
            {
                // Each read creates a new wrapper, so two reads of Next for the same node are
                // never the same object.
                var p = SystemStyle_next(CppObjPtr);
                return (p != nint.Zero) ? new SystemStyle(p) : null;
            }
        }

        public SystemStyle? Prev
        {
            get
            {
                var p = SystemStyle_prev(CppObjPtr);
                return (p != nint.Zero) ? new SystemStyle(p) : null;
            }
        }
    }
    #endregion
}
