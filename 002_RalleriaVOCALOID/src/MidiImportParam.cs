using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// MIDI読み込みアクション呼び出し時に用いるパラメータ
    /// </summary>
    public class MidiImportParam
    {
        /// <summary>
        /// 読み込むデータの形式を表す<see cref="MidiImportTrackType"/>
        /// </summary>
        public MidiImportTrackType TrackType { get; set; }

        /// <summary>
        /// 追加するトラック
        /// </summary>
        public WIVSMTrack Track { get; set; }

        /// <summary>
        /// 読み込み位置のAbsTick
        /// </summary>
        public VSMAbsTick AbsTick { get; set; }

        /// <summary>
        /// テンポと拍子も読み込むかどうか
        /// </summary>
        public bool NeedsImportTempoAndTimeSig { get; set; }

        /// <summary>
        /// 読み込みに用いる文字コード
        /// </summary>
        public CodePage CodePage { get; set; }
    }
}
