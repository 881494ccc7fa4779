/*
 * Shows the active audio part's waveform when exactly one audio part is selected: UpdateWave turns
 * per-column minimum and maximum samples from the view model's WaveReader into UIWave strips on
 * xWaveCanvas, while xWaveGuide paints the background behind them. UpdateView maps view
 * notifications onto these steps. On a resize the strips are rebuilt and the canvas stretched by
 * scaleTransform; 300 ms after the last size change RedrawCanvasWave resets the stretch and
 * resizes the guide.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    public partial class WaveViewControl : ViewBase
    {
        #region Dependency Properties

        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            DependencyProperty.Register(nameof(ViewCanvasHorizontalZoom), typeof(double),
                typeof(WaveViewControl));
        #endregion

        #region Properties

        public double ViewCanvasHorizontalZoom
        {
            get => (double)GetValue(ViewCanvasHorizontalZoomProperty);
            set => SetValue(ViewCanvasHorizontalZoomProperty, value);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Applied as the canvas's RenderTransform; set from size ratios when the control resizes
        /// and reset to 1 by RedrawCanvasWave.
        /// </summary>
        private readonly ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);

        private DispatcherTimer delayDrawingTimer;
        private Brush brushBackground;
        private Brush brushWave;
        private Pen penWave;
        private Point tmpPt1;
        private Point tmpPt2;

        #endregion

        #region Constructors

        public WaveViewControl()
        {
            InitializeComponent();
            
            xWaveCanvas.RenderTransform = this.scaleTransform;

            Loaded += OnWaveViewControlLoaded;
        }
        #endregion

        #region Methods (Private) Events

        private void OnWaveViewControlLoaded(object sender, RoutedEventArgs e)
        {
            ViewBaseLoaded();

            delayDrawingTimer = new DispatcherTimer(DispatcherPriority.Normal);
            delayDrawingTimer.Interval = TimeSpan.FromMilliseconds(300);
            delayDrawingTimer.Tick += OnDelayDrawingTimerTick;

            this.SizeChanged += OnViewSizeChanged;

            UpdateColor();

            // Unhooked so this setup runs once even if the control is loaded again.
            Loaded -= OnWaveViewControlLoaded;
        }
        private void OnViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            bool redraw = false;
            if (this.ActualWidth > 0 && this.ActualWidth != this.xWaveGuide.Width)
            {
                // For a guide 800 wide and a control now 1000 wide, ScaleX is 1.25. An unset Width
                // is NaN, which fails the > 0 test and gives 1.
                scaleTransform.ScaleX = this.xWaveGuide.Width > 0 ? this.ActualWidth / this.xWaveGuide.Width : 1.0;
                var vm = DataContext as WaveEditorViewModel;
                UpdateWave(vm);
                redraw = true;
            }
            if (this.ActualHeight > 0 && this.ActualHeight != this.xWaveGuide.Height) 
            {
                scaleTransform.ScaleY = this.xWaveGuide.Height > 0 ? this.ActualHeight / this.xWaveGuide.Height : 1.0;
                var vm = DataContext as WaveEditorViewModel;
                UpdateWave(vm);
                redraw = true;
            }

            if (redraw)
            {
                // Stopping before starting restarts the 300 ms wait, so a run of size changes
                // leads to one redraw.
                delayDrawingTimer.Stop();
                delayDrawingTimer.Start();
            }
        }

        private void OnDelayDrawingTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes each restart fire just one redraw.
            delayDrawingTimer.Stop();
            RedrawCanvasWave();
        }
        #endregion

        #region Methods (Private/Hide)

        private void ClearCanvas()
        {
            this.xWaveGuide.Visibility = Visibility.Hidden;
            this.xWaveCanvas.ClearElement();
        }
        #endregion

        #region Methods (Private/Protected Override) Events

        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null) return;

            var vm = DataContext as WaveEditorViewModel;
            if (vm == null) return;

            // A flag value not listed returns without work; HorizontalZoomed is accepted but does
            // nothing.
            switch(typeFlags)
            {
                default: 
                    return;
                case UpdateViewTypeFlag.SequenceChanged: 
                    // The guide only gets the view model here, so it draws nothing before a
                    // sequence change.
                    this.xWaveGuide.vm = vm;
                    break;
                case UpdateViewTypeFlag.ActivePartChanged:
                case UpdateViewTypeFlag.ForceDrawWave:
                case UpdateViewTypeFlag.PartSelectionChanged:
                    // Colors are refreshed before UpdateWave because each new strip takes the
                    // current wave brush.
                    UpdateColor();
                    if(vm.ActivePart == null) this.xWaveGuide.Visibility = Visibility.Hidden;
                    var parts = vm.VSMSequence?.SelectedAudioParts;
                    // A null selection list gives a null count, which is not 1, so the guide is
                    // hidden.
                    if(parts?.Count != 1) 
                    {
                        this.xWaveGuide.Visibility = Visibility.Hidden;
                    }
                    else 
                    {
                        this.xWaveGuide.Visibility = Visibility.Visible;
                    }

                    UpdateWave(vm);
                    RedrawCanvasWave();
                    break;
                case UpdateViewTypeFlag.ModelChanged:
                    // A rename of the active audio part repaints only the guide; the strips stay
                    // as they are.
                    if(observer != null && observer.ObjectsType == typeof(WIVSMAudioPart) && vm.ActivePart != null)
                    {
                        bool reDraw = false;
                        foreach(object obj in observer.Objects)
                        {
                            WIVSMAudioPart updatedPart = obj as WIVSMAudioPart;
                            if(updatedPart == null) continue;
                            if (vm.ActivePart.Equals(updatedPart) && observer.NotifyType == VSMNotifyType.DidUpdateName)
                            {
                                reDraw = true;
                                break;
                            }
                        }
                        if(reDraw)
                            this.xWaveGuide.InvalidateVisual();
                    }

                    break;
                case UpdateViewTypeFlag.HorizontalZoomed:
                    break;
            }
        }
        #endregion

        #region Methods (Private)
        private void UpdateColor()
        {
            var vm = DataContext as WaveEditorViewModel;
            // Colors come from the active part's parent; without one all three are cleared and the
            // guide gets nulls.
            if (vm?.ActivePart?.Parent != null)
            {
                this.brushBackground = vm.ActivePart.Parent.GetSelectedFillBrush();
                if (this.brushBackground.CanFreeze) this.brushBackground.Freeze();
                this.brushWave = vm.ActivePart.Parent.GetSelectedStrokeBrush();
                if (this.brushWave.CanFreeze) this.brushWave.Freeze();
                // The wave brush also strokes the guide's frame and divider, as a 1-pixel pen.
                this.penWave = new Pen(this.brushWave, 1.0);
                if (this.penWave.CanFreeze) this.penWave.Freeze();

                xWaveGuide.UpdateColor(this.brushBackground, this.penWave);
            }
            else
            {
                this.brushBackground = null;
                this.brushWave = null;
                this.penWave = null;
            
                xWaveGuide.UpdateColor(this.brushBackground, this.penWave);
            }
        }

        private void RedrawCanvasWave() 
        {
            // The guide's new size becomes the reference that the next resize compares against.
            scaleTransform.ScaleX = scaleTransform.ScaleY = 1.0;
            xWaveGuide.Width = xWaveCanvas.ActualWidth;
            xWaveGuide.Height = xWaveCanvas.ActualHeight;
            this.xWaveGuide.InvalidateVisual();

            Rect viewport = new Rect(0, 0, xWaveCanvas.Width, xWaveCanvas.Height);
            this.xWaveCanvas.UpdateViewportBinary(viewport);
        }

        private void ClearWave()
        {
            this.xWaveCanvas.ClearElement();
        }

        private void UpdateWave(WaveEditorViewModel vm)
        {
            // Clearing comes first, so any early return leaves an empty canvas.
            ClearWave();

            var part = vm?.ActivePart;
            if (part == null || vm.WaveReader == null) return;
            var parts = vm.VSMSequence?.SelectedAudioParts;
            if (parts == null || parts.Count != 1) return;

            var hzoom = vm.ViewCanvasHorizontalZoom;
            var samplesPerDot = vm.SamplesPerDot;
            var channel = vm.WaveReader.ChannelCount;
            // The control's height splits into equal bands per channel: height 200 with two
            // channels gives dotVCenter 50, so the band centers are 50 and 150.
            var dotVCenter = this.ActualHeight / channel / 2;
            for (var ch = 0; ch < channel; ch++)
            {
                // Each strip gets Channel = channel but fills only list ch, so the other list
                // stays empty and draws nothing.
                UIWave wave = new UIWave { Part = part, BrushWave = this.brushWave, Channel = channel };

                var dotV = dotVCenter * (ch * 2 + 1);
                for (int i = 0; i < vm.ViewWidth; i++) 
                {
                    // Sample bounds are truncated: 100 samples per dot at zoom 2 gives samples 150
                    // to 200 for column 3.
                    var sampleIndexStart = (int)((i) * samplesPerDot / hzoom);
                    var sampleIndexEnd = (int)((i + 1) * samplesPerDot / hzoom);
                    var thumb = vm.WaveReader.Thumb(sampleIndexStart, sampleIndexEnd, ch);

                    // A null thumbnail ends this channel's columns; the strip so far is still
                    // added below.
                    if (thumb == null) break;
                    var thumbMin = AudioMath.ShortToFloat(thumb.Value.Min);
                    var thumbMax = AudioMath.ShortToFloat(thumb.Value.Max);

                    tmpPt1.X = tmpPt2.X = i;
                    // Screen Y grows downward, so Max gives the upper point; a value of 1 reaches
                    // the band's top edge and -1 its bottom.
                    tmpPt1.Y = dotV - dotVCenter * thumbMax;
                    tmpPt2.Y = dotV - dotVCenter * thumbMin;
                    // Point is a struct, so the tuple keeps copies and reusing the fields for the
                    // next column leaves it unchanged.
                    var pts = Tuple.Create(tmpPt1, tmpPt2);
                    wave.Points[ch].Add(pts); 
                    
                    // Every 1000 columns the strip is placed and added and a fresh one started, so
                    // each UIWave holds at most 1000 columns.
                    if(wave.Points[ch].Count >= 1000) 
                    {
                        // Left is the first column's X, which UIWave subtracts again when drawing,
                        // so every bar lands at its own column.
                        Canvas.SetLeft(wave, wave.Points[ch][0].Item1.X);
                        Canvas.SetTop(wave, 0);
                        Canvas.SetRight(wave, wave.Points[ch][0].Item1.X + (wave.Points[ch][wave.Points[ch].Count-1].Item1.X - wave.Points[ch][0].Item1.X));
                        Canvas.SetBottom(wave, 1.0);
                            
                        xWaveCanvas.AddElement(wave);
                        wave = new UIWave { Part = part, BrushWave = this.brushWave, Channel = channel };
                    }
                }
                // An empty last strip, as after exactly 1000 columns, adds nothing.
                if(wave.Points[ch].Count == 0) continue;
                Canvas.SetLeft(wave, wave.Points[ch][0].Item1.X);
                Canvas.SetTop(wave, 0);
                Canvas.SetRight(wave, wave.Points[ch][0].Item1.X + (wave.Points[ch][wave.Points[ch].Count - 1].Item1.X - wave.Points[ch][0].Item1.X));
                Canvas.SetBottom(wave, 1.0);

                xWaveCanvas.AddElement(wave);
            }
        }
        #endregion
    }
}
