using Ralleria.VOCALOID.WaveEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 波形エディタの区画をメインウィンドウの下の区画に置きます。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// 波形エディタ
        /// </summary>
        public WaveEditorDivision xWaveEditorDiv { get; private set; }

        partial void CreateWaveEditorDivision()
        {
            xWaveEditorDiv = new WaveEditorDivision();
            xWaveEditorHost.Content = xWaveEditorDiv;
            // The wave view, ruler and ruler header redraw for the division being shown (their
            // drawing takes its laid-out height); nothing else tells them, so each showing does.
            xWaveEditorDiv.IsVisibleChanged += (sender, e) =>
            {
                if ((bool)e.NewValue)
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () => xWaveEditorDiv._vm.DoUpdateView(xWaveEditorDiv, WaveEditor.UpdateViewTypeFlag.ShowWaveEditor));
                }
            };
            if (xWaveEditorDiv.DataContext is WaveEditorViewModel waveEditorVM)
            {
                waveEditorVM.ConnectUpdateViewModel(_vm);
                waveEditorVM.UpdateAudioEffect = (kind, addition) => AudioEffectWindow?.xAudioEffectView._vm.UpdateAudioEffect(kind, addition);
            }
        }
    }

    public partial class MainViewModel
    {
        public WaveEditorViewModel WaveEditorVM => MainWindow?.xWaveEditorDiv?.DataContext as WaveEditorViewModel;

        /// <summary>
        /// 波形エディタが下の区画に出ているか
        /// </summary>
        public bool IsWaveEditorShown => MainWindow is { IsLowerZoneHidden: false, LowerZoneKind: LowerZoneKindEnum.Wave };
    }

    public partial class DelegateCommand
    {
        protected static WaveEditorViewModel WaveEditorVM => MainVM?.WaveEditorVM;
    }
}
