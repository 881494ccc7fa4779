using System;
using System.Windows;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// トラックエディタの区画をメインウィンドウの上の区画に置きます。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// トラックエディタ
        /// </summary>
        public TrackEditorDivision xTrackEditorDiv { get; private set; }

        partial void CreateTrackEditorDivision()
        {
            xTrackEditorDiv = new TrackEditorDivision();
            xTrackEditorHost.Content = xTrackEditorDiv;
            if (xTrackEditorDiv.DataContext is TrackEditorViewModel trackEditorVM)
            {
                trackEditorVM.ConnectUpdateViewModel(_vm);
                _vm.BindSharedProperties(trackEditorVM);
            }
        }

        /// <summary>
        /// トラックエディタをスクロールして、パートのトラックとパートの先頭 (ViewCenter ならパートの中央) を見せます。
        /// PartHeadLeft はパートの先頭が見えていれば横にはスクロールしません。
        /// </summary>
        public void ScrollToPart(WIVSMPart part, PartScrollType scrollType)
        {
            if (part?.Parent is not WIVSMTrack partTrack
                || xTrackEditorDiv?.DataContext is not TrackEditorViewModel vm
                || vm.TrackViewer is not { } viewer
                || vm.VSMSequence is not { } vsmSequence)
            {
                return;
            }

            // 縦: パートのトラックの上端まで、上にあるトラックの (畳まれていない) レーンの高さを足す
            double trackTop = 0.0;
            double trackHeight = 0.0;
            foreach (var track in vsmSequence.Tracks)
            {
                double height = 0.0;
                if (!track.IsFoldedTrackLane)
                    height += TrackEditorViewModel.NormalizeTrackHeight(track.HeightTrackLane * vm.SliderVerticalZoom);
                if (!track.IsFoldedPanpotLane)
                    height += TrackEditorViewModel.NormalizeTrackHeight(track.HeightPanpotLane * vm.SliderVerticalZoom);
                if (!track.IsFoldedVolumeLane)
                    height += TrackEditorViewModel.NormalizeTrackHeight(track.HeightVolumeLane * vm.SliderVerticalZoom);
                if (track.Equals(partTrack))
                {
                    trackHeight = height;
                    break;
                }
                trackTop += height;
            }
            if (trackTop < viewer.VerticalOffset || viewer.VerticalOffset + viewer.ViewportHeight < trackTop + trackHeight)
            {
                viewer.ScrollToVerticalOffset(trackTop);
            }

            // 横
            double partBegin = vm.CalcTickToViewPosition(part.AbsBeginTick);
            double partEnd = vm.CalcTickToViewPosition(part.AbsEndTick);
            switch (scrollType)
            {
                case PartScrollType.PartHeadLeft:
                    if (partBegin < viewer.HorizontalOffset || viewer.HorizontalOffset + viewer.ViewportWidth <= partBegin)
                    {
                        viewer.ScrollToHorizontalOffset(partBegin);
                    }
                    break;
                case PartScrollType.ExactPartHeadLeft:
                    viewer.ScrollToHorizontalOffset(partBegin);
                    break;
                case PartScrollType.ViewCenter:
                    viewer.ScrollToHorizontalOffset(Math.Max(0.0, (partBegin + partEnd - viewer.ViewportWidth) / 2.0));
                    break;
            }
        }
    }

    public partial class MainViewModel
    {
        public TrackEditorDivision TrackEditorDiv => MainWindow?.xTrackEditorDiv;

        public TrackEditorViewModel TrackEditorVM => TrackEditorDiv?.DataContext as TrackEditorViewModel;

        /// <summary>
        /// オートメーションの計算 (トラックエディタとミキサーが共有する)
        /// </summary>
        public AutomationCalculator AutomationUI { get; } = new AutomationCalculator();
    }

    public partial class DelegateCommand
    {
        protected static TrackEditorDivision TrackEditorDiv => MainVM?.TrackEditorDiv;

        protected static TrackEditorViewModel TrackEditorVM => MainVM?.TrackEditorVM;
    }
}
