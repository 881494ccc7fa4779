using Ralleria.VOCALOID.VAE;

namespace Ralleria.VOCALOID;

/// <summary>
/// This class defines extension methods of <see cref="VEAudioDevice"/>
/// </summary>
public static class VEAudioDeviceExtension {
    /// <summary>
    /// Gets the device display name
    /// </summary>
    public static string DisplayName(this VEAudioDevice device)
    {
        // Any type other than DS is labeled ASIO, e.g. "DS:Speakers".
        return $"{(device.DeviceType == VEDeviceType.DS ? "DS" : "ASIO")}:{device.Desc}";
    }
}

/// <summary>
/// This class defines extension methods of <see cref="VEDeviceChannelInfo"/>
/// </summary>
public static class VEDeviceChannelInfoExtension {
    /// <summary>
    /// Returns the position in the channel array, not the device channel index, or -1 when absent.
    /// </summary>
    public static int GetIndexWithChannelIndex(this VEDeviceChannelInfo ci, uint channelIndex)
    {
        for (var i = 0; i < ci.ChannelCount; i++)
        {
            if (ci.Channels[i].ChannelIndex == channelIndex)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// lr 0 matches master left; any other value matches master right.
    /// </summary>
    public static int GetIndexWithMasterLR(this VEDeviceChannelInfo ci, int lr)
    {
        for (var i = 0; i < ci.ChannelCount; i++)
        {
            if (ci.Channels[i].ChannelSource == (uint)(lr == 0 ? 0 : 1))
            {
                return i;
            }
        }
        return -1;
    }
}
