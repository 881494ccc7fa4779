/*
 * Wraps a native clipboard paste object that describes one track, keeping only its address and
 * forwarding every read to a Cdecl export of the "vsm" library with that address as the first
 * argument. The track's MIDI parts, audio parts, track volumes and panpots are each exposed as a
 * pair: a count property and an index getter, so a caller reads the count and then asks for
 * indices 0 through count minus one. Each element getter wraps the returned address in a new
 * managed wrapper, and equality and hashing are based on the held address alone. This class never
 * frees the native object; it only holds the address.
 */
namespace Ralleria.VOCALOID.VSM
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// トラック単位の貼り付け情報
    /// </summary>
    public class WIVSMClipboardTrackOrderPasteObject
    {
        /// <summary> メソッド実行結果を取得 </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMResult VIS_VSM_WIVSMClipboardTrackOrderPasteObject_lastError(System.IntPtr cppobjptr);

        /// <summary> トラック形式</summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMTrackType VIS_VSM_WIVSMClipboardTrackOrderPasteObject_trackType(System.IntPtr cppobjptr);

        /// <summary> ソング音符リストの要素数</summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboardTrackOrderPasteObject_numMidiPart(System.IntPtr cppobjptr);

        /// <summary> ソング音符リストの要素をインデックスから取得</summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern System.IntPtr VIS_VSM_WIVSMClipboardTrackOrderPasteObject_midiPart(System.IntPtr cppobjptr, nuint size_t_index);

        /// <summary> オーディオパート一覧</summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboardTrackOrderPasteObject_numAudioPart(System.IntPtr cppobjptr);

        /// <summary>オーディオパートをインデックスから取得</summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern System.IntPtr VIS_VSM_WIVSMClipboardTrackOrderPasteObject_audioPart(System.IntPtr cppobjptr, nuint size_t_index);

        /// <summary>トラックボリュームリストの要素数</summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboardTrackOrderPasteObject_numTrackVolume(System.IntPtr cppobjptr);

        /// <summary>トラックボリュームをインデックスから取得</summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern System.IntPtr VIS_VSM_WIVSMClipboardTrackOrderPasteObject_trackVolume(System.IntPtr cppobjptr, nuint size_t_index);

        /// <summary>パンポットリストの要素数</summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMClipboardTrackOrderPasteObject_numPanpot(System.IntPtr cppobjptr);

        /// <summary>パンポットをインデックスから取得</summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern System.IntPtr VIS_VSM_WIVSMClipboardTrackOrderPasteObject_panpot(System.IntPtr cppobjptr, nuint size_t_index);

        /// <summary>比較関数のオーバーライド</summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The 'as' cast yields null for any object that is not this type or a subclass, so
            // unrelated types compare unequal instead of throwing.
            WIVSMClipboardTrackOrderPasteObject other = obj as WIVSMClipboardTrackOrderPasteObject;
            if (other == null)
            {
                return false;
            }

            // Equality is identity of the native instance: two wrappers created separately around
            // the same address are equal, even though they are different managed objects.
            return this.CppObjPtr == other.CppObjPtr;
        }

        /// <summary>識別用のハッシュ値を取得</summary>
        public override int GetHashCode()
        {
            // In the default unchecked context the cast keeps only the low 32 bits of the address,
            // so on a 64-bit process 0x1_0000_0010 and 0x10 both hash to 16; equal objects still
            // always share a hash because they share the whole address.
            return (int)this.CppObjPtr.ToInt64();
        }

        /// <summary>実体のインスタンスのアドレス</summary>
        protected System.IntPtr CppObjPtr { get; set; } = System.IntPtr.Zero;

        /// <summary>コンストラクタ</summary>
        internal WIVSMClipboardTrackOrderPasteObject(System.IntPtr pClipboardTrackOrderPasteObject)
        {
            // The constructor is internal, so instances come only from this assembly, and a zero
            // address is rejected at once rather than being passed to the native calls later.
            if (pClipboardTrackOrderPasteObject == System.IntPtr.Zero)
            {
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            }

            this.CppObjPtr = pClipboardTrackOrderPasteObject;
        }

        /// <summary> メソッド実行結果を取得 </summary>
        public VSMResult LastError
        {
            get
            {
                // Every read calls into the native side, so the value reflects the native object's
                // state when the property is read and is never cached here.
                return VIS_VSM_WIVSMClipboardTrackOrderPasteObject_lastError(this.CppObjPtr);
            }
        }

        /// <summary> トラック形式</summary>
        public VSMTrackType TrackType
        {
            get
            {
                // The value is read from the native side on each access rather than stored in this
                // wrapper.
                return VIS_VSM_WIVSMClipboardTrackOrderPasteObject_trackType(this.CppObjPtr);
            }
        }

        /// <summary> ソング音符リストの要素数</summary>
        public ulong NumMidiPart
        {
            get
            {
                // The native count is a size_t, marshalled as nuint, whose width follows the
                // process bitness.
                nuint result = VIS_VSM_WIVSMClipboardTrackOrderPasteObject_numMidiPart(this.CppObjPtr);
                // Both branches give the same number widened to ulong; on a 32-bit process the
                // 32-bit value is zero-extended, so a count of 3 becomes 3UL either way.
                return System.UIntPtr.Size != 4 ? result.ToUInt64() : result.ToUInt32();
            }
        }

        /// <summary>オーディオパートの要素数</summary>
        public ulong NumAudioPart
        {
            get
            {
                nuint result = VIS_VSM_WIVSMClipboardTrackOrderPasteObject_numAudioPart(this.CppObjPtr);
                return System.UIntPtr.Size != 4 ? result.ToUInt64() : result.ToUInt32();
            }
        }

        /// <summary>トラックボリュームの要素数</summary>
        public ulong NumTrackVolume
        {
            get
            {
                nuint result = VIS_VSM_WIVSMClipboardTrackOrderPasteObject_numTrackVolume(this.CppObjPtr);
                return System.UIntPtr.Size != 4 ? result.ToUInt64() : result.ToUInt32();
            }
        }

        /// <summary>パンポットリストの要素数</summary>
        public ulong NumPanpot
        {
            get
            {
                nuint result = VIS_VSM_WIVSMClipboardTrackOrderPasteObject_numPanpot(this.CppObjPtr);
                return System.UIntPtr.Size != 4 ? result.ToUInt64() : result.ToUInt32();
            }
        }

        /// <summary>ソング音符リストの要素をインデックスから取得</summary>
        public WIVSMMidiPart GetMidiPart(ulong index)
        {
            // The ulong index is narrowed to nuint; on a 32-bit process, in the default unchecked
            // context, bits above 32 are dropped, so 4294967296 reaches the native side as 0.
            System.IntPtr p = VIS_VSM_WIVSMClipboardTrackOrderPasteObject_midiPart(this.CppObjPtr, (nuint)index);
            // A zero address from the native side becomes null rather than an exception, so
            // callers must check for null; any other address gets a fresh wrapper on every call,
            // and repeated calls for the same index compare equal through Equals.
            return p == System.IntPtr.Zero ? null : new WIVSMMidiPart(p);
        }

        /// <summary>オーディオパートをインデックスから取得</summary>
        public WIVSMAudioPart GetAudioPart(ulong index)
        {
            // Same narrowing and null handling as for MIDI parts; valid indices run from 0 to
            // NumAudioPart minus one.
            System.IntPtr p = VIS_VSM_WIVSMClipboardTrackOrderPasteObject_audioPart(this.CppObjPtr, (nuint)index);
            return p == System.IntPtr.Zero ? null : new WIVSMAudioPart(p);
        }

        /// <summary>トラックボリュームをインデックスから取得</summary>
        public WIVSMTrackVolume GetTrackVolume(ulong index)
        {
            // Same narrowing and null handling; valid indices run from 0 to NumTrackVolume minus
            // one.
            System.IntPtr p = VIS_VSM_WIVSMClipboardTrackOrderPasteObject_trackVolume(this.CppObjPtr, (nuint)index);
            return p == System.IntPtr.Zero ? null : new WIVSMTrackVolume(p);
        }

        /// <summary>パンポットをインデックスから取得</summary>
        public WIVSMPanpot GetPanpot(ulong index)
        {
            // Same narrowing and null handling; valid indices run from 0 to NumPanpot minus one.
            System.IntPtr p = VIS_VSM_WIVSMClipboardTrackOrderPasteObject_panpot(this.CppObjPtr, (nuint)index);
            return p == System.IntPtr.Zero ? null : new WIVSMPanpot(p);
        }
    }
}
