/*
 * Wraps a native track volume entry for navigation: from one entry it reaches the owning track and
 * the neighbouring entries. Each of these is returned as a fresh wrapper, or as null when the
 * native side returns zero. The pointer is passed to the WIVSMVolume base, whose CppObjPtr drives
 * equality and hashing. As a result, wrappers made by separate Next or Prev reads compare equal
 * when they point to the same native entry.
 */
using System;
using System.Runtime.InteropServices;
namespace Ralleria.VOCALOID.VSM {
    public class WIVSMTrackVolume : WIVSMVolume {
        /// <summary>
        /// Cdecl imports from vsm; the DLL is looked up in directories added to the process search
        /// path.
        /// </summary>
        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrackVolume_parent(IntPtr cppobjptr);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrackVolume_next(IntPtr cppobjptr);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMTrackVolume_prev(IntPtr cppobjptr);

        // キャスト演算子
        public static explicit operator IntPtr(WIVSMTrackVolume obj) {
            // A null wrapper converts to IntPtr.Zero instead of throwing.
            if(obj != null) {
                return obj.CppObjPtr;
            } else {
                return IntPtr.Zero;
            }
        }

        // 比較演算子
        public override bool Equals(Object obj) {
            if(obj == null) {
                return false;
            }

            WIVSMTrackVolume other = obj as WIVSMTrackVolume;
            if(other == null) {
                return false;
            }

            // Only another WIVSMTrackVolume holding the same native pointer is equal.
            return CppObjPtr == other.CppObjPtr;
        }

        public override int GetHashCode() {
            // Truncated to 32 bits on 64-bit processes; this stays consistent with Equals because
            // equal pointers hash alike.
            return (int)CppObjPtr.ToInt64();
        }

        // コンストラクタ
        internal WIVSMTrackVolume(IntPtr pTrackVolume)
            :base(pTrackVolume)
        {
        }

        // プロパティ

        // 親トラックへの参照を得ます。
        public WIVSMTrack Parent {
            get {
                IntPtr ret = VIS_VSM_WIVSMTrackVolume_parent(CppObjPtr);
                // A zero pointer from the native side becomes null rather than an empty
                // WIVSMTrack.
                if(ret != IntPtr.Zero) {
                    return new WIVSMTrack(ret);
                } else {
                    return null;
                }
            }
        }

        // トラック上のボリュームトランジション列
        public WIVSMTrackVolume Next {
            get {
                IntPtr ret = VIS_VSM_WIVSMTrackVolume_next(CppObjPtr);
                // A zero pointer from the native side becomes null, which ends a loop that walks
                // Next.
                if(ret != IntPtr.Zero) {
                    return new WIVSMTrackVolume(ret);
                } else {
                    return null;
                }
            }
        }

        // トラック上のボリュームトランジション列
        public WIVSMTrackVolume Prev {
            get {
                IntPtr ret = VIS_VSM_WIVSMTrackVolume_prev(CppObjPtr);
                // Mirrors Next in the other direction, with null returned for a zero pointer.
                if(ret != IntPtr.Zero) {
                    return new WIVSMTrackVolume(ret);
                } else {
                    return null;
                }
            }
        }
    }
}
