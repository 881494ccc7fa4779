/*
 * Wraps a native user style handle as a Style. It adds neighbor navigation through Next and Prev,
 * removal through Remove, and property-editor creation and destruction, each done by one native
 * call on the wrapper's handle. Next, Prev and CreatePropertyEditor turn a zero native result into
 * null. Remove refuses a zero handle without calling native code.
 */
using System;
using System.Runtime.InteropServices;
using System.Data.Common;
using System.Security;

namespace Ralleria.VOCALOID.VSStyle
{
    #pragma warning disable CA1838
    #region UserStyle

    public class UserStyle : Ralleria.VOCALOID.VSStyle.Style
    {
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(UserStyle_next),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint UserStyle_next(
            nint userStyleHandle);

        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(UserStyle_prev),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint UserStyle_prev(
            nint userStyleHandle);

        /// <summary>
        /// Reports failure as a VSStyleError instead of throwing; Remove passes it straight back to
        /// the caller.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(UserStyle_remove),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSStyleError UserStyle_remove(
            nint userStyleHandle);


        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(UserStyle_createPropertyEditor),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint UserStyle_createPropertyEditor(
            nint userStyleHandle);

        /// <summary>
        /// Takes the user style's handle, not an editor's, so DestroyPropertyEditor needs no
        /// PropertyEditor argument.
        /// </summary>
        [DllImport(VSStyleDLL.DLLNAME,
                   EntryPoint = nameof(UserStyle_destroyPropertyEditor),
                   CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void UserStyle_destroyPropertyEditor(
            nint userStyleHandle);

        /// <summary>
        /// 内部生成オブジェクトのみが使用するコンストラクタ
        /// </summary>
        /// <param name="pUserStyle"></param>
        internal UserStyle(nint pUserStyle) : base(pUserStyle)
        {
        }

        public UserStyle(UserStyle userStyle) : base(userStyle as Style)
        {
        }

        public UserStyle? Next
        {
            get
            {
                var p = UserStyle_next(CppObjPtr);
                // Each read creates a new wrapper, so identity cannot be compared by reference.
                return (p != nint.Zero) ? new UserStyle(p) : null;
            }
        }

        public UserStyle? Prev
        {
            get
            {
                var p = UserStyle_prev(CppObjPtr);
                return (p != nint.Zero) ? new UserStyle(p) : null;
            }
        }

        public VSStyleError Remove()
        {
            // A zero handle yields InvalidHandle without a native call; this is the only zero
            // check this class makes before calling native code.
            if (this.CppObjPtr == nint.Zero)
            {
                return VSStyleError.InvalidHandle;
            }
            return UserStyle_remove(this.CppObjPtr);
        }

        public PropertyEditor? CreatePropertyEditor()
        {
            var p = UserStyle_createPropertyEditor(CppObjPtr);
            // A zero handle from native code becomes null, so callers must check before using the
            // editor.
            return (p != nint.Zero) ? new PropertyEditor(p) : null;
        }

        public void DestroyPropertyEditor()
        {
            // Nothing is returned and no zero-handle check is made, unlike Remove, so failures are
            // not reported to the caller.
            UserStyle_destroyPropertyEditor(CppObjPtr);
        }
    }
    #endregion
    #pragma warning restore CA1838
}
