/*
 * Parameterless callback for audio device changes; handlers receive no details.
 */
namespace Ralleria.VOCALOID
{
    public delegate void AudioDeviceChangedEventHandler();
}
