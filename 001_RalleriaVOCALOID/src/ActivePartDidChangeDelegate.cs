using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
	/// <summary>
	/// アクティブなパートが変化した時の処理
	/// </summary>
	/// <param name="sequence">変化したシーケンス</param>
	/// <param name="part">変化したパート</param>
	/// <param name="oldPart">前にアクティブだったパート</param>
	/// <seealso cref="Sequence.ActivePart"/>
	/// <seealso cref="WIVSMPart"/>
	public delegate void ActivePartDidChangeDelegate(Sequence sequence, WIVSMPart part, WIVSMPart oldPart);
}
