using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// BreathComboBoxに表示するアイテムを表します
    /// </summary>
    public class BreathComboBoxItem
    {
        /// <summary>
        /// Breathディレクションを表すVSMBreathModeを取得/設定します。
        /// </summary>
        public VSMBreathMode Mode { get; set; }

        /// <summary>
        /// Breathメカニズムを表すVSMBreathTypeを取得/設定します。
        /// </summary>
        public VSMBreathType? Type { get; set; }

        /// <summary>
        /// コンボボックスの表示文字列を取得します。
        /// Typeがあるとき:
        /// {Type} - {Mode}
        /// Typeがないとき:
        /// {Mode}
        /// フォーマットで取得します。
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Enum values print their member names. With Type set the text is "{Type} -
                // {Mode}", and with Type null it is Mode alone.
                return !this.Type.HasValue ? $"{this.Mode}" : $"{this.Type} - {this.Mode}";
            }
        }
    }
}
