using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.Mixer
{
	/// <summary>
	/// オーディオエフェクト画面にパラメータを設定するトラックを選択した時のイベントを通知するデリゲート
	/// </summary>
	public delegate void AudioEffectTrackSelectedEventHandler(WIVSMTrack track);
}
