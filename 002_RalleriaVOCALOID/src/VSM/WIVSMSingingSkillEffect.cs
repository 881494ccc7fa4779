/*
 * Wraps a native singing skill effect handle. The constructor resolves the matching MIDI effect
 * handle natively for the base class, so the inherited MIDI and effect members share the same
 * underlying object. Skill, amount and their settings are read as ints or VSMMidiEffectSetting
 * values, and the plugin IDs as UTF-16 strings, empty when the pointer is zero. Setters return the
 * library's bool. ComplementScriptFilePath hands this object to App.LuaManager, which sets first
 * the script path and then the timing.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM;

/// <summary>
///     歌唱スキルエフェクト。
/// </summary>
public class WIVSMSingingSkillEffect : WIVSMMidiEffect, IVSMMidiEffectLua
{
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMSingingSkillEffect_midiEffectHandle(nint singingSkillEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMSingingSkillEffect_skill(nint singingSkillEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMMidiEffectSetting VIS_VSM_WIVSMSingingSkillEffect_skillSetting(
        nint singingSkillEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMSingingSkillEffect_setSkill(nint singingSkillEffectHandle, int skill);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_WIVSMSingingSkillEffect_amount(nint singingSkillEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMMidiEffectSetting VIS_VSM_WIVSMSingingSkillEffect_amountSetting(
        nint singingSkillEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMSingingSkillEffect_setAmount(nint singingSkillEffectHandle, int amount);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMSingingSkillEffect_pluginID(nint singingSkillEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMSingingSkillEffect_defaultPluginID(nint singingSkillEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMSingingSkillEffect_setPluginID(nint singingSkillEffectHandle,
        [In] [MarshalAs(UnmanagedType.LPWStr)] string pluginID);

    /// <summary>
    /// The parameter goes in as an int; GetPropertyName supplies it by casting a
    /// VSMSingingSkillEffectParameter.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMSingingSkillEffect_propertyName(nint singingSkillEffectHandle,
        int singingSkillEffectParameter);

    /// <summary>
    /// This is the native singing skill handle, used only by the calls in this class.
    /// </summary>
    private nint SingingSkillEffectHandle { get; init; }

    public int Skill => VIS_VSM_WIVSMSingingSkillEffect_skill(SingingSkillEffectHandle);

    /// <summary>
    /// The setting is returned by value from the native call, so each read of this property makes a
    /// fresh call.
    /// </summary>
    public VSMMidiEffectSetting SkillSetting =>
        VIS_VSM_WIVSMSingingSkillEffect_skillSetting(SingingSkillEffectHandle);

    public int Amount => VIS_VSM_WIVSMSingingSkillEffect_amount(SingingSkillEffectHandle);

    public VSMMidiEffectSetting AmountSetting =>
        VIS_VSM_WIVSMSingingSkillEffect_amountSetting(SingingSkillEffectHandle);

    /// <summary>
    /// A zero pointer becomes an empty string, so PluginID and DefaultPluginID never return null.
    /// </summary>
    public string PluginID =>
        Marshal.PtrToStringUni(VIS_VSM_WIVSMSingingSkillEffect_pluginID(SingingSkillEffectHandle)) ?? string.Empty;

    public string DefaultPluginID => Marshal.PtrToStringUni(
        VIS_VSM_WIVSMSingingSkillEffect_defaultPluginID(SingingSkillEffectHandle)) ?? string.Empty;

    public WIVSMSingingSkillEffect(nint singingSkillEffectHandle) : base(
        VIS_VSM_WIVSMSingingSkillEffect_midiEffectHandle(singingSkillEffectHandle))
    {
        SingingSkillEffectHandle = singingSkillEffectHandle;
    }

    /// <summary>
    /// The enum value is cast to int for the lookup, and a zero pointer returns an empty string
    /// rather than null.
    /// </summary>
    public string GetPropertyName(VSMSingingSkillEffectParameter parameter)
    {
        return Marshal.PtrToStringUni(
                   VIS_VSM_WIVSMSingingSkillEffect_propertyName(SingingSkillEffectHandle, (int)parameter)) ??
               string.Empty;
    }

    /// <summary>
    /// SetSkill, SetAmount and SetPluginID pass the raw value through and return the library's bool
    /// result without extra validation.
    /// </summary>
    public bool SetSkill(int skill)
    {
        return VIS_VSM_WIVSMSingingSkillEffect_setSkill(SingingSkillEffectHandle, skill);
    }

    public bool SetAmount(int amount)
    {
        return VIS_VSM_WIVSMSingingSkillEffect_setAmount(SingingSkillEffectHandle, amount);
    }

    public bool SetPluginID(string pluginID)
    {
        return VIS_VSM_WIVSMSingingSkillEffect_setPluginID(SingingSkillEffectHandle, pluginID);
    }

    /// <summary>
    /// Unlike the robot voice version, a missing LuaManager returns false here. The script path is
    /// set before the timing, and a failure there stops the method before the timing is set.
    /// </summary>
    public bool ComplementScriptFilePath()
    {
        var manager = App.LuaManager;
        if (manager == null) return false;

        if (!manager.SetScriptFilePathToMidiEffectSingingSkill(this))
            // 通常来ることはありません。
            return false;

        if (!manager.SetTimingToMidiEffectSingingSkill(this))
            // 通常来ることはありません。
            return false;

        return true;
    }

    /// <summary>
    /// The members are numbered implicitly, so Skill is 0, Amount is 1 and PluginID is 2.
    /// </summary>
    public enum Parameter : int
    {
        Skill, // スキル数値
        Amount, // 強弱数値
        PluginID // プラグイン ID
    }
}
