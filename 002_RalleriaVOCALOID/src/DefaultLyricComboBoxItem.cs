/*
 * Holds one lyric and its phoneme for a combo box entry. DisplayName joins them with a single
 * space, so lyric "la" with phoneme "l a" reads "la l a".
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// DefaultLyricComboBoxItemクラス
    /// </summary>
    public class DefaultLyricComboBoxItem {
        /// <summary>
        /// 表示名ゲッタ
        /// </summary>
        public string DisplayName {
            // Built on every read, so it follows later changes to Lyric or Phoneme; with both left
            // empty it returns one space.
            get { return this.Lyric + " " + this.Phoneme; }
        }

        /// <summary>
        /// 歌詞ゲッタ、セッタ
        /// </summary>
        public string Lyric {
            get;
            set;
        } = String.Empty;

        /// <summary>
        /// 音素ゲッタ、セッタ
        /// </summary>
        public string Phoneme {
            get;
            set;
        } = String.Empty;
    }
}
