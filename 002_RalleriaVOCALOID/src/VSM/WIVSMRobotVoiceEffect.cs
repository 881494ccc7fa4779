/*
 * Wraps a native robot voice effect handle. The constructor resolves the matching MIDI effect
 * handle natively for the base class, so the inherited MIDI and effect members also work on this
 * object. The mode crosses the native boundary as an int in both directions.
 * ComplementScriptFilePath reads the current mode to pick a script path from App.LuaManager, then
 * sets the timing.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM;

/// <summary>
///     ロボットボイスエフェクト。
/// </summary>
public class WIVSMRobotVoiceEffect : WIVSMMidiEffect, IVSMMidiEffectLua
{
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMRobotVoiceEffect_midiEffectHandle(nint robotVoiceEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMRobotVoiceEffect_robotVoiceMode(nint robotVoiceEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMRobotVoiceEffect_defaultRobotVoiceMode(nint robotVoiceEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMRobotVoiceEffect_setRobotVoiceMode(nint robotVoiceEffectHandle,
        int robotVoiceMode);

    /// <summary>
    /// This is the native robot voice handle, used only by the robot-voice calls below.
    /// </summary>
    private nint RobotVoiceEffectHandle { get; init; }

    /// <summary>
    /// The int from the library is cast with no range check, so an unlisted number still yields a
    /// VSMRobotVoiceMode value.
    /// </summary>
    public VSMRobotVoiceMode RobotVoiceMode =>
        (VSMRobotVoiceMode)VIS_VSM_WIVSMRobotVoiceEffect_robotVoiceMode(RobotVoiceEffectHandle);

    public VSMRobotVoiceMode DefaultRobotVoiceMode =>
        (VSMRobotVoiceMode)VIS_VSM_WIVSMRobotVoiceEffect_defaultRobotVoiceMode(RobotVoiceEffectHandle);

    public WIVSMRobotVoiceEffect(nint robotVoiceEffectHandle) : base(
        VIS_VSM_WIVSMRobotVoiceEffect_midiEffectHandle(robotVoiceEffectHandle))
    {
        RobotVoiceEffectHandle = robotVoiceEffectHandle;
    }

    public bool SetRobotVoiceMode(VSMRobotVoiceMode robotVoiceMode)
    {
        // The enum is passed as its int value, and the native bool result is returned unchanged.
        return VIS_VSM_WIVSMRobotVoiceEffect_setRobotVoiceMode(RobotVoiceEffectHandle, (int)robotVoiceMode);
    }

    /// <summary>
    /// When LuaManager is null, the path is left as it is but the timing is still set and the
    /// method returns true. An empty path returns false before the timing is touched. The path
    /// depends on RobotVoiceMode, so set the mode first.
    /// </summary>
    public bool ComplementScriptFilePath()
    {
        var manager = App.LuaManager;
        if (manager != null)
        {
            var path = manager.GetRobotVoiceScriptPath(RobotVoiceMode);
            if (string.IsNullOrEmpty(path))
                // 通常来ることはありません。
                return false;
            ScriptFilePath = path;
        }

        Timing = VSMMidiEffectTiming.BeforeRendering;
        return true;
    }
}
