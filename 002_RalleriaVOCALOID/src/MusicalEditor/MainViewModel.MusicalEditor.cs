using System.Windows;
using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインのビューモデルのうち、ミュージカルエディタの部分です。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// ミュージカルエディタ区画のビューモデル。区画を作ったときにメインウィンドウが設定します。
        /// </summary>
        public MusicalEditorViewModel MusicalEditorVM { get; internal set; }

        /// <summary>
        /// 下のゾーンにミュージカルエディタが表示されているか。
        /// </summary>
        public bool IsMusicalEditorShown =>
            Application.Current?.MainWindow is MainWindow window &&
            !window.IsLowerZoneHidden && window.LowerZoneKind == LowerZoneKindEnum.Musical;

        /// <summary>
        /// 指定した要素がミュージカルエディタ区画の中にあるか（区画がキーボードの操作先か）。
        /// </summary>
        public bool MusicalEditorTabHasFocus(IInputElement element)
        {
            return element is DependencyObject target &&
                (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv is MusicalEditorDivision division &&
                (division == target || division.IsAncestorOf(target));
        }
    }
}
