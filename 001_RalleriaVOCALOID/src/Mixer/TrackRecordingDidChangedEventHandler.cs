using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.Mixer
{
    /// <summary>
    /// トラックの録音トグルに変更があった時に通知されるイベントハンドラ
    /// </summary>
    public delegate void TrackRecordingDidChangedEventHandler(WIVSMMidiTrack track);
}
