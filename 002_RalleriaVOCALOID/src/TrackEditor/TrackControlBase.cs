/*
 * Abstract WPF base for a control that draws one track. It holds the brushes for part names and a
 * Path that shows one vertical line marking where a part will be divided. Subclasses should call
 * InitializeTrackControl so the brushes are loaded; until then PartNameBrush returns null. They
 * should also attach OnTrackControlLoaded to the control's load event so the path gets its style.
 * Each change to DividePartLine rebuilds the path's geometry from the new tick position and the
 * view model's horizontal scale.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor {
    /// <summary>
    /// 1つのトラックを描画するためのレイアウト用コントロールの基底クラス
    /// </summary>
    public abstract class TrackControlBase : TrackControlLaneControlBase {
        #region private property
        protected static readonly double partFontSize = 12.0f;
        protected static readonly double partYMargin = 1.0f;
        protected static readonly double partFrameThickness = 1.0f;
        protected static readonly double rangeNearFindPart = 5.0f;

        protected Brush? SelectedPartNameBrush { get; set; } = null;
        protected Brush? UnselectedPartNameBrush { get; set; } = null;
        #endregion

        #region protected function

        /// <summary>
        /// 描画に使うグリッドを取得する
        /// </summary>
        public abstract Grid CanvasGrid { get; }

        /// <summary>
        /// 描画用のキャンバスを初期化する
        /// </summary>
        public abstract void InitDrawCanvas();

        #endregion

        #region public property
        /// <summary>パートの分割線</summary>
        public DividePartLineArgs DividePartLine { 
            get => (DividePartLineArgs)GetValue(DividePartLineProperty); 
            set => SetValue(DividePartLineProperty, value); 
        }
        /// <summary>
        /// Reuses TrackView's property identifier through AddOwner. The change callback runs the
        /// redraw only when the owner is a TrackControlBase. The default value has a null track at
        /// tick zero.
        /// </summary>
        public static readonly DependencyProperty DividePartLineProperty =
            TrackView.DividePartLineProperty.AddOwner(typeof(TrackControlBase),
                new PropertyMetadata(new DividePartLineArgs(null, VSMAbsTick.Zero),
                (d, e) => {
                    if (d is TrackControlBase control) {
                        control.DividePartLinePropertyChanged(e);
                    }
                }));
        #endregion
        #region protected method
        /// <summary>
        /// このコントロールの初期化
        /// </summary>
        protected void InitializeTrackControl() {
            // Both brushes are looked up by resource key on this element and stored frozen.
            SelectedPartNameBrush = FrameworkElementExtension.GetFreezedBrush(this, "Brush_SelectedPartNameTextColor");
            UnselectedPartNameBrush = FrameworkElementExtension.GetFreezedBrush(this, "Brush_UnselectedPartNameTextColor");
        }

        /// <summary>
        /// コンテンツがロードされた後に呼び出されるイベントハンドラ
        /// </summary>
        protected void OnTrackControlLoaded(object sender, RoutedEventArgs e) {
            // 境界線の初期化
            PathDividePartLine.Data = null;
            // FindResource throws if the key cannot be resolved. The "as" cast leaves the style
            // null if the resource is not a Style.
            PathDividePartLine.Style = FindResource("DividePartLineStyle") as Style;
        }

        /// <summary>
        /// 部分の境界線を描画するためのプロパティが変更されたときの処理をする
        /// </summary>
        private void DividePartLinePropertyChanged(DependencyPropertyChangedEventArgs args) {
            // The cast assumes the property never holds null, which the non-null default supports.
            DividePartLineArgs divideLine = (DividePartLineArgs)args.NewValue;
            // 対象外のトラックまたは位置が無効なら境界線を消す
            if (Track == null || !Track.Equals(divideLine.Track)
                || divideLine.AbsPosTick < 0) {
                // The line is cleared when this control has no track, when the line belongs to
                // another track, or when the tick is negative.
                PathDividePartLine.Data = null;
                return;
            }
            // 部分の境界線を描画するためのデータを作成する
            if (DataContext is not TrackEditorViewModel viewModel) {
                // Without this view model there is no tick-to-pixel scale, so the previous
                // geometry is left unchanged.
                return;
            }
            GeometryGroup partDividingLines = new();
            // ここで事前に分割線の位置を算出し、データを用意しておく
            double x = divideLine.AbsPosTick.Value * viewModel.WidthPerTick;
            // 垂直方向の分割線
            Point pointVertical0 = new(x, 0);
            // x is the tick count times WidthPerTick; for example, tick 480 at 0.25 gives x = 120.
            // The height is read only at this moment, so the line does not follow later resizes
            // until the property changes again.
            Point pointVertical1 = new(x, ActualHeight);
            partDividingLines.Children.Add(new LineGeometry(pointVertical0, pointVertical1));
            // Replacing the whole geometry means at most one divide line is shown at a time.
            PathDividePartLine.Data = partDividingLines;
        }

        /// <summary>
        /// 部分の選択状態に応じたブラシを返す
        /// </summary>
        public Brush? PartNameBrush(bool isSelected) {
            if(!isSelected) {
                return UnselectedPartNameBrush;
            }
            return SelectedPartNameBrush;
        }
        #endregion

        #region private property
        /// <summary>パートの分割線を描画するパスコントロール</summary>
        protected Path PathDividePartLine { get; set; } = new Path();
        #endregion

        #region constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected TrackControlBase() {
        }
        #endregion
    }
}
