using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// VSM::IVSMSequenceManager のC#ラッパー。WVSMModuleIF.CreateManager で作る。
    /// シーケンスの作成・読み込み・複製と、クリップボードの作成を受け持つ。
    /// </summary>
    public class WIVSMSequenceManager : IDisposable
    {
        #region DLL関数
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequenceManager_destroy(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMResult VIS_VSM_WIVSMSequenceManager_lastError(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern YVSResult VIS_VSM_WIVSMSequenceManager_lastYVSResult(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern YVS VIS_VSM_WIVSMSequenceManager_yvs(IntPtr cppobjptr);

        /// <summary>
        /// Every create or open entry point returns IntPtr.Zero on failure, and ToSequence turns
        /// that into null.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_createSequence(IntPtr cppobjptr, [In] ref VSMSequenceData data);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_openSequence(
            IntPtr cppobjptr,
            [In, MarshalAs(UnmanagedType.LPWStr)] string path,
            [In, MarshalAs(UnmanagedType.LPWStr)] string key,
            [In] ref VSMSequenceData data);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_openSequenceFromPpsfV2(
            IntPtr cppobjptr,
            [In, MarshalAs(UnmanagedType.LPWStr)] string path,
            [In] ref VSMSequenceData data);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_openSequenceFromPpsfV3(
            IntPtr cppobjptr,
            [In, MarshalAs(UnmanagedType.LPWStr)] string path,
            [In] ref VSMSequenceData data);

        /// <summary>
        /// The bool arguments are marshaled as one byte (U1) to match a native bool. The default
        /// four-byte BOOL marshaling would misread them.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_openLegacySequence(
            IntPtr cppobjptr,
            [In, MarshalAs(UnmanagedType.LPWStr)] string path,
            [In] ref VSMSequenceData data,
            uint codePage,
            [MarshalAs(UnmanagedType.U1)] bool isImport,
            [MarshalAs(UnmanagedType.U1)] bool preferMidiAiTrack);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_duplicateSequence(
            IntPtr cppobjptr,
            IntPtr pSequence,
            [In] ref VSMSequenceData data);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMSequenceManager_createClipboard(IntPtr cppobjptr, IntPtr pSequence);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequenceManager_clearCache(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequenceManager_shrinkCache(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequenceManager_setCacheCapacity(IntPtr cppobjptr, ulong capacity);
        #endregion

        /// <summary>
        /// Non-zero from the constructor until Dispose, and zero after it.
        /// </summary>
        private IntPtr cppObjPtr;

        /// <summary>
        /// true なら、このラッパーがアンマネージオブジェクトを破棄する。
        /// </summary>
        private bool isCreateUnmanagedObj;

        /// <summary>
        /// A zero pointer is rejected, so a live wrapper never starts out holding IntPtr.Zero.
        /// </summary>
        internal WIVSMSequenceManager(IntPtr pSequenceManager, bool isCreateUnmanagedObj)
        {
            if (pSequenceManager == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            this.cppObjPtr = pSequenceManager;
            this.isCreateUnmanagedObj = isCreateUnmanagedObj;
        }

        /// <summary>
        /// A null manager converts to IntPtr.Zero.
        /// </summary>
        public static explicit operator IntPtr(WIVSMSequenceManager obj)
        {
            return (obj != null) ? obj.cppObjPtr : IntPtr.Zero;
        }

        /// <summary>
        /// 最後に発生したエラー
        /// </summary>
        public VSMResult LastError => VIS_VSM_WIVSMSequenceManager_lastError(this.cppObjPtr);

        /// <summary>
        /// 最後の読み込みでエディションの制限が働いたかどうか(トラックを削除した等)。
        /// </summary>
        public YVSResult LastYVSResult => VIS_VSM_WIVSMSequenceManager_lastYVSResult(this.cppObjPtr);

        /// <summary>
        /// インストールされているエディション (App.Yvs の元)。
        /// </summary>
        public YVS Yvs => VIS_VSM_WIVSMSequenceManager_yvs(this.cppObjPtr);

        /// <summary>
        /// 新しいシーケンスを作る。失敗したら null。
        /// </summary>
        public WIVSMSequence CreateSequence(VSMSequenceData data)
        {
            // On a null result, LastError reports the error recorded by the native manager.
            return ToSequence(VIS_VSM_WIVSMSequenceManager_createSequence(this.cppObjPtr, ref data));
        }

        /// <summary>
        /// vpr(展開済みの sequence.json)または vsqx を開く。失敗したら null。
        /// </summary>
        public WIVSMSequence OpenSequence(string path, string key, VSMSequenceData data)
        {
            // path and key are marshaled as UTF-16 (LPWStr). A null string is passed as a null
            // pointer.
            return ToSequence(VIS_VSM_WIVSMSequenceManager_openSequence(this.cppObjPtr, path, key, ref data));
        }

        /// <summary>
        /// 旧形式の ppsf を開く。
        /// </summary>
        public WIVSMSequence OpenSequenceFromPpsfV2(string path, VSMSequenceData data)
        {
            return ToSequence(VIS_VSM_WIVSMSequenceManager_openSequenceFromPpsfV2(this.cppObjPtr, path, ref data));
        }

        /// <summary>
        /// zip 形式の ppsf を展開した ppsf.json を開く。
        /// </summary>
        public WIVSMSequence OpenSequenceFromPpsfV3(string path, VSMSequenceData data)
        {
            return ToSequence(VIS_VSM_WIVSMSequenceManager_openSequenceFromPpsfV3(this.cppObjPtr, path, ref data));
        }

        /// <summary>
        /// SMF(MIDI ファイル)を開く。codePage は歌詞などの文字コード。
        /// </summary>
        public WIVSMSequence OpenLegacySequence(string path, VSMSequenceData data, uint codePage, bool isImport, bool preferMidiAiTrack)
        {
            // codePage is passed through unchanged and decides how the text in the file is
            // decoded.
            return ToSequence(VIS_VSM_WIVSMSequenceManager_openLegacySequence(this.cppObjPtr, path, ref data, codePage, isImport, preferMidiAiTrack));
        }

        /// <summary>
        /// シーケンスの複製を作る(オートセーブ用)。複製は呼び出し側が Close する。
        /// </summary>
        public WIVSMSequence DuplicateSequence(WIVSMSequence sequence, VSMSequenceData data)
        {
            // A null sequence gives null without a native call, so a null result does not always
            // mean that LastError changed.
            if (sequence == null)
            {
                return null;
            }
            return ToSequence(VIS_VSM_WIVSMSequenceManager_duplicateSequence(this.cppObjPtr, (IntPtr)sequence, ref data));
        }

        /// <summary>
        /// シーケンス用のクリップボードを作る。失敗したら null。
        /// </summary>
        public WIVSMClipboard CreateClipboard(WIVSMSequence sequence)
        {
            if (sequence == null)
            {
                return null;
            }
            IntPtr ptr = VIS_VSM_WIVSMSequenceManager_createClipboard(this.cppObjPtr, (IntPtr)sequence);
            // A zero pointer from native becomes null rather than a wrapper around IntPtr.Zero.
            return (ptr != IntPtr.Zero) ? new WIVSMClipboard(ptr) : null;
        }

        /// <summary>
        /// レンダリングキャッシュを全て捨てる。
        /// </summary>
        public void ClearCache()
        {
            VIS_VSM_WIVSMSequenceManager_clearCache(this.cppObjPtr);
        }

        /// <summary>
        /// レンダリングキャッシュのうち使われていないものを捨てる。
        /// </summary>
        public void ShrinkCache()
        {
            VIS_VSM_WIVSMSequenceManager_shrinkCache(this.cppObjPtr);
        }

        /// <summary>
        /// レンダリングキャッシュの容量 [byte] を設定する (0 はキャッシュしない)。
        /// </summary>
        public void SetCacheCapacity(ulong capacity)
        {
            VIS_VSM_WIVSMSequenceManager_setCacheCapacity(this.cppObjPtr, capacity);
        }

        public void Dispose()
        {
            // A second Dispose returns here. This class has no finalizer, so the native manager is
            // destroyed only through Dispose.
            if (this.cppObjPtr == IntPtr.Zero)
            {
                return;
            }
            // A wrapper that does not own the native object only forgets its pointer. The owner
            // destroys the object.
            if (this.isCreateUnmanagedObj)
            {
                // The wrapper leaves WVSMModuleIF while its pointer is still valid, and only then
                // is the native object destroyed.
                WVSMModuleIF.RemoveManager(this);
                VIS_VSM_WIVSMSequenceManager_destroy(this.cppObjPtr);
                // Both the flag and the pointer are cleared, so a repeated Dispose never destroys
                // twice.
                this.isCreateUnmanagedObj = false;
            }
            this.cppObjPtr = IntPtr.Zero;
        }

        /// <summary>
        /// 作られたシーケンスはこのラッパーが持ち、Close で破棄する。
        /// </summary>
        private static WIVSMSequence ToSequence(IntPtr ptr)
        {
            // Sequences made here are wrapped with true. Sequences from update notifications are
            // wrapped with false.
            return (ptr != IntPtr.Zero) ? new WIVSMSequence(ptr, true) : null;
        }
    }
}
