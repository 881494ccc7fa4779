/*
 * Wraps the controller functions of the native "vlc" library. CreateController returns a raw
 * pointer to a new native controller, and DestroyController hands that pointer back for release.
 * LastError asks native code again on every read for the status of the most recent call.
 * LuaControllerManager holds such a pointer and passes it back here from its Dispose path.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VLC
{
    /// <summary>
    /// LuaControllerManagerを操作する操作項目
    /// </summary>
    public static class LuaControllerIF
    {
        /// <summary>
        /// コントローラ生成
        /// </summary>
        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VLCCreateController();

        /// <summary>
        /// コントローラ破棄
        /// </summary>
        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VLCDestroyController(ref IntPtr controller);

        /// <summary>
        /// 最後に行ったAPIのエラー
        /// </summary>
        /// <returns></returns>
        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern VLCResult VLCLastError();

        /// <summary>
        /// 最後に行ったAPIのエラー
        /// </summary>
        public static VLCResult LastError => VLCLastError();

        /// <summary>
        /// コントローラを生成します.
        /// </summary>
        /// <returns>生成されたインスタンスのアドレス</returns>
        public static IntPtr CreateController()
        {
            return VLCCreateController();
        }

        /// <summary>
        /// コントローラを破棄します.
        /// </summary>
        /// <param name="controller">生成したポインタ</param>
        public static void DestroyController(IntPtr controller)
        {
            // The pointer goes to native code by reference, but only this parameter copy can
            // change, so the caller's variable keeps its old value and must be cleared by the
            // caller.
            VLCDestroyController(ref controller);
        }
    }
}
