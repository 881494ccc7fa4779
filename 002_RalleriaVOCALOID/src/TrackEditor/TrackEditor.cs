/*
 * Plain data carriers for the track editor. They cover settings for adding several tracks at once,
 * with a default name chosen from the track type; a track and tick pair for splitting a part line;
 * and time signatures kept in an unsorted-by-key list. They also hold drag state for those time
 * signatures, an editable copy of one time signature, and the starting breakpoints of an
 * automation with its lane height. TimeSigList is filled from VSM time signatures and sorted by
 * bar number once, when it is built. After that it keeps its order, and it can hand back the VSM
 * objects it wraps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
	/// マルチトラック追加のための設定項目を記録する構造体
	/// </summary>
	public class MultiTrackAdditionParam
    {
        /// <summary>
        /// トラックタイプ
        /// </summary>
        public VSMTrackType TrackType { get; set; }
        /// <summary>
        /// トラック数
        /// </summary>
        public ulong TrackCount { get; set; }
        /// <summary>
        /// パートの長さ(Tick)
        /// </summary>
        public ulong PartDuration { get; set; }
        /// <summary>
        /// 追加の歌声
        /// </summary>
        public VoiceBank VoiceBank { get; set; }
        /// <summary>
        /// トラック名
        /// </summary>
        public string TrackName { get; set; } = string.Empty;

        /// <summary>
        /// トラックタイプに基づきトラック名が未設定の場合は適切な初期値にする
        /// </summary>
        /// <returns>モデル整合性に問題なければtrue</returns>
        public bool NormalizeTrackName()
        {
            // A name that is already set is kept and reported as valid without looking at
            // TrackType, so a named track of any type returns true.
            if (!string.IsNullOrEmpty(TrackName)) return true;

            // Each known type gets the matching default name from Track, for example an empty name
            // on an Audio track becomes Track.defaultAudioTrackName.
            switch (TrackType)
            {
                case VSMTrackType.MidiAi:
                    TrackName = Track.defaultMidiAiTrackName;
                    break;
                case VSMTrackType.Midi:
                    TrackName = Track.defaultMidiTrackName;
                    break;
                case VSMTrackType.Audio:
                    TrackName = Track.defaultAudioTrackName;
                    break;
                // Any other track type leaves TrackName empty and returns false, so the caller can
                // reject the parameters.
                default:
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// パート線を分割するための引数
    /// </summary>
    public struct DividePartLineArgs
    {
        /// <summary>分割を適用するトラック</summary>
        public WIVSMTrack Track { get; set; }

        /// <summary>分割位置</summary>
        public VSMAbsTick AbsPosTick { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="track">分割を適用するトラック</param>
        /// <param name="absPosTick">分割位置</param>
        public DividePartLineArgs(WIVSMTrack track, VSMAbsTick absPosTick)
        {
            // Both values are stored as given; the struct itself does not check the track or tick.
            Track = track;
            AbsPosTick = absPosTick;
        }
    }

    /// <summary>
    /// 拍子情報構造体
    /// VSMテンポ(拍子他)リストはTick値をキーにするSortedListのため、Tick値以外の値が連続して変更された場合、
    /// 間で順番に入れ替えが発生して情報が狂ってしまうため、ソート不要なList<T>で別途リストを処理する必要がある
    /// </summary>
    public struct TimeSig
    {
        /// <summary>拍位置の小節番号</summary>
        public int PosBar { get; set; }

        /// <summary>Undo処理分岐用のVSM拍子情報</summary>
        public WIVSMTimeSig VSMTimeSig { get; set; }

        /// <summary>コンストラクタ</summary>
        /// <param name="posbar">拍位置の小節番号</param>
        public TimeSig(int posbar, WIVSMTimeSig vsmTimeSig = null)
        {
            // The VSM time signature is optional, and entries built without one are skipped by
            // TimeSigList.VSMTimeSigs.
            PosBar = posbar;
            VSMTimeSig = vsmTimeSig;
        }
    }

    /// <summary>
    /// 拍子IEnumerable<TimeSig>実装クラス
    /// テンポリストクラスと違い、実装内部のリストの仕様による並べ替えが発生すると値が狂ってしまうため、
    /// 単純にList処理して値と順序に影響を与えないようにする。
    /// リストのインデックスアクセサ[index]も用意した。
    /// </summary>
    public class TimeSigList : System.Collections.Generic.IEnumerable<TimeSig>
    {
        /// <summary>リストのインデックスアクセサ</summary>
        /// <param name="index">インデックス</param>
        /// <return>拍子</return>
        public TimeSig this[int index] => timeSigs[index];

        /// <summary>拍子数</summary>
        public int Count => timeSigs.Count;

        /// <summary>
        /// 拍子リスト
        /// </summary>
        readonly List<TimeSig> timeSigs = new List<TimeSig>();

        /// <summary>
        /// Undo行程用のVSM拍子リストを取得
        /// </summary>
        public System.Collections.Generic.IEnumerable<WIVSMTimeSig> VSMTimeSigs
        {
            get
            {
                // Items are yielded lazily in list order, so the sequence reflects the list at the
                // moment it is enumerated.
                foreach (var ts in timeSigs)
                {
                    // Entries without a VSM object are dropped, so this sequence can be shorter
                    // than Count.
                    if (ts.VSMTimeSig != null)
                    {
                        yield return ts.VSMTimeSig;
                    }
                }
            }
        }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public TimeSigList() { }
        /// <summary>
        /// VSM拍子リストを初期値に持つコンストラクタ
        /// </summary>
        /// <param name="vsmTimeSigs">初期値VSM拍子リスト</param>
        public TimeSigList(System.Collections.Generic.IEnumerable<WIVSMTimeSig> vsmTimeSigs)
        {
            // A null source leaves the list empty rather than throwing.
            if (vsmTimeSigs == null) return;

            foreach (var ts in vsmTimeSigs)
            {
                // PosBar is copied into the struct at this point, so a later change to the VSM
                // object's PosBar does not move this entry.
                this.timeSigs.Add(new TimeSig(ts.PosBar, ts));
            }
            if (0 < this.Count)
            {
                // The comparison subtracts bar numbers, for example bars 5 and 2 give 3, which
                // puts bar 2 first. List.Sort is not stable, so two entries on the same bar may
                // end up in either order.
                this.timeSigs.Sort(delegate (TimeSig ts1, TimeSig ts2) { return ts1.PosBar - ts2.PosBar; });
            }
        }

        /// <summary>
        /// IEnumerable<TimeSig>実装
        /// </summary>
        public System.Collections.Generic.IEnumerator<TimeSig> GetEnumerator()
        {
            // Entries come out in stored order with no re-sort, which keeps edits to bar numbers
            // from reordering the list.
            foreach (var ts in this.timeSigs)
            {
                yield return ts;
            }
            yield break;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>全内容を空にする</summary>
        public void Clear()
        {
            // Only the wrapper entries are removed; the VSM time signatures they referred to are
            // left untouched.
            this.timeSigs.Clear();
        }
    }

    /// <summary>
    /// ドラッグ中の拍子情報
    /// </summary>
    public struct DragTimeSigs
    {
        /// <summary>
        /// ドラッグ操作の状態を表す列挙
        /// </summary>
        public DragTimeSigsState State { get; set; }
        /// <summary>
        /// 拍子が発生(複数小節に一つの拍子)している場合の中途変更拍子の最初の拍子の拍位置変化量
        /// </summary>
        public int PosBarDiff { get; set; }
        /// <summary>
        /// ドラッグ中の拍子リスト
        /// </summary>
        public TimeSigList TimeSigs { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="state">ドラッグ操作状態</param>
        public DragTimeSigs(DragTimeSigsState state = DragTimeSigsState.Idle)
        {
            // A default value of this struct leaves TimeSigs null, so drag state needs this
            // constructor to get a usable list.
            State = state;
            PosBarDiff = 0;
            // Each drag state gets its own empty list, so two states never share entries.
            TimeSigs = new TimeSigList();
        }
    }

    /// <summary>
    /// プロパティ設定用拍子クラス
    /// </summary>
    public class EditableTimeSig
    {
        /// <summary>拍位置の小節番号</summary>
        public int PosBar { get; set; }

        /// <summary>拍子の分子</summary>
        public int Numer { get; set; }

        /// <summary>拍子の分母の指数</summary>
        public int Denom { get; set; }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public EditableTimeSig() { }

        /// <summary>
        /// VSMのタイムシグをEditableTimeSigに変換
        /// </summary>
        public EditableTimeSig(WIVSMTimeSig timeSig)
        {
            // A null source leaves PosBar, Numer and Denom at zero.
            if (timeSig != null)
            {
                PosBar = timeSig.PosBar;
                Numer = timeSig.Numer;
                // Denom is copied unchanged from the VSM value, with no conversion between an
                // exponent and a note length.
                Denom = timeSig.Denom;
            }
        }
    }

    /// <summary>
    /// オートメーションの初期形状にオートメのブレークポイントと同じデータ構造を使用
    /// </summary>
    public class AutomationNominees
    {
        /// <summary>
        /// ブレークポイントのリスト
        /// </summary>
        public List<NomineeLaneBreakPoint> Bps { get; private set; }

        /// <summary>
        /// オートメーション対象レーンの高さ
        /// </summary>
        public double TrackHeight { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="bps">初期値ブレークポイントリスト</param>
        /// <param name="height">対象レーンの高さ</param>
        public AutomationNominees(List<NomineeLaneBreakPoint> bps, double height)
        {
            // The list is stored by reference, so later changes the caller makes to it show up in
            // Bps; the private setter means only this constructor assigns it.
            Bps = bps;
            TrackHeight = height;
        }
    }
}
