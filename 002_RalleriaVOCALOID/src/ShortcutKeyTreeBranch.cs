/*
 * A category node of the shortcut tree that holds child branches and command leaves. Its
 * visibility is a dependency property whose change callback also raises INotifyPropertyChanged
 * with a null name, which WPF reads as all properties changed. FindLeaf looks for a command's leaf
 * one level down, among the leaves of the direct child branches.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ショートカットテーブルのカテゴリとなる枝構造を定義するデータクラスです。
    /// </summary>
    public class ShortcutKeyTreeBranch : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only from the IsVisible change callback, always with a null property name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ツリービューの要素が表示されているかどうかを表す依存プロパティ
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty
            = DependencyProperty.Register(
                "IsVisible",
                typeof(bool),
                typeof(ShortcutKeyTreeBranch),
                new PropertyMetadata(true, new PropertyChangedCallback((d, e) =>
                {
                    (d as ShortcutKeyTreeBranch)?.PropertyChanged?.Invoke(d, new PropertyChangedEventArgs(null));
                })));

        /// <summary>
        /// このカテゴリに表示されるショートカットキーの対象文字列
        /// </summary>
        public string CategoryName { get; set; } = string.Empty;
        /// <summary>
        /// このカテゴリに含まれる子カテゴリ
        /// </summary>
        public ObservableCollection<ShortcutKeyTreeBranch> Branches { get; set; } = new ObservableCollection<ShortcutKeyTreeBranch>();

        /// <summary>
        /// ツリービューの要素が表示されているかどうかを表す依存プロパティ
        /// </summary>
        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set { SetValue(IsVisibleProperty, value); }
        }

        public ObservableCollection<ShortcutKeyTreeLeaf> Leaves { get; set; } = new ObservableCollection<ShortcutKeyTreeLeaf>();

        /// <summary>
        /// コマンドからコマンドを表示する TreeLeaf を返します。
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public ShortcutKeyTreeLeaf? FindLeaf(System.Windows.Input.RoutedUICommand? command)
        {
            if (null == command) return null;

            // Only the leaves of direct child branches are searched, not this branch's own Leaves
            // or deeper branches.
            foreach (var branch in this.Branches)
            {
                // Null branches, and branches with no leaf collection, are skipped rather than
                // throwing.
                if (branch?.Leaves is null)
                    continue;
                foreach(var leaf in branch.Leaves)
                {
                    if (leaf?.Command is null)
                        continue;
                    // The first matching leaf in branch order wins. RoutedUICommand does not
                    // override Equals, so this compares command instances.
                    if (command.Equals(leaf.Command))
                        return leaf;
                }
            }
            // Null is returned when no child leaf holds the command, as well as for a null
            // command.
            return null;
        }
    }
}
