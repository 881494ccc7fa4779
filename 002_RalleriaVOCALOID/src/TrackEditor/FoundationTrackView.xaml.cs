/*
 * Keeps a grid-line child element in step with the track editor view model. On first load it sets
 * the canvas margin, resolves two line brushes, subscribes to the view model's update event and
 * then unsubscribes itself from Loaded. Sequence, zoom and time-signature updates copy every
 * drawing parameter into xGridLine and redraw it. Scrolls and time-signature model edits only
 * invalidate it. Horizontal zoom is applied through ScaleX of a shared scale transform. After a
 * resize, ScaleY stretches the last full drawing until the next full redraw resets the ratio to 1.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
    public partial class FoundationTrackView : TrackViewBase, System.Windows.Markup.IComponentConnector
    {

        /// ViewCanvasHorizontalZoomプロパティ(依存プロパティ) 
        public static readonly System.Windows.DependencyProperty ViewCanvasHorizontalZoomProperty = TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(FoundationTrackView), new System.Windows.PropertyMetadata(1.0, (d, e) =>
        {
            // The callback writes the new zoom straight into ScaleX of the canvas transform, so
            // the drawn content is rescaled without a redraw; a value of 2.0 doubles the width of
            // everything on xBaseCanvas.
            if (d is FoundationTrackView @this)
            {
                @this.scaleTransformCanvas.ScaleX = (double)e.NewValue;
            }
        }));
        /// <summary>
        /// Wrapper over the dependency property; setting it runs the callback above and updates
        /// ScaleX.
        /// </summary>
        public double ViewCanvasHorizontalZoom { get => (double)GetValue(ViewCanvasHorizontalZoomProperty); set => SetValue(ViewCanvasHorizontalZoomProperty, value); }
        /// <summary>
        /// Shared by both axes: ScaleX follows ViewCanvasHorizontalZoom and ScaleY follows the
        /// ratio computed in OnSizeChanged.
        /// </summary>
        private readonly System.Windows.Media.ScaleTransform scaleTransformCanvas = new System.Windows.Media.ScaleTransform(1.0, 1.0);

        #region Private Property

        /// <summary>
        /// ActualHeight of this view at the last full DrawBaseCanvas; it stays 0 until the first
        /// draw, which OnSizeChanged treats as a scale of 1.
        /// </summary>
        private double drawnActualHeightCanvas;

        /// <summary>
        /// Resolved once in OnLoaded and handed to xGridLine on every redraw; null until the view
        /// has loaded with a TrackEditorViewModel.
        /// </summary>
        private System.Windows.Media.Brush brushMeasure;

        private System.Windows.Media.Brush brushBeat;

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FoundationTrackView()
        {
            this.InitializeComponent();

            // The transform is attached once here, so every later change to ScaleX or ScaleY takes
            // effect without reassigning RenderTransform.
            this.xBaseCanvas.RenderTransform = this.scaleTransformCanvas;

            this.Loaded += OnLoaded;
        }

        #endregion

        /// <summary>
        /// テンプレートの動的解決がされて利用可能になったときのイベント
        /// </summary>
        void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Without a TrackEditorViewModel the handler returns before unsubscribing, so it runs
            // again on the next Loaded.
            if(!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            this.xCanvasGrid.Margin = new System.Windows.Thickness(vm.ViewLeftMargin, 0, 0, 0);
            // Both brushes are fetched once here and reused by every DrawBaseCanvas call.
            this.brushMeasure = this.GetFreezedBrush("Brush_MeasureLine");
            this.brushBeat = this.GetFreezedBrush("Brush_BeatLine");

            // From here on, UpdateView receives the view model's notifications and decides between
            // a full redraw and a plain invalidate.
            vm.UpdateViewEvent += UpdateView;

            // Removing the handler keeps the UpdateViewEvent subscription single even if Loaded
            // fires again.
            this.Loaded -= OnLoaded;
        }

        #region Event

        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The canvas is stretched rather than redrawn; for example, a drawing made at 200
            // pixels of height with the view now 300 pixels high gives ScaleY 1.5.
            this.scaleTransformCanvas.ScaleY = (this.drawnActualHeightCanvas == 0) ? 1.0 : this.ActualHeight / this.drawnActualHeightCanvas;
        }

        #endregion

        #region User Method

        protected override void UpdateView(object? sender, UpdateViewTypeFlag typeFlags, VSM.UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
        {
            // Null means there is nothing to refresh.
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }

            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            switch (typeFlags)
            {
                // These four cases change tick width, height, the sequence or the bar layout, so
                // all parameters are pushed again through DrawBaseCanvas.
                case UpdateViewTypeFlag.SequenceChanged:
                case UpdateViewTypeFlag.HorizontalZoomed:
                case UpdateViewTypeFlag.VerticalZoomed:
                case UpdateViewTypeFlag.TimeSigSectionInfosChanged:
                    this.DrawBaseCanvas(vm);
                    break;
                // A scroll keeps the current parameters; only a repaint of the grid line is
                // requested.
                case UpdateViewTypeFlag.Scrolled:
                    this.xGridLine?.InvalidateVisual();
                    break;
                case UpdateViewTypeFlag.ModelChanged:
                    // Only time-signature objects matter here; a null observer makes the
                    // comparison false, so nothing is done.
                    if (observer?.ObjectsType == typeof(VSM.WIVSMTimeSig))
                    {
                        VSM.VSMNotifyType notifyType = observer.NotifyType;
                        switch (notifyType)
                        {
                            case VSM.VSMNotifyType.DidInsert:
                            case VSM.VSMNotifyType.DidUpdatePos:
                            case VSM.VSMNotifyType.DidRemove:
                            case VSM.VSMNotifyType.DidUpdateValue:
                                this.xGridLine?.InvalidateVisual();
                                break;
                        }
                    }
                    break;
                // These notifications do not affect the grid line and are deliberately ignored.
                case UpdateViewTypeFlag.ActivePartChanged:
                case UpdateViewTypeFlag.MeasureOffsetChanged:
                case UpdateViewTypeFlag.RepeatMarkerChanged:
                    break;
            }
        }


        /// <summary>
        /// Canvasを描画
        /// </summary>
        private void DrawBaseCanvas(TrackEditorViewModel vm)
        {
            // Without a sequence or a main view model, xGridLine keeps its previous parameters and
            // is not repainted.
            if (vm?.VSMSequence == null)
            {
                return;
            }

            MainViewModel? mainVM = vm.MainVM;
            if (mainVM == null)
            {
                return;
            }

            // Foundationを更新
            this.xGridLine.CanvasHeight = this.xBaseCanvas.ActualHeight;
            // Every property is set before InvalidateVisual, so the next render sees one
            // consistent set of values.
            this.xGridLine.DefaultTimeSig = vm.VSMSequence.DefaultTimeSigValue;
            this.xGridLine.VSMSequence = vm.VSMSequence;
            this.xGridLine.MainVM = mainVM;
            this.xGridLine.TrackEditorVM = vm;
            this.xGridLine.SongEndTick = vm.SongEndTick;
            this.xGridLine.WidthPerTick = vm.WidthPerTick;
            this.xGridLine.BrushMeasure = this.brushMeasure;
            this.xGridLine.BrushBeat = this.brushBeat;
            this.xGridLine.InvalidateVisual();

            // The stretch is reset and the current height is recorded, so later resizes scale
            // relative to this drawing; after a draw at 250 pixels, a resize to 500 gives ScaleY
            // 2.0.
            this.scaleTransformCanvas.ScaleY = 1.0;
            this.drawnActualHeightCanvas = this.ActualHeight;
        }

        #endregion
    }
}
