/*
 * Parameterless callback raised when the ASIO audio device has been updated.
 */
namespace Ralleria.VOCALOID
{
    public delegate void AsioAudioDeviceUpdatedEventHandler();
}
