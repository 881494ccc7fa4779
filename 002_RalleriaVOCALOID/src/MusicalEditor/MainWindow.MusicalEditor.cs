using System.Windows.Threading;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.TrackEditor;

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
            // The division creates its own view model in XAML and binds its editing commands on
            // its own views; the main view model sends it the sequence-wide updates.
            xMusicalEditorDiv = new MusicalEditorDivision();
            xMusicalEditorDiv._vm.ConnectUpdateViewModel(_vm);
            xMusicalEditorHost.Content = xMusicalEditorDiv;
            // Nothing else tells its views that the division is shown; the keyboard and ruler size
            // their drawing from their laid-out size, so each showing redraws them after layout.
            xMusicalEditorDiv.IsVisibleChanged += (sender, e) =>
            {
                if ((bool)e.NewValue)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => xMusicalEditorDiv._vm.DoUpdateView(xMusicalEditorDiv, MusicalEditor.UpdateViewTypeFlag.ShowMusicalEditor));
                }
            };

            // Half and double tempo of the part being edited are offered in the piano roll's
            // context menu; they act on the selected parts like the track editor's commands, so
            // they are bound where the piano roll's routed commands arrive outside the division.
            var commandLibrary = CommandLibrary.Instance;
            CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.PartHalfTempoCommand, TrackEditorViewModel.PartHalfTempoCommand));
            CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.PartDoubleTempoCommand, TrackEditorViewModel.PartDoubleTempoCommand));
        }
    }
}
