namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ビューモデルに変更通知を行うコールバック関数
    /// </summary>
    public delegate void UpdateViewModelDelegate(UpdateViewModelKind kind, object addition = null);
}
