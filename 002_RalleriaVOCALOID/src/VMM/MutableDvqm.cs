/*
 * Writable counterpart of Dvqm: it shares DvqmBase's pointer and read properties and adds setters
 * that go straight to the vmm library. SetCompID and AddLevelName marshal their string as a
 * null-terminated UTF-16 pointer that is valid only for the length of the call. No argument is
 * checked on the managed side. AddLevelName, SetSpeed and SetTopFactor return the native success
 * flag as a one-byte bool, while SetCompID and SetProtect return nothing. Level names added here
 * are read back through NumLevelNames and GetLevelName.
 */
#pragma warning disable IDE1006, CA2101

using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// ノートのクオンタイズ機能クラス
    /// </summary>
    public class MutableDvqm : DvqmBase
    {
        /// <summary>
        /// VIS_VMM_MutableDvqm
        /// 親ノートの取得
        /// </summary>
        /// <param name="mutableDvqm">MutableDvqmへのポインタ</param>
        /// <returns>親ノートへのポインタ</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableDvqm_parent(IntPtr mutableDvqm);

        /// <summary>
        /// VIS_VMM_MutableDvqm
        /// クオンタイズ識別子の設定
        /// </summary>
        /// <param name="mutableDvqm">MutableDvqmへのポインタ</param>
        /// <param name="compID">クオンタイズ識別子</param>
        /// <returns>なし</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VMM_MutableDvqm_setCompID(IntPtr mutableDvqm, [In][MarshalAs(UnmanagedType.LPWStr)] string compID);

        /// <summary>
        /// VIS_VMM_MutableDvqm
        /// クオンタイズレベルの名称の追加
        /// </summary>
        /// <param name="mutableDvqm">MutableDvqmへのポインタ</param>
        /// <param name="name">クオンタイズレベルの名称</param>
        /// <returns>成功ならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableDvqm_addLevelName(IntPtr mutableDvqm, [In][MarshalAs(UnmanagedType.LPWStr)] string name);

        /// <summary>
        /// VIS_VMM_MutableDvqm
        /// プロテクトの有無の設定
        /// </summary>
        /// <param name="mutableDvqm">MutableDvqmへのポインタ</param>
        /// <param name="protect">プロテクトの有無</param>
        /// <returns>なし</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VMM_MutableDvqm_protect(IntPtr mutableDvqm, [MarshalAs(UnmanagedType.U1)] bool protect);

        /// <summary>
        /// VIS_VMM_MutableDvqm
        /// Speedの設定
        /// </summary>
        /// <param name="mutableDvqm">MutableDvqmへのポインタ</param>
        /// <param name="speed">Speed</param>
        /// <returns>成功ならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableDvqm_setSpeed(IntPtr mutableDvqm, int speed);

        /// <summary>
        /// VIS_VMM_MutableDvqm
        /// TopFactorの設定
        /// </summary>
        /// <param name="mutableDvqm">MutableDvqmへのポインタ</param>
        /// <param name="topFactor">TopFactor</param>
        /// <returns>成功ならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableDvqm_setTopFactor(IntPtr mutableDvqm, float topFactor);

        /// <summary>
        /// MutableDvqmクラスのコンストラクタ
        /// </summary>
        /// <param name="pMutableDvqm">MutableDvqm構造体へのポインタ</param>
        internal MutableDvqm(IntPtr pMutableDvqm) : base(pMutableDvqm) { }

        /// <summary>
        /// MutableDvqmclassを初期化する
        /// </summary>
        /// <param name="mutableDvqm">MutableDvqmclassのインスタンス</param>
        public MutableDvqm(MutableDvqm mutableDvqm) : base(mutableDvqm) { }

        /// <summary>
        /// 親ノートプロパティ
        /// </summary>
        public MutableNote Parent
        {
            // The owner is returned as a MutableNote rather than a Note, so edits can continue
            // from the parent without going through the read-only types.
            get
            {
                // The parent is looked up anew on every read instead of being cached, so the
                // result reflects the native object at that moment.
                var ptr = VIS_VMM_MutableDvqm_parent(this.CppObjPtr);
                // A zero pointer from the native side becomes null, because the MutableNote
                // constructor would otherwise receive it. Any other pointer is wrapped in a new
                // MutableNote on each read.
                if (ptr != IntPtr.Zero)
                    return new MutableNote(ptr);
                else
                    return null;
            }
        }

        /// <summary>
        /// クオンタイズ識別子を設定
        /// </summary>
        /// <param name="compID">クオンタイズ識別子</param>
        public void SetCompID(string compID) { VIS_VMM_MutableDvqm_setCompID(this.CppObjPtr, compID); }

        /// <summary>
        /// クオンタイズレベルの名称を追加
        /// </summary>
        /// <param name="name">クオンタイズレベルの名称</param>
        /// <returns>成功ならtrue</returns>
        public bool AddLevelName(string name) { return VIS_VMM_MutableDvqm_addLevelName(this.CppObjPtr, name); }

        /// <summary>
        /// プロテクトの有無を設定
        /// </summary>
        /// <param name="protect">プロテクトの有無</param>
        public void SetProtect(bool protect) { VIS_VMM_MutableDvqm_protect(this.CppObjPtr, protect); }

        /// <summary>
        /// Speedを設定
        /// </summary>
        /// <param name="speed">Speed</param>
        /// <returns>成功ならtrue</returns>
        public bool SetSpeed(int speed) { return VIS_VMM_MutableDvqm_setSpeed(this.CppObjPtr, speed); }

        /// <summary>
        /// TopFactorを設定
        /// </summary>
        /// <param name="topFactor">TopFactor</param>
        /// <returns>成功ならtrue</returns>
        public bool SetTopFactor(float topFactor) { return VIS_VMM_MutableDvqm_setTopFactor(this.CppObjPtr, topFactor); }
    }
}
