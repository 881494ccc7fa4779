using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
	/// <summary>
	/// アクティブなトラックが変化した時の処理
	/// </summary>
	/// <param name="sequence">変化したシーケンス</param>
	/// <param name="track">変化したトラック</param>
	/// <param name="oldTrack">前にアクティブだったトラック</param>
	/// <seealso cref="Sequence.ActiveTrack"/>
	/// <seealso cref="WIVSMTrack"/>
	public delegate void ActiveTrackDidChangeDelegate(Sequence sequence, WIVSMTrack track, WIVSMTrack oldTrack);
}
