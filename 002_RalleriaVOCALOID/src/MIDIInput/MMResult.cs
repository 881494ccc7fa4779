/*
 * Mirrors the Windows multimedia MMSYSERR return codes 0 to 21 on a uint base, so a native result
 * can be cast straight to this enum.
 */
namespace Ralleria.VOCALOID.MIDIInput
{
    /// <summary>
    /// マルチメディアAPIの戻り値
    /// </summary>
    public enum MMResult : uint
    {
        NoError = 0,
        Error = 1,
        BadDeviced = 2,
        NotEnabled = 3,
        Allocated = 4,
        InvalHandle = 5,
        NoDriver = 6,
        NoMmem = 7,
        NotSupported = 8,
        BadErrnum = 9,
        InvalFlag = 10,
        InvalParam = 11,
        HandleBusy = 12,
        InvalidAlias = 13,
        BadDB = 14,
        KeyNotFound = 15,
        ReadError = 16,
        WriteError = 17,
        DeleteError = 18,
        ValNotFound = 19,
        NoDriverCB = 20,
        MoreData = 21,
    }
}
