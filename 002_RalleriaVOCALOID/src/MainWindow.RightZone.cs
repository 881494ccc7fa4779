using System.Windows;
using Ralleria.VOCALOID.Media;
using Ralleria.VOCALOID.StyleEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 右の区画 (インスペクタ、メディアブラウザ)。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// 右の区画
        /// </summary>
        public RightZone xRightZone { get; private set; }

        partial void CreateRightZone()
        {
            xRightZone = new RightZone();
            xRightZoneHost.Content = xRightZone;
            // Runs only after xRightZone is set, since the singer and style divisions are reached
            // through the new right zone.
            ConnectSingerAndStyleDivisions();
            (xRightZone.xMediaBrowser.DataContext as MediaViewModel)?.ConnectUpdateViewModel(_vm);
        }

        /// <summary>
        /// 右の区画に重ねた内容のうち、type のものだけを見せます。
        /// </summary>
        partial void ShowRightZoneContent(RightZoneTypeEnum type)
        {
            // The panes are overlaid, and each type makes exactly one of them visible.
            xRightZone.xMediaBrowser.Visibility = VisibleIf(type == RightZoneTypeEnum.MediaBrowser);
            xRightZone.xMidiPartInspector.Visibility = VisibleIf(type == RightZoneTypeEnum.MidiPartInspector);
            xRightZone.xAudioPartInspector.Visibility = VisibleIf(type == RightZoneTypeEnum.AudioPartInspector);
            xRightZone.xNoteInspector.Visibility = VisibleIf(type == RightZoneTypeEnum.NoteInspector);
            xRightZone.xEmptyInspector.Visibility = VisibleIf(type == RightZoneTypeEnum.Empty);
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the panes that are not shown take no layout space in
        /// the shared zone.
        /// </summary>
        private static Visibility VisibleIf(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;
    }

    public partial class DelegateCommand
    {
        /// <summary>
        /// Every step is null-conditional, so this is null before the main window or right zone
        /// exists, or when the style division's DataContext is not a StyleViewModel.
        /// </summary>
        protected static StyleViewModel StyleVM => MainVM?.MainWindow?.xRightZone?.xMidiPartInspector?.xStyleDiv?.DataContext as StyleViewModel;

        protected MediaViewModel MediaVM => MainVM?.MainWindow?.xRightZone?.xMediaBrowser?.DataContext as MediaViewModel;
    }
}
