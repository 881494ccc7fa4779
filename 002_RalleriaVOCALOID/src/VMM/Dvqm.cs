/*
 * Wraps a native quantize object from the vmm library and, beyond the reads in DvqmBase, lets a
 * caller reach the note that owns it. The object keeps only the native pointer it was built from.
 * Nothing here frees that pointer.
 */
#pragma warning disable IDE1006, CA2101

using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// ノートのクオンタイズ機能クラス
    /// </summary>
    public class Dvqm : DvqmBase
    {
        /// <summary>
        /// VIS_VMM_Dvqm
        /// 親ノートの取得
        /// </summary>
        /// <param name="dvqm">Dvqmへのポインタ</param>
        /// <returns>親ノートへのポインタ</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_Dvqm_parent(IntPtr dvqm);

        /// <summary>
        /// Dvqmクラスのコンストラクタ
        /// </summary>
        /// <param name="pDvqm">Dvqm構造体へのポインタ</param>
        internal Dvqm(IntPtr pDvqm) : base(pDvqm) { }

        /// <summary>
        /// Dvqmclassを初期化する
        /// </summary>
        /// <param name="dvqm">Dvqmclassのインスタンス</param>
        public Dvqm(Dvqm dvqm) : base(dvqm) { }

        /// <summary>
        /// 親ノートプロパティ
        /// </summary>
        public Note Parent
        {
            get
            {
                // A zero pointer from the native call becomes null instead of a Note. Otherwise a
                // new Note wrapper is created on each read, so two reads give distinct objects
                // over the same pointer.
                var ptr = VIS_VMM_Dvqm_parent(this.CppObjPtr);
                if (ptr != IntPtr.Zero)
                    return new Note(ptr);
                else
                    return null;
            }
        }
    }
}
