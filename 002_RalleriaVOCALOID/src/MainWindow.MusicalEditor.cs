using System.Windows;
using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 音楽エディタの区画をメインウィンドウの下の区画に置きます。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// 音楽エディタ
        /// </summary>
        public MusicalEditorDivision xMusicalEditorDiv { get; private set; }

        partial void CreateMusicalEditorDivision()
        {
            xMusicalEditorDiv = new MusicalEditorDivision();
            xMusicalEditorHost.Content = xMusicalEditorDiv;
            if (xMusicalEditorDiv.DataContext is MusicalEditorViewModel musicalEditorVM)
            {
                musicalEditorVM.ConnectUpdateViewModel(_vm);
                _vm.BindSharedProperties(musicalEditorVM);
            }
        }
    }

    public partial class MainViewModel
    {
        public MusicalEditorDivision MusicalEditorDiv => MainWindow?.xMusicalEditorDiv;

        public MusicalEditorViewModel MusicalEditorVM => MusicalEditorDiv?.DataContext as MusicalEditorViewModel;

        /// <summary>
        /// 音楽エディタが下の区画に出ているか
        /// </summary>
        public bool IsMusicalEditorShown => MainWindow is { IsLowerZoneHidden: false, LowerZoneKind: LowerZoneKindEnum.Musical };

        /// <summary>
        /// 要素が音楽エディタの中にあるか (音楽エディタがフォーカスを持っているか)
        /// </summary>
        public bool MusicalEditorTabHasFocus(DependencyObject element)
            => element != null && MusicalEditorDiv is { } division && (division == element || division.IsAncestorOf(element));
    }

    public partial class DelegateCommand
    {
        protected static MusicalEditorDivision MusicalEditorDiv => MainVM?.MusicalEditorDiv;

        protected static MusicalEditorViewModel MusicalEditorVM => MainVM?.MusicalEditorVM;
    }
}
