namespace Ralleria.VOCALOID.VAE
{
  /// <summary>
  /// エンジンの再生モード
  /// </summary>
  public enum VEPlayMode
  {
    /// <summary>
    /// 停止する
    /// </summary>
    Stop,

    /// <summary>
    /// 再生を続ける
    /// </summary>
    KeepPlaying,

    /// <summary>
    /// This is the third implicit value, 2, so adding a member before it shifts the value.
    /// </summary>
    ChaseAndPlay      
  };
}
