using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// オーディオインポートで使用するパラメータ
    /// </summary>
    public class AudioImportParam
    {
        /// <summary>
        /// 追加するトラック
        /// </summary>
        public WIVSMTrack Track { get; set; }

        /// <summary>
        /// インポート対象ファイル読み込み位置のAbsTick
        /// </summary>
        public VSMAbsTick AbsTick { get; set; }
    }
}
