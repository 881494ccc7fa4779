/*
 * A leaf of the shortcut tree that represents one command. It holds the command, its display text,
 * the list of assigned shortcut keys, a joined key string and a visibility flag. Setting Command
 * chooses the display text: a fixed table supplies resource strings for several import commands
 * and the input-mode command, and every other command goes through
 * CommandLibrary.GetDescriptionText. ClearShortcutKeyData empties the key list in place and blanks
 * the key string. The class never builds DisplayShortcutKeyText from ShortcutKeys; the string is
 * set separately.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ショートカットテーブルの葉構造を定義するデータクラスです。
    /// </summary>
    public class ShortcutKeyTreeLeaf : DependencyObject
    {
        /// <summary>
        /// Backing field for Command; it is set only through the Command setter, which also updates
        /// DisplayCommandText.
        /// </summary>
        private RoutedUICommand? command;
        /// <summary>
        /// VSTi は Command を直接置き換えることができないので、置き換わりの文字列を作る
        /// </summary>
        static private readonly Dictionary<RoutedUICommand, string> CommandTextReplaceDictionary = new Dictionary<RoutedUICommand, string>
        {
            { CommandLibrary.ImportVprCommand, Properties.Resources.CustomizeShortcutDlg_CommandImportVpr },
            { CommandLibrary.ImportVsqxCommand, Properties.Resources.CustomizeShortcutDlg_CommandImportVsqx },
            { CommandLibrary.ImportPpsfCommand, Properties.Resources.CustomizeShortcutDlg_CommandImportPpsf },
            { CommandLibrary.ImportMidiCommand, Properties.Resources.CustomizeShortcutDlg_CommandImportMidi },
            { CommandLibrary.ImportAudioCommand, Properties.Resources.CustomizeShortcutDlg_CommandImportAudio },
            { CommandLibrary.ImportTempoAndTimeSigCommand, Properties.Resources.CustomizeShortcutDlg_CommandImportTempoAndTimeSig },
            { CommandLibrary.ChangeInputtingModeCommand, Properties.Resources.CustomizeShortcutDlg_CommandChangeInputtingMode }
        };

        /// <summary>
        /// 表示されているショートカットキーの対象文字列
        /// </summary>
        public string CategoryName { get; set; } = string.Empty;

        /// <summary>
        /// ショートカットキーの依存プロパティ<br/>
        /// ツリーに表示されているすべてのショートカットキーが登録されるリストです。
        /// </summary>
        public static readonly DependencyProperty ShortcutKeysProperty
            = DependencyProperty.Register("ShortcutKeys",
                                          typeof(List<ShortcutKey>),
                                          typeof(ShortcutKeyTreeLeaf),
                                          new PropertyMetadata(new List<ShortcutKey>()));

        /// <summary>
        /// 各葉に専用のショートカットキーリストを割り当てます。
        /// </summary>
        public ShortcutKeyTreeLeaf()
        {
            // SetValue stores a local value on this instance, which takes precedence over the
            // metadata default for this leaf.
            this.ShortcutKeys = new List<ShortcutKey>();
        }

        /// <summary>
        /// ツリービューの要素が表示されているかどうかを表す依存プロパティ
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty
            = DependencyProperty.Register("IsVisible",
                                          typeof(bool),
                                          typeof(ShortcutKeyTreeLeaf),
                                          new PropertyMetadata(true));

        /// <summary>
        /// ツリービューの要素が表示されているかどうかを表す依存プロパティ
        /// </summary>
        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// ショートカットキーの依存プロパティへのアクセッサ
        /// </summary>
        public List<ShortcutKey> ShortcutKeys
        {
            // The default list in the metadata is one instance shared by every leaf, so the
            // constructor gives each leaf its own list.
            get => (List<ShortcutKey>)GetValue(ShortcutKeysProperty);
            set => SetValue(ShortcutKeysProperty, value);
        }

        /// <summary>
        /// 表示されているコマンドの文字列
        /// </summary>
        public string DisplayCommandText { get; private set; } = string.Empty; 

        /// <summary>
        /// ショートカットキーの依存プロパティ<br/>
        /// コマンドに登録されているショートカットキーを連結した文字列を取得・セットします。
        /// </summary>
        public static readonly DependencyProperty DisplayShortcutKeyTextProperty
            = DependencyProperty.Register(
                "DisplayShortcutKeyText",
                typeof(string),
                typeof(ShortcutKeyTreeLeaf),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// 依存プロパティへのアクセッサ
        /// </summary>
        public string DisplayShortcutKeyText
        {
            // Because this is a dependency property, assigned values reach bindings without
            // INotifyPropertyChanged.
            get => (string)GetValue(DisplayShortcutKeyTextProperty);
            set => SetValue(DisplayShortcutKeyTextProperty, value);
        }

        /// <summary>
        /// このツリー葉に登録されているコマンド
        /// </summary>
        public RoutedUICommand? Command
        {
            set
            {
                this.command = value;
                // The null check must come first, because Dictionary.TryGetValue throws
                // ArgumentNullException for a null key.
                if (null != this.command && CommandTextReplaceDictionary.TryGetValue(this.command, out var text))
                {
                    // Commands in the table get their resource string instead of the command's own
                    // description.
                    this.DisplayCommandText = text;
                }
                else
                {
                    // Commands not in the table, and a null command, fall through to
                    // CommandLibrary.GetDescriptionText.
                    this.DisplayCommandText = CommandLibrary.GetDescriptionText(this.command);
                }
            }
            // Returns the stored command, which may be null.
            get => this.command;
        }

        /// <summary>
        /// ショートカットキーの DependencyProperty を Clear してから、
        /// DisplayShortcutKeyTextProperty を空文字にします。
        /// </summary>
        public void ClearShortcutKeyData()
        {
            // Clears the list in place instead of assigning a new one, so no property change is
            // raised for ShortcutKeys.
            this.ShortcutKeys.Clear();
            // The text is blanked after the list, so the displayed keys and the key list both end
            // up empty. As a dependency property, the reset reaches bindings.
            this.DisplayShortcutKeyText = string.Empty;
        }
    }
}
