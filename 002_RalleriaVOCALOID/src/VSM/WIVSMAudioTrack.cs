/*
 * Wraps audio parts and audio tracks that live in the native "vsm" library. Each wrapper keeps
 * only a pointer and forwards every property and method to a Cdecl entry point. Navigation getters
 * such as Parent, Next, Prev, GetPart and EffectManager turn a returned pointer into a new
 * wrapper, or into null when the pointer is zero. String getters turn a zero pointer into an empty
 * string. Track methods hand parts back to native code through the explicit IntPtr conversion, and
 * DividePart combines DuplicatePart and SetRegion to split one part into two adjacent playback
 * regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{

    /// <summary>
    /// Each instance holds the native pointer given to its base constructor. Next and Prev let a
    /// caller walk to neighbouring parts without going through the track's index.
    /// </summary>
    public class WIVSMAudioPart : WIVSMPart
    {
        /// <summary>
        /// Every native entry point takes the part's pointer as its first argument; the navigation
        /// entry points return another native pointer, which is zero when there is nothing to
        /// return.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_parent(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_next(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_prev(IntPtr cppobjptr);

        /// <summary>
        /// The native side fills the region through the out parameter instead of returning it.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMAudioPart_region(IntPtr cppobjptr, out VSMAudioPartRegion region);

        /// <summary>
        /// The one-byte return marshalling reads the native result as a single-byte boolean, so any
        /// nonzero byte counts as success.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioPart_setRegion(IntPtr cppobjptr, [In] ref VSMAudioPartRegion region);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_originalWaveFileName(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_originalWaveFilePath(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_waveFilePath(IntPtr cppobjptr);

        /// <summary>
        /// Strings are sent as UTF-16 wide strings, which matches the PtrToStringUni reads used by
        /// the getters.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioPart_setOriginalWaveFile(IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string path, [In][MarshalAs(UnmanagedType.LPWStr)] string originalName);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioPart_setWaveFile(IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string path);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_effectManager(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioPart_aiVoiceBankID(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioPart_setAiVoiceBankID(IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string compID);


        /// <summary>
        /// A null wrapper maps to IntPtr.Zero, so passing null to a native call sends a zero
        /// pointer instead of throwing.
        /// </summary>
        public static explicit operator IntPtr(WIVSMAudioPart obj)
        {
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        /// <summary>
        /// Because this constructor is internal, only this assembly can wrap a raw pointer; outside
        /// code receives parts through GetPart, InsertPart, Next, Prev and similar calls.
        /// </summary>
        internal WIVSMAudioPart(IntPtr pPart) : base(pPart) { }

        /// <summary>
        /// WIVSMAudioPartを複製するコンストラクタ
        /// </summary>
        /// <param name="part">複製するWIVSMAudioPart</param>
        public WIVSMAudioPart(WIVSMPart part) : base(part) { }


        /// <summary>
        /// 親のWIVSMAudioTrack
        /// </summary>
        public WIVSMAudioTrack Parent
        {
            get
            {
                // Each read asks native code again and builds a fresh wrapper, so two reads give
                // two distinct objects for the same track. Compare them through the IntPtr
                // conversion, not by reference.
                IntPtr p = VIS_VSM_WIVSMAudioPart_parent(CppObjPtr);
                return (p != IntPtr.Zero) ? new WIVSMAudioTrack(p) : null;
            }
        }

        /// <summary>
        /// 次隣のWIVSMAudioPart
        /// </summary>
        public WIVSMAudioPart Next
        {
            get
            {
                // A zero pointer becomes null, which is how a walk along Next comes to a stop.
                IntPtr ptr = VIS_VSM_WIVSMAudioPart_next(CppObjPtr);
                return (ptr != IntPtr.Zero) ? new WIVSMAudioPart(ptr) : null;
            }
        }

        /// <summary>
        /// 前隣のWIVSMAudioPart
        /// </summary>
        public WIVSMAudioPart Prev
        {
            get
            {
                IntPtr ptr = VIS_VSM_WIVSMAudioPart_prev(CppObjPtr);
                return (ptr != IntPtr.Zero) ? new WIVSMAudioPart(ptr) : null;
            }
        }


        /// <summary>
        /// このパートにおける波形ファイルの再生領域
        /// </summary>
        public VSMAudioPartRegion Region
        {
            get
            {
                // Each read fetches the region from native code, so edits to the returned value
                // reach the part only after it is assigned back or passed to SetRegion.
                VIS_VSM_WIVSMAudioPart_region(CppObjPtr, out VSMAudioPartRegion region);
                return region;
            }

            set
            {
                // SetRegion returns the native result, but this setter turns a rejected region
                // into an ApplicationException.
                if (!VIS_VSM_WIVSMAudioPart_setRegion(CppObjPtr, ref value))
                {
                    throw new ApplicationException("AudioPartの再生区間設定に失敗した");
                }
            }
        }

        public string AiVoiceBankID
        {
            get
            {
                // Marshal.PtrToStringUni returns null for a zero pointer, and the coalesce turns
                // that into an empty string, so this getter and the three file-name getters never
                // return null.
                return Marshal.PtrToStringUni(VIS_VSM_WIVSMAudioPart_aiVoiceBankID(CppObjPtr)) ?? string.Empty;
            }
            set
            {
                // The setter does not surface the native success flag. SetAiVoiceBankID returns
                // that flag, and it answers false for null without calling native code.
                VIS_VSM_WIVSMAudioPart_setAiVoiceBankID(CppObjPtr, value);
            }
        }

        /// <summary>
        /// オーディオエフェクトのマネージャを返します。
        /// </summary>
        public WIVSMEffectManager EffectManager
        {
            get
            {
                // Each read wraps the current native manager anew. A null result means no manager,
                // and GetWaveEditEffect treats that as having no effects.
                var p = VIS_VSM_WIVSMAudioPart_effectManager(this.CppObjPtr);
                return (p != IntPtr.Zero) ? new WIVSMEffectManager(p) : null;
            }
        }

        /// <summary>
        /// 波形ファイルの再生領域を設定します。
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        public bool SetRegion(VSMAudioPartRegion region)
        {
            // Returning the native result directly lets DividePart stop on a rejected region
            // without handling an exception.
            return VIS_VSM_WIVSMAudioPart_setRegion(CppObjPtr, ref region);
        }

        /// <summary>
        /// 元ファイル名を返します。
        /// </summary>
        /// <returns></returns>
        public string GetOriginalWaveFileName()
        {
            return Marshal.PtrToStringUni(VIS_VSM_WIVSMAudioPart_originalWaveFileName(CppObjPtr)) ?? string.Empty;
        }

        /// <summary>
        /// フルパス付きの元ファイル名を返します。
        /// </summary>
        /// <returns></returns>
        public string GetOriginalWaveFilePath()
        {
            return Marshal.PtrToStringUni(VIS_VSM_WIVSMAudioPart_originalWaveFilePath(CppObjPtr)) ?? string.Empty;
        }

        /// <summary>
        /// 一時ファイルのフルパス付きの名前を返します。
        /// </summary>
        /// <returns></returns>
        public string GetWaveFilePath()
        {
            return Marshal.PtrToStringUni(VIS_VSM_WIVSMAudioPart_waveFilePath(CppObjPtr)) ?? string.Empty;
        }

        /// <summary>
        /// 波形ファイルを指定された情報に置き換えます
        /// </summary>
        /// <param name="path"></param>
        /// <param name="originalName"></param>
        /// <returns></returns>
        public bool SetOriginalWaveFile(string path, string originalName = "")
        {
            // A null path is refused with false, so native code never receives a null string for
            // it; originalName defaults to an empty string.
            if (path == null)
                return false;

            return VIS_VSM_WIVSMAudioPart_setOriginalWaveFile(CppObjPtr, path, originalName);
        }

        /// <summary>
        /// ファイルを指定された情報に置き換えます
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool SetWaveFile(string path)
        {
            // As with SetOriginalWaveFile, a null path returns false without any native call.
            if (path == null)
                return false;

            return VIS_VSM_WIVSMAudioPart_setWaveFile(CppObjPtr, path);
        }

        public bool SetAiVoiceBankID(string compID)
        {
            if (compID == null)
                return false;

            return VIS_VSM_WIVSMAudioPart_setAiVoiceBankID(CppObjPtr, compID);
        }

        public override VSMAbsTick AbsEndTick
        {
            get
            {
                // The end tick is derived, not stored: a part that begins at tick 480 and lasts
                // 960 ticks ends at 1440. DividePart uses this value to measure how far the split
                // point lies before the end.
                return AbsBeginTick + DurationTick;
            }
        }

        /// <summary>
        /// WaveEditで未使用のエフェクトを取得します。
        /// </summary>
        /// <param name="guid">取得対象のエフェクトID</param>
        /// <returns>取得したエフェクト</returns>
        public WIVSMAudioEffect GetWaveEditEffect(string guid)
        {
            // The manager is read once into a local, so the loop uses one wrapper instead of
            // querying native code on every pass.
            WIVSMEffectManager effectManager = EffectManager;
            if (effectManager == null)
            {
                return null;
            }

            // The count is read once before the loop, and indices run from 0 to count minus one; a
            // count of zero returns null at once.
            ulong nAudioEffect = effectManager.NumAudioEffect;
            for (ulong b = 0; b < nAudioEffect; ++b)
            {
                var audioP = effectManager.GetAudioEffect(b);
                // Slots that yield null are skipped. The first effect whose Id equals guid is
                // returned, and later matches are never examined.
                if (audioP != null && audioP.Id == guid)
                {
                    return audioP;
                }
            }
            return null;
        }
    }


    /// <summary>
    /// Adds part access and editing to the track base class. Every method here that takes a part
    /// checks it for null first and answers false or null without calling native code.
    /// </summary>
    public class WIVSMAudioTrack : WIVSMTrack
    {
        /// <summary>
        /// The index is passed as a pointer-sized unsigned value to match the native size_t
        /// parameter.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioTrack_part(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioTrack_hasPart(IntPtr cppobjptr, IntPtr part);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioTrack_insertPart(IntPtr cppobjptr, int absPosition,
            [In][MarshalAs(UnmanagedType.LPWStr)] string name);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioTrack_duplicatePart(IntPtr cppobjptr, int tick,
            IntPtr pWIVSMAudioPart);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioTrack_removePart(IntPtr cppobjptr, IntPtr pWIVSMAudioPart);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMAudioTrack_movePart(IntPtr cppobjptr, int absPosition,
            IntPtr toTrack, IntPtr pWIVSMAudioPart);

        /// <summary>
        /// Lets a track be passed as a native argument, as MovePart does for the destination; a
        /// null track becomes a zero pointer.
        /// </summary>
        public static explicit operator IntPtr(WIVSMAudioTrack obj)
        {
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        internal WIVSMAudioTrack(IntPtr pTrack) : base(pTrack) { }

        /// <summary>
        /// WIVSMAudioTrackを複製するコンストラクタ
        /// </summary>
        /// <param name="track">複製するWIVSMAudioTrack</param>
        public WIVSMAudioTrack(WIVSMTrack track) : base(track) { }


        /// <summary>
        /// indexで指定されたパートを取得します
        /// </summary>
        /// <param name="index">パートのからなるインデックス</param>
        /// <returns></returns>
        public WIVSMAudioPart GetPart(ulong index)
        {
            // A zero pointer from native code becomes null, and AudioPartsEnumerator skips such
            // results.
            IntPtr ptr = VIS_VSM_WIVSMAudioTrack_part(CppObjPtr, (UIntPtr)index);
            return (ptr != IntPtr.Zero) ? new WIVSMAudioPart(ptr) : null;
        }

        /// <summary>
        /// パートが属しているかどうか
        /// </summary>
        /// <param name="audioPart">オーディオパート</param>
        /// <returns></returns>
        public bool HasPart(WIVSMAudioPart audioPart)
        {
            if (audioPart == null)
                return false;

            return VIS_VSM_WIVSMAudioTrack_hasPart(CppObjPtr, (IntPtr)audioPart);
        }

        /// <summary>
        /// 指定した位置から下をシフトしつつ、パートを挿入します。
        /// 挿入に失敗した場合はNULLを返します。
        /// </summary>
        /// <param name="absPosTick">挿入開始位置のAbsPos</param>
        /// <param name="name">パート名</param>
        /// <returns></returns>
        public WIVSMAudioPart InsertPart(VSMAbsTick absPosTick, string name)
        {
            if (name == null)
                return null;

            // The tick value is narrowed to int because the native entry point takes an int
            // position. DuplicatePart and MovePart use the same conversion.
            IntPtr pPart = VIS_VSM_WIVSMAudioTrack_insertPart(CppObjPtr, (int)absPosTick.Value, name);
            return (pPart != IntPtr.Zero) ? new WIVSMAudioPart(pPart) : null;
        }

        /// <summary>
        /// 指定した位置から下をシフトしつつ、パートを挿入します。
        /// 挿入に失敗した場合はNULLを返します。
        /// </summary>
        /// <param name="absPosTick">挿入開始位置のAbsPos</param>
        /// <param name="audioPart">複製するパート</param>
        /// <returns></returns>
        public WIVSMAudioPart DuplicatePart(VSMAbsTick absPosTick, WIVSMAudioPart audioPart)
        {
            if (audioPart == null)
                return null;

            // The copy is placed at absPosTick on this track. DividePart passes the source part's
            // own start, so the copy begins where the original does.
            IntPtr pPart = VIS_VSM_WIVSMAudioTrack_duplicatePart(CppObjPtr, (int)absPosTick.Value, (IntPtr)audioPart);
            return (pPart != IntPtr.Zero) ? new WIVSMAudioPart(pPart) : null;
        }

        /// <summary>
        /// パートを削除します。
        /// 指定された位置にパートが存在しなかった場合は、falseを返しますが、不正な状態にはなりません。
        /// </summary>
        /// <param name="audioPart">削除するパート</param>
        /// <returns></returns>
        public bool RemovePart(WIVSMAudioPart audioPart)
        {
            if (audioPart == null)
                return false;

            return VIS_VSM_WIVSMAudioTrack_removePart(CppObjPtr, (IntPtr)audioPart);
        }

        /// <summary>
        /// パートの位置情報を変更する
        /// </summary>
        /// <param name="absPosTick">パートの移動後位置</param>
        /// <param name="toAudioTrack">移動後のオーディオトラック</param>
        /// <param name="audioPart">移動するパート</param>
        public bool MovePart(VSMAbsTick absPosTick, WIVSMAudioTrack toAudioTrack, WIVSMAudioPart audioPart)
        {
            // This track is passed as the source and toAudioTrack as the destination. If either
            // the target or the part is null, the method returns false without a native call.
            if (toAudioTrack == null || audioPart == null)
                return false;

            return VIS_VSM_WIVSMAudioTrack_movePart(CppObjPtr, (int)absPosTick.Value, (IntPtr)toAudioTrack, (IntPtr)audioPart);
        }


        /// <summary>
        /// このトラックに含まれるWIVSMAudioPartのリストを渡します
        /// </summary>
        public List<WIVSMAudioPart> AudioParts
        {
            get
            {
                // Copies the enumerator's output into a new list, giving a snapshot that later
                // insertions or removals do not change.
                return AudioPartsEnumerator.ToList();
            }
        }

        /// <summary>
        /// このトラックに含まれるWIVSMAudioPartのリストを渡します
        /// </summary>
        public IEnumerable<WIVSMAudioPart> AudioPartsEnumerator
        {
            get
            {
                // NumParts is re-read every time the loop condition runs, and parts are fetched
                // lazily as the caller advances. Editing the track during enumeration therefore
                // changes which parts are visited.
                for (ulong i = 0; i < NumParts; ++i)
                {
                    WIVSMAudioPart audioPart = GetPart(i);
                    // Null results are dropped, so a part's position in this sequence can differ
                    // from the index passed to GetPart.
                    if (audioPart != null)
                        yield return audioPart;
                }
            }
        }

        /// <summary>
        /// 最初の選択状態の音声パートを渡します
        /// </summary>
        public WIVSMAudioPart FirstSelectedPart
        {
            get
            {
                // Stops at the first selected part in index order. Returns null when no part is
                // selected or the track has no parts.
                return AudioPartsEnumerator.Where(part => part.IsSelected).FirstOrDefault();
            }
        }

        /// <summary>
        /// 音声パートを分割
        /// </summary>
        /// <param name="divideTick">分割位置</param>
        /// <param name="audioPart">分割するパート</param>
        /// <returns>後半のパート（失敗時はnull）</returns>
        public WIVSMAudioPart DividePart(VSMAbsTick divideTick, WIVSMAudioPart audioPart)
        {
            if (audioPart == null)
                return null;

            // The copy is inserted at the original part's start, and it becomes the later half
            // once its region is trimmed.
            WIVSMAudioPart pInsertPart = DuplicatePart(audioPart.AbsPosTick, audioPart);
            if (pInsertPart == null)
                return null;

            VSMAudioPartRegion region = audioPart.Region;
            // The first half keeps its region start and loses as many ticks from its region end as
            // lie between the split point and the part's end. Example: a part at tick 1000 with
            // duration 2000 ends at 3000. With region 0 to 2000 and a split at 1800, 3000 - 1800 =
            // 1200, so the new region end is 2000 - 1200 = 800.
            VSMAudioPartRegion partRegion = new VSMAudioPartRegion(region.TickBegin,
                (int)(region.TickEnd - (audioPart.AbsEndTick.Value - divideTick.Value)));

            // The first half must be trimmed before the second half's start is read from it below.
            // If native code rejects this region, the method returns null.
            if (!audioPart.SetRegion(partRegion)) //Region書き換え
            {
                return null;
            }

            // The start is read back from the part instead of taken from partRegion, so the second
            // half begins exactly at the first half's stored end. In the example it runs from 800
            // to the original end, 2000.
            partRegion.TickBegin = audioPart.Region.TickEnd;
            partRegion.TickEnd = region.TickEnd;

            // If native code rejects the second half's region, the method also returns null.
            if (!pInsertPart.SetRegion(partRegion))
            {
                return null;
            }

            // The returned part is the later half, and the part passed in now holds the earlier
            // half.
            return pInsertPart;
        }
    }
}
