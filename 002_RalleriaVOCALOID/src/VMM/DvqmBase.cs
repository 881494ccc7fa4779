/*
 * Base for the quantize wrappers: it holds one native pointer in CppObjPtr, and each read-only
 * property is a direct Cdecl call into the vmm library with that pointer. Boolean returns are
 * marshaled as one byte, which matches a C++ bool rather than the four-byte Win32 BOOL default.
 * Strings come back as UTF-16 pointers that Marshal.PtrToStringUni reads. CompID turns a zero
 * pointer into an empty string, while GetLevelName lets it through as null. Level counts and
 * indexes cross the boundary as size_t through UIntPtr.
 */
#pragma warning disable IDE1006, CA2101

using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// ノートのクオンタイズ機能の基本クラス
    /// </summary>
    public class DvqmBase
    {
        /// <summary>
        /// VIS_VMM_DvqmBase
        /// Mutableノートか判定
        /// </summary>
        /// <param name="dvqm">DvqmBaseへのポインタ</param>
        /// <returns>Mutableノートならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_DvqmBase_isMutable(IntPtr dvqm);

        /// <summary>
        /// VIS_VMM_DvqmBase
        /// Attack音か判定
        /// </summary>
        /// <param name="dvqm">DvqmBaseへのポインタ</param>
        /// <returns>Attack音ならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_DvqmBase_isAttack(IntPtr dvqm);

        /// <summary>
        /// VIS_VMM_DvqmBase
        /// クオンタイズ識別子を返す
        /// </summary>
        /// <param name="dvqm">DvqmBaseへのポインタ</param>
        /// <returns>クオンタイズ識別子</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_DvqmBase_compID(IntPtr dvqm);

        /// <summary>
        /// VIS_VMM_DvqmBase
        /// クオンタイズレベルの名称の個数を返す
        /// </summary>
        /// <param name="dvqm">DvqmBaseへのポインタ</param>
        /// <returns>クオンタイズレベルの名称の個数</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VIS_VMM_DvqmBase_numLevelNames(IntPtr dvqm);

        /// <summary>
        /// VIS_VMM_DvqmBase
        /// クオンタイズレベルの名称を返す
        /// </summary>
        /// <param name="dvqm">DvqmBaseへのポインタ</param>
        /// <param name="size_t_level">クオンタイズレベルのインデックス</param>
        /// <returns>クオンタイズレベルの名称</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_DvqmBase_levelName(IntPtr dvqm, UIntPtr size_t_level);

        /// <summary>
        /// VIS_VMM_DvqmBase
        /// プロテクトの有無を返す
        /// </summary>
        /// <param name="dvqm">DvqmBaseへのポインタ</param>
        /// <returns>プロテクトされていたらtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_DvqmBase_isProtected(IntPtr dvqm);

        /// <summary>
        /// VIS_VMM_DvqmBase
        /// Speedの取得
        /// </summary>
        /// <param name="dvqm">DvqmBaseへのポインタ</param>
        /// <returns>Speed</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VMM_DvqmBase_speed(IntPtr dvqm);

        /// <summary>
        /// VIS_VMM_DvqmBase
        /// TopFactorの取得
        /// </summary>
        /// <param name="dvqm">DvqmBaseへのポインタ</param>
        /// <returns>TopFactor</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern float VIS_VMM_DvqmBase_topFactor(IntPtr dvqm);

        /// <summary>
        /// VMMオブジェクトのポインタ
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// DvqmBaseクラス明示型変換
        /// </summary>
        /// <param name="obj">obj</param>
        public static explicit operator IntPtr(DvqmBase obj)
        {
            // A null wrapper becomes a zero pointer here, so callers can hand a missing object to
            // native code without getting a NullReferenceException.
            if (obj != null)
            {
                return obj.CppObjPtr;
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// DvqmBaseの指定ポインタ先に格納しているメモリアドレスを取得し
        /// 返されたポインタを使用して生成を行います。
        /// </summary>
        /// <param name="pDvqm">DvqmBaseへのポインタ</param>
        internal DvqmBase(IntPtr pDvqm)
        {
            // A zero pointer is refused up front, so a wrapper built this way holds a nonzero
            // pointer for the native calls made later by its properties.
            if (pDvqm == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            // The pointer is stored exactly as given. The wrapper neither allocates nor frees the
            // native object it points to.
            this.CppObjPtr = pDvqm;
        }

        /// <summary>
        /// DvqmBaseクラスのコピーコンストラクタ
        /// </summary>
        /// <param name="dvqm">DvqmBaseオブジェクトのインスタンス</param>
        protected DvqmBase(DvqmBase dvqm)
        {
            // A null source is rejected with the parameter name, instead of failing later when its
            // pointer would be read.
            if (dvqm == null)
            {
                throw new ArgumentNullException("dvqm", "オブジェクトがnull");
            }
            // Only the pointer is copied. Both wrappers therefore address the same native object,
            // and a change made through one is seen through the other.
            this.CppObjPtr = dvqm.CppObjPtr;
        }

        /// <summary>
        /// Mutableノートかどうかプロパティ
        /// </summary>
        public bool IsMutable { get { return VIS_VMM_DvqmBase_isMutable(this.CppObjPtr); } }

        /// <summary>
        /// Attack音かどうかプロパティ
        /// </summary>
        public bool IsAttack { get { return VIS_VMM_DvqmBase_isAttack(this.CppObjPtr); } }

        /// <summary>
        /// クオンタイズ識別子プロパティ
        /// </summary>
        public string CompID { get { return Marshal.PtrToStringUni(VIS_VMM_DvqmBase_compID(this.CppObjPtr)) ?? string.Empty; } }

        /// <summary>
        /// クオンタイズレベルの名称の個数プロパティ
        /// </summary>
        public ulong NumLevelNames
        {
            get
            {
                // size_t arrives as UIntPtr, whose width follows the process: 4 bytes in a 32-bit
                // process and 8 in a 64-bit one.
                UIntPtr size_t_ret = VIS_VMM_DvqmBase_numLevelNames(this.CppObjPtr);
                // The branch reads the value at the process's pointer width and widens it to
                // ulong. For example, a count of 3 in a 32-bit process goes through ToUInt32 as 3u
                // and comes back as 3UL.
                return (UIntPtr.Size == 4 ? size_t_ret.ToUInt32() : size_t_ret.ToUInt64());
            }
        }

        /// <summary>
        /// プロテクトの有無プロパティ
        /// </summary>
        public bool IsProtected { get { return VIS_VMM_DvqmBase_isProtected(this.CppObjPtr); } }

        /// <summary>
        /// speedプロパティ
        /// </summary>
        public int Speed { get { return VIS_VMM_DvqmBase_speed(this.CppObjPtr); } }

        /// <summary>
        /// TopFactorプロパティ
        /// </summary>
        public float TopFactor { get { return VIS_VMM_DvqmBase_topFactor(this.CppObjPtr); } }

        /// <summary>
        /// クオンタイズレベルの名称を取得
        /// </summary>
        /// <param name="level">クオンタイズレベルのインデックス</param>
        /// <returns>クオンタイズレベルの名称</returns>
        public string GetLevelName(ulong level) { return Marshal.PtrToStringUni(VIS_VMM_DvqmBase_levelName(this.CppObjPtr, (UIntPtr)level)); }
    }
}
