/*
 * ItemName gives each editor location its camelCase analytics name, musicalEditor or
 * partInspector.
 */
using static Ralleria.VOCALOID.EnumExtension;

namespace Ralleria.VOCALOID.Analytics
{
    /// <summary>
    /// 歌詞入力モードイベント記録時の、エディタの場所データ
    /// </summary>
    public enum AnalyticsEventLocation
    {
        [ItemName("musicalEditor")]MusicalEditor,
        [ItemName("partInspector")] PartInspector
    }
}
