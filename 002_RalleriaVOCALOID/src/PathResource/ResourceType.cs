/*
 * Members have implicit numbers from 0 in declaration order, so inserting one shifts every later
 * member's value.
 */
namespace Ralleria.VOCALOID.PathResource
{
    /// <summary>
    /// リソースの種別
    /// </summary>
    public enum ResourceType
    {
        Media,
        StylePreset,
        SingingSkill,
        RobotVoice,
        ShortcutKeys,
        ExpressionLibrary,
        DefaultVoicebankImage,
        AttackReleaseIcon,
        ContentsList,
        VSTBackup,
        VSTWrite,
        UserSettings
    }
}
