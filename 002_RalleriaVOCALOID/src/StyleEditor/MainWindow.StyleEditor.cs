using Ralleria.VOCALOID.SingerEditor;
using Ralleria.VOCALOID.StyleEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウのうち、MIDI パートインスペクタの歌声区画とスタイル区画の部分です。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The singer and style divisions create their own view models in XAML; the main view model
        /// sends them the sequence-wide updates, and the style panel's effect target goes on to the
        /// audio effect window once that window exists.
        /// </summary>
        private void ConnectSingerAndStyleDivisions()
        {
            var inspector = xRightZone.xMidiPartInspector;
            if (inspector.xSingerDiv.DataContext is SingerViewModel singerVM)
            {
                singerVM.ConnectUpdateViewModel(_vm);
            }
            if (inspector.xStyleDiv.DataContext is StyleViewModel styleVM)
            {
                styleVM.ConnectUpdateViewModel(_vm);
                styleVM.UpdateAudioEffect = (kind, addition) => AudioEffectWindow?.xAudioEffectView._vm.UpdateAudioEffect(kind, addition);
            }
        }
    }
}
