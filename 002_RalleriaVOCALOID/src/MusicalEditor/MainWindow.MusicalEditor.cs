using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウのうち、下のゾーンのミュージカルエディタ区画の部分です。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// ミュージカルエディタ区画。MIDI パートを編集に開くと下のゾーンに表示されます。
        /// </summary>
        public MusicalEditorDivision xMusicalEditorDiv { get; private set; }

        partial void CreateMusicalEditorDivision()
        {
            xMusicalEditorDiv = new MusicalEditorDivision();
            xMusicalEditorHost.Content = xMusicalEditorDiv;

            // The division creates its own view model in XAML; the main view model reaches it
            // through MusicalEditorVM and sends it the sequence-wide updates.
            if (xMusicalEditorDiv.DataContext is MusicalEditorViewModel musicalEditorVM)
            {
                _vm.MusicalEditorVM = musicalEditorVM;
                musicalEditorVM.ConnectUpdateViewModel(_vm);
            }
        }
    }
}
