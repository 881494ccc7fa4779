using System.Windows;
using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// コマンドの基底クラスのうち、ミュージカルエディタのコマンドが使う部分です。
    /// </summary>
    public partial class DelegateCommand
    {
        /// <summary>
        /// ミュージカルエディタ区画のビューモデル。メインウィンドウが無いときは null。
        /// </summary>
        protected static MusicalEditorViewModel MusicalEditorVM =>
            ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.MusicalEditorVM;

        /// <summary>
        /// ミュージカルエディタ区画。メインウィンドウが無いときは null。
        /// </summary>
        protected static MusicalEditorDivision MusicalEditorDiv =>
            (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv;
    }
}
