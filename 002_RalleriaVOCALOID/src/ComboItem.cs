/*
 * Pairs an integer index with a name that starts as an empty string.
 */
namespace Ralleria.VOCALOID
{
    /// <summary>
    /// コンボボックスの表示内容クラス (キー・バリュー構造)
    /// </summary>
    public class ComboItem
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
