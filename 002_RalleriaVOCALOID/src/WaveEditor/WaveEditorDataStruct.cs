namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// View の更新処理の delegate
    /// Wrapp があれば使用する
    /// </summary>
    /// <param name="sender">送りたい値(送り主)</param>
    /// <param name="typeFlags">更新タイプのフラグ</param>
    /// <param name="observer">オブザーバー</param>
    /// <param name="addition">追加情報</param>
    public delegate void UpdateViewCallback(object sender, UpdateViewTypeFlag typeFlags, Ralleria.VOCALOID.VSM.UpdateObserverNotifyEventArgs observer = null, object addition = null);

}
