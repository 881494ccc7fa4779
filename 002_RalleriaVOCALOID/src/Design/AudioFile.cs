namespace Ralleria.VOCALOID.Design
{
  /// <summary>
  /// 音声ファイルに関してのパラメーターが定義されています。
  /// </summary>
  public static class AudioFile
  {
    /// <summary>
    /// 拡張子です。
    /// </summary>
    public const string ExtensionName = ".wav";
  }
}
