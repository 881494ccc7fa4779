/*
 * Parameterless callback raised when the playback status changes.
 */
namespace Ralleria.VOCALOID
{
    public delegate void PlaybackStatusChangedEventHandler();
}
