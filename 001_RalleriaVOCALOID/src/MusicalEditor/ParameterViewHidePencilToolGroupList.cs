namespace Ralleria.VOCALOID.MusicalEditor
{
	/// <summary>
	/// 描画ツールのうち、「鉛筆規定ツール」の「詳細設定用プロパティパネル」の非表示通知
	/// </summary>
	public delegate void ParameterViewHidePencilToolGroupListEvent();
}
