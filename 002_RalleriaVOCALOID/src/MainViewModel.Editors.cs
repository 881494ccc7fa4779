using System.Windows;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.TrackEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインのビューモデルのうち、トラックエディタと音楽エディタに届く部分です。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// Null until the main window exists; every member here goes through MainWindow and so
        /// yields null or false before then.
        /// </summary>
        public TrackEditorDivision TrackEditorDiv => MainWindow?.xTrackEditorDiv;

        public TrackEditorViewModel TrackEditorVM => TrackEditorDiv?.DataContext as TrackEditorViewModel;

        /// <summary>
        /// オートメーションの計算 (トラックエディタとミキサーが共有する)
        /// </summary>
        public AutomationCalculator AutomationUI { get; } = new AutomationCalculator();

        public MusicalEditorDivision MusicalEditorDiv => MainWindow?.xMusicalEditorDiv;

        /// <summary>
        /// 音楽エディタが下のゾーンに出ているか
        /// </summary>
        public bool IsMusicalEditorShown => MainWindow is { IsLowerZoneHidden: false, LowerZoneKind: LowerZoneKindEnum.Musical };

        /// <summary>
        /// 要素が音楽エディタの中にあるか (音楽エディタがフォーカスを持っているか)
        /// </summary>
        public bool MusicalEditorTabHasFocus(DependencyObject element)
            => element != null && MusicalEditorDiv is { } division && (division == element || division.IsAncestorOf(element));

        /// <summary>
        /// 起動時に読む表示の設定 (各エディタのズームとクオンタイズ、ツールグループ) を登録します。
        /// 書き込みは終了時の保存で行います。
        /// </summary>
        public void RegisterViewSettings()
        {
            // Only editors that exist have their values registered; a missing editor leaves its
            // setting unregistered.
            var settings = UserSettings.Instance;
            settings.RegisterTrackQuantize((int)Quantize);
            settings.RegisterTrackPaintToolGroupForeground(EditorMode.PaintToolGroupMode);
            if (TrackEditorVM is { } trackEditorVM)
            {
                settings.RegisterTrackHorizontalZoom(trackEditorVM.SliderHorizontalZoom);
                settings.RegisterTrackVerticalZoom(trackEditorVM.SliderVerticalZoom);
            }
            if (MusicalEditorVM is { } musicalEditorVM)
            {
                settings.RegisterMusicalHorizontalZoom(musicalEditorVM.SliderHorizontalZoom);
                settings.RegisterMusicalVerticalZoom(musicalEditorVM.SliderVerticalZoom);
                settings.RegisterMusicalQuantize((int)musicalEditorVM.Quantize);
                settings.RegisterMusicalPaintToolGroupForeground(musicalEditorVM.EditorMode.PaintToolGroupMode);
                settings.RegisterMusicalPitchToolGroupForeground(musicalEditorVM.EditorMode.PitchToolGroupMode);
            }
            if (WaveEditorVM is { } waveEditorVM)
            {
                settings.RegisterWaveHorizontalZoom(waveEditorVM.SliderHorizontalZoom);
            }
        }
    }

    public partial class DelegateCommand
    {
        /// <summary>
        /// Lets commands reach the track editor; null when there is no main view model or window.
        /// </summary>
        protected static TrackEditorDivision TrackEditorDiv => MainVM?.TrackEditorDiv;
    }
}
