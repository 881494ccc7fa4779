/*
 * Pairs a language ID with the text a combo box shows for it; DisplayName starts empty and LangID
 * starts at its enum default.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// DefaultLyricLanguageComboBoxItemクラス
    /// </summary>
    public class DefaultLyricLanguageComboBoxItem {
        /// <summary>
        /// LangIDゲッタ、セッタ
        /// </summary>
        public VSMLanguageID LangID {
            get;
            set;
        }

        /// <summary>
        /// 表示名ゲッタ、セッタ
        /// </summary>
        public string DisplayName {
            get;
            set;
        } = string.Empty;
    }
}
