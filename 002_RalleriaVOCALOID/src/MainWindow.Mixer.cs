using Ralleria.VOCALOID.Mixer;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ミキサーの区画をメインウィンドウの下の区画に置きます。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// ミキサー
        /// </summary>
        public MixerDivision xMixerDiv { get; private set; }

        partial void CreateMixerDivision()
        {
            xMixerDiv = new MixerDivision();
            xMixerHost.Content = xMixerDiv;
            if (xMixerDiv.DataContext is MixerViewModel mixerVM)
            {
                mixerVM.ConnectUpdateViewModel(_vm);
                _vm.BindSharedProperties(mixerVM);
            }
        }
    }

    public partial class DelegateCommand
    {
        protected static MixerViewModel MixerVM => MainVM?.MainWindow?.xMixerDiv?.DataContext as MixerViewModel;
    }
}
