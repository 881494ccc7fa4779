/*
 * Keeps the list of output devices reported by VEAudioEngine and the device configuration to
 * apply, and picks or restores a working device. The current device is known only by the GUID in
 * audioDeviceConfig, which is looked up in audioDeviceList on each use; a lookup result of -1 is
 * the no-device state. ReloadAudioDeviceList fills the list. SetupDevice then tries the configured
 * device and falls back to AutoSelectDevice, which walks the list until the engine accepts a
 * config. Applying a config runs UpdateSamplingRate, then SetDeviceConfig.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Windows;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID;

public class AudioDeviceManager
{
    public const string HyphenString             = "-";
    public const string AudioDeviceNoneString    = "No Device";
    public const uint   StereoOutMasterL         = 0;
    public const uint   StereoOutMasterR         = 1;
    private const uint  defaultBufferSize        = 2048;
    private const int   defaultSampleRate        = 44100;
    /// <summary>
    /// Index into DSBufferSizes for the DS default; DSBufferSizes[3] is 2048, the same value as
    /// defaultBufferSize.
    /// </summary>
    public const  uint  DefaultBufferSizeIndex   = 3;
    public static uint[] DSBufferSizes { get; } = [256, 512, 1024, 2048, 4096];

    /// <summary>
    /// Devices the engine reported, in engine order; an entry is replaced with full channel info
    /// whenever ReloadAudioDeviceInfo succeeds for it.
    /// </summary>
    private List<VEAudioDevice> audioDeviceList = [];

    // Engine device number of each entry in audioDeviceList, at the same position.
    private List<ushort> audioDeviceNumbers = [];

    /// <summary>
    /// Config to apply or last applied; its Guid is the only record of which device is current.
    /// </summary>
    private VEDeviceConfig audioDeviceConfig;

    public VEDeviceConfig AudioDeviceConfig
    {
        get => audioDeviceConfig;
        set => audioDeviceConfig = value;
    }

    public int AudioDeviceCount => audioDeviceList.Count;

    /// <summary>
    /// Throws when there is no current device, because the index is then -1; check IsNoDevice
    /// first.
    /// </summary>
    public VEAudioDevice CurrentAudioDevice => audioDeviceList[AudioDeviceIndex];

    /// <summary>
    /// Linear search on every access, so it follows any change to the config's Guid or to the list;
    /// -1 when no entry matches.
    /// </summary>
    private int AudioDeviceIndex => GetAudioDeviceIndexWithGUID(audioDeviceConfig.Guid);

    public bool AcceptComboBoxIndexChange { get; set; }

    public VEAudioDevice GetAudioDevice(int index)
    {
        return audioDeviceList[index];
    }

    public bool IsNoDevice()
    {
        return AudioDeviceIndex == -1;
    }

    private int GetAudioDeviceIndexWithGUID(GUID guid)
    {
        for (int i = 0; i < audioDeviceList.Count; i++)
        {
            if (GUID.Equals(audioDeviceList[i].Guid, guid))
            {
                return i;
            }
        }
        return -1;
    }

    public int StereoOutChannelIndex(int lr)
    {
        AudioPlayer audioPlayer = App.AudioPlayer;
        // With no player, or outside stand-alone mode, there is no output channel to report.
        if (audioPlayer is null || audioPlayer.ConnectMode != VEConnectMode.StandAlone)
        {
            return -1;
        }
        // DS configs are given zero channels here, so there is nothing to look up.
        if (audioDeviceConfig.DeviceType == VEDeviceType.DS || IsNoDevice())
        {
            return -1;
        }
        // Returns the device channel index of the first channel whose source is master left (lr 0)
        // or master right (any other lr); e.g. lr 1 with channels {index 4, source 0} and {index
        // 5, source 1} returns 5.
        for (uint i = 0; i < audioDeviceConfig.ChannelInfo.ChannelCount; i++)
        {
            if (audioDeviceConfig.ChannelInfo.Channels[i].ChannelSource == (uint)(lr == 0 ? 0 : 1))
            {
                return (int)audioDeviceConfig.ChannelInfo.Channels[i].ChannelIndex;
            }
        }
        return -1;
    }

    public string StereoOutChannelName(int lr)
    {
        AudioPlayer audioPlayer = App.AudioPlayer;
        if (audioPlayer is null || audioPlayer.ConnectMode != VEConnectMode.StandAlone)
        {
            // Same cases as StereoOutChannelIndex, but "-" marks the non-stand-alone case and an
            // empty string marks the DS or no-device case.
            return "-";
        }
        if (audioDeviceConfig.DeviceType == VEDeviceType.DS || IsNoDevice())
        {
            return string.Empty;
        }
        for (uint i = 0; i < audioDeviceConfig.ChannelInfo.ChannelCount; i++)
        {
            if (audioDeviceConfig.ChannelInfo.Channels[i].ChannelSource == (uint)(lr == 0 ? 0 : 1))
            {
                return audioDeviceConfig.ChannelInfo.Channels[i].Name ?? "";
            }
        }
        return string.Empty;
    }

    public List<string> StereoOutChannelNames()
    {
        List<string> list = [];
        AudioPlayer audioPlayer = App.AudioPlayer;
        if (audioPlayer is null || audioPlayer.ConnectMode != VEConnectMode.StandAlone)
        {
            // Early returns give a one-element list with the same markers as StereoOutChannelName;
            // otherwise the list holds one name per configured channel, in channel order.
            list.Add("-");
            return list;
        }
        if (audioDeviceConfig.DeviceType == VEDeviceType.DS || IsNoDevice())
        {
            list.Add(string.Empty);
            return list;
        }
        for (uint i = 0; i < audioDeviceConfig.ChannelInfo.ChannelCount; i++)
        {
            string item = audioDeviceConfig.ChannelInfo.Channels[i].Name ?? "";
            list.Add(item);
        }
        return list;
    }

    public bool AudioDevicePanelEnabled()
    {
        if (IsNoDevice())
        {
            return false;
        }
        return audioDeviceConfig.DeviceType == VEDeviceType.ASIO;
    }

    public void Init()
    {
        audioDeviceConfig = new VEDeviceConfig();
        audioDeviceConfig.Init();
    }

    public void ReloadAudioDeviceList()
    {
        List<VEAudioDevice> list = [];
        List<ushort> numbers = [];
        // Devices whose query fails are skipped, so list positions and engine numbers can differ;
        // e.g. if device 1 of 0..2 fails, the list holds two entries and audioDeviceNumbers is [0,
        // 2].
        uint audioDeviceCount = VEAudioEngine.GetAudioDeviceCount();
        for (uint num = 0; num < audioDeviceCount; num++)
        {
            var value = new VEAudioDevice();
            value.Init();
            const ushort index = 0;
            if (VEAudioEngine.GetAudioDevice((ushort)num, index, out value))
            {
                list.Add(value);
                numbers.Add((ushort)num);
            }
        }
        audioDeviceList = list;
        audioDeviceNumbers = numbers;
        // If the configured GUID still matches a device, that entry is refreshed with full channel
        // info.
        if (audioDeviceList.Count > 0 && !IsNoDevice())
        {
            ReloadAudioDeviceInfo(AudioDeviceIndex);
        }
    }

    /// <summary>
    /// Builds a config from saved user settings without touching this manager's state.
    /// </summary>
    public static VEDeviceConfig GetLastUseAudioDeviceConfig()
    {
        var result = new VEDeviceConfig();
        result.Init();
        result.DeviceType = (VEDeviceType)UserSettings.Instance.AudioDeviceType;
        // Guid.Parse throws on a missing or malformed saved ID.
        result.Guid = GUID.Guid2GUID(Guid.Parse(UserSettings.Instance.AudioDeviceID));
        if (result.DeviceType == VEDeviceType.DS)
        {
            // DS keeps no channel map; the buffer size comes from settings only when it parses,
            // and otherwise stays as Init left it.
            result.ChannelInfo.ChannelCount = 0u;
            if (uint.TryParse(UserSettings.Instance.AudioBufferSize, out uint value))
            {
                result.BufferSample = value;
            }
        }
        else
        {
            // Other device types map the saved left and right device channels to master sources 0
            // and 1, in group 0.
            result.ChannelInfo.ChannelCount = 2u;
            if (result.ChannelInfo.Channels is not null)
            {
                result.ChannelInfo.Channels[0].ChannelIndex = UserSettings.Instance.OutLeftChannel;
                result.ChannelInfo.Channels[0].ChannelGroupIndex = 0u;
                result.ChannelInfo.Channels[0].ChannelSource = 0u;
                result.ChannelInfo.Channels[1].ChannelIndex = UserSettings.Instance.OutRightChannel;
                result.ChannelInfo.Channels[1].ChannelGroupIndex = 0u;
                result.ChannelInfo.Channels[1].ChannelSource = 1u;
            }
        }
        if (uint.TryParse(UserSettings.Instance.SamplingRate, out uint value2))
        {
            result.SampleRate = value2;
        }
        return result;
    }
        
    public void SetupDevice(Window window)
    {
        // ReloadAudioDeviceInfo fails for index -1, so an unknown GUID goes straight to
        // AutoSelectDevice; a known device that refuses its config also falls back to it.
        if (ReloadAudioDeviceInfo(AudioDeviceIndex))
        {
            if (!UpdateSamplingRateAndSetDeviceConfig())
            {
                AutoSelectDevice(window);
            }
        }
        else
        {
            AutoSelectDevice(window);
        }
        AcceptComboBoxIndexChange = true;
    }

    public bool AutoSelectDevice(Window window, bool showNoDeviceMessage = true)
    {
        var result = SelectValidAudioDevice();
        if (!result)
        {
            SetNoDevice();
            if (showNoDeviceMessage)
            {
                var w = window ?? Application.Current.MainWindow;
                MessageBoxDeliverer.GeneralError(w, Properties.Resources.MsgBox_AudioDevice_NotFound);
            }
        }
        return result;
    }

    private void SetNoDevice()
    {
        audioDeviceConfig.Guid.Init();
    }

    public bool ReloadDevice(uint sampleRate)
    {
        // The engine is reset before the device info is read back. The engine's current rate,
        // buffer size and channels are then copied into the config before it is checked and
        // applied again.
        VEAudioEngine.ResetDevice();
        if (!ReloadAudioDeviceInfo(AudioDeviceIndex))
        {
            return false;
        }
        VEAudioEngine.GetAudioDeviceConfig(out VEDeviceConfig config);
        audioDeviceConfig.SampleRate = config.SampleRate;
        audioDeviceConfig.BufferSample = config.BufferSample;
        audioDeviceConfig.ChannelInfo = config.ChannelInfo;
        return UpdateSamplingRateAndSetDeviceConfig();
    }

    public uint GetCurrentDeviceSamplingRate(int samplingRateIndex)
    {
        // There is no bounds check here; a current device must exist and the index must be below
        // its SampleRateCount.
        return audioDeviceList[AudioDeviceIndex].SampleRateInfo.SampleRates[samplingRateIndex];
    }

    public bool SetDeviceConfig()
    {
        bool result;
        VEDeviceConfig NewConfig = default;
        NewConfig.Init();
        // The engine takes the config by ref and hands back the config it set; only the buffer
        // size and channel info are copied back, and the sample rate stays as sent.
        if (VEAudioEngine.SetAudioDeviceConfig(ref audioDeviceConfig, out NewConfig) == VEAudioEngineError.Success)
        {
            result = true;
            audioDeviceConfig.BufferSample = NewConfig.BufferSample;
            audioDeviceConfig.ChannelInfo = NewConfig.ChannelInfo;
        }
        else
        {
            // A rejected config re-initializes the device GUID and the method returns false.
            SetNoDevice();
            result = false;
        }
        NotifyAudioDeviceChanged();
        return result;
    }

    private void NotifyAudioDeviceChanged()
    {
    }

    private bool UpdateSamplingRate()
    {
        // With no devices listed there is nothing to check against, so the config passes
        // unchanged.
        if (audioDeviceList.Count == 0)
        {
            return true;
        }
        // Callers here reach this right after the current device was found and refreshed, so the
        // lookup resolves.
        VEAudioDevice cAudioDevice = CurrentAudioDevice;
        if (cAudioDevice.SampleRateInfo.SampleRateCount == 0)
        {
            return false;
        }
        bool flag = false;
        for (int i = 0; i < cAudioDevice.SampleRateInfo.SampleRateCount; i++)
        {
            if (audioDeviceConfig.SampleRate == cAudioDevice.SampleRateInfo.SampleRates[i])
            {
                flag = true;
                break;
            }
        }
        // An unsupported rate falls back to the device's first listed rate; e.g. 48000 against
        // [44100, 96000] becomes 44100.
        if (!flag)
        {
            audioDeviceConfig.SampleRate = cAudioDevice.SampleRateInfo.SampleRates[0];
        }
        return true;
    }

    public bool UpdateSamplingRateAndSetDeviceConfig()
    {
        if (!UpdateSamplingRate())
        {
            return false;
        }
        if (!SetDeviceConfig())
        {
            return false;
        }
        return true;
    }

    private bool SelectValidAudioDevice()
    {
        bool flag = false;
        // Tries devices in list order and stops at the first one the engine accepts.
        for (ushort num = 0; num < audioDeviceList.Count; num++)
        {
            // The entry is refreshed first, so the type and GUID below come from full device info.
            if (ReloadAudioDeviceInfo(num))
            {
                VEDeviceConfig newConfig = audioDeviceConfig;
                newConfig.DeviceType = GetAudioDevice(num).DeviceType;
                newConfig.Guid = GetAudioDevice(num).Guid;
                // Defaults are 44100 Hz and 2048 samples for either device type; non-DS devices
                // also get channels 0 and 1 as master left and right.
                SetupDefaultSampleRate(ref newConfig);
                SetupDefaultBufferSize(ref newConfig);
                SetupDefaultChannel(ref newConfig);
                // Must be assigned before applying, because UpdateSamplingRate finds the device
                // through this config's GUID; a device that fails is simply replaced by the next
                // one's GUID.
                AudioDeviceConfig = newConfig;
                if (UpdateSamplingRateAndSetDeviceConfig())
                {
                    flag = true;
                    break;
                }
            }
        }
        if (!flag)
        {
            SetNoDevice();
            NotifyAudioDeviceChanged();
        }
        return flag;
    }

    public void SetAudioDeviceConfigSampleRate(uint sampleRate)
    {
        audioDeviceConfig.SampleRate = sampleRate;
    }

    public string CurrentDeviceDisplayName()
    {
        if (IsNoDevice())
        {
            return AudioDeviceNoneString;
        }

        return audioDeviceList[AudioDeviceIndex].DisplayName();
    }

    public static void SetupDefaultSampleRate(ref VEDeviceConfig config)
    {
        config.SampleRate = defaultSampleRate;
    }

    public static void SetupDefaultBufferSize(ref VEDeviceConfig config)
    {
        if (config.DeviceType == VEDeviceType.DS)
        {
            // Both branches give 2048: DSBufferSizes[3] for DS, defaultBufferSize otherwise.
            config.BufferSample = DSBufferSizes[DefaultBufferSizeIndex];
        }
        else
        {
            config.BufferSample = defaultBufferSize;
        }
    }

    public static void SetupDefaultChannel(ref VEDeviceConfig config)
    {
        if (config.DeviceType == VEDeviceType.DS)
        {
            config.ChannelInfo.ChannelCount = 0u;
        }
        else
        {
            // Device channels 0 and 1 become master left and right (sources 0 and 1) in channel
            // group 0.
            config.ChannelInfo.ChannelCount = 2u;
            config.ChannelInfo.Channels[0].ChannelIndex = 0u;
            config.ChannelInfo.Channels[0].ChannelGroupIndex = 0u;
            config.ChannelInfo.Channels[0].ChannelSource = 0u;
            config.ChannelInfo.Channels[1].ChannelIndex = 1u;
            config.ChannelInfo.Channels[1].ChannelGroupIndex = 0u;
            config.ChannelInfo.Channels[1].ChannelSource = 1u;
        }
    }

    /// <summary>
    /// Channel type 1 asks the engine for full channel info; enumeration passes 0. The list entry
    /// is replaced only on success. Index -1 (no device) fails, and an index past the list throws.
    /// </summary>
    public bool ReloadAudioDeviceInfo(int index)
    {
        var value = new VEAudioDevice();
        value.Init();
        const ushort channelsType = 1;
        // audioDeviceNumbers turns the list position into the engine's device number, e.g.
        // position 1 into engine device 2 when device 1 was skipped; the index check runs before
        // either list is read.
        bool num = index >= 0 && VEAudioEngine.GetAudioDevice(audioDeviceNumbers[index], channelsType, out value);
        if (num)
        {
            audioDeviceList[index] = value;
        }
        return num;
    }

    private string DeviceDescFromGUID(GUID guid)
    {
        foreach (VEAudioDevice audioDevice in audioDeviceList)
        {
            if (GUID.Equals(guid, audioDevice.Guid))
            {
                return audioDevice.Desc;
            }
        }
        return string.Empty;
    }
}
