namespace Ralleria.VOCALOID.Mixer
{
    /// <summary>
    /// トラックのミュート、ソロ選択に変更があった時に通知されるイベントハンドラ
    /// </summary>
    public delegate void TrackMuteSoloDidChangedEventHandler();
}
