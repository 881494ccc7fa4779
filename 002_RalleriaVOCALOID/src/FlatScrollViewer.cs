/*
 * A scroll viewer that adds Shift+wheel horizontal scrolling and delayed horizontal auto scroll
 * during drags. Setting HorizontalDragScroll to a content X position compares it with the visible
 * range. When it lies outside, the target offset is stored and a 100 ms one-shot timer scrolls
 * there, so a burst of updates scrolls once per wait, to the latest target. Wheel handlers are
 * hooked to the template's horizontal FlatScrollBar and to the viewer's own preview wheel event
 * each time the template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// FlatScrollViewer
    /// </summary>
    [TemplatePart(Name = namePartHorizontalScrollBar, Type = typeof(FlatScrollBar))]
    public class FlatScrollViewer : ScrollViewer {
		#region Member
		private const double delayAutoScroll = 100;
        private const string namePartHorizontalScrollBar = "PART_HorizontalScrollBar";
        private readonly System.Windows.Threading.DispatcherTimer timerHorizontalAutoScrollWait = new System.Windows.Threading.DispatcherTimer();
        private FlatScrollBar horizontalScrollBar;
        /// <summary>
        /// The offset the timer scrolls to; each out-of-range drag value overwrites it while the
        /// timer waits.
        /// </summary>
        private double posHorizontalAutoScroll;
		#endregion // Member
		#region DependencyProperty
		public static readonly DependencyProperty HorizontalDragScrollProperty = DependencyProperty.Register(
            "HorizontalDragScroll",
            typeof(double),
            typeof(FlatScrollViewer),
            new PropertyMetadata(0.0,
            (d, e) => {
                if (d is FlatScrollViewer control) {
                    control.HorizontalDragScrollPropertyChanged(e);
                }
            }));
		#endregion // DependencyProperty
		#region Property
		/// <summary>
		/// ドラッグスクロールオフセット値ゲッタ、セッタ。
		/// </summary>
		public double HorizontalDragScroll {
            get { return (double)GetValue(HorizontalDragScrollProperty); }
            set { SetValue(HorizontalDragScrollProperty, value); }
        }
		#endregion // Property
		static FlatScrollViewer() {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(FlatScrollViewer),
                new FrameworkPropertyMetadata(typeof(FlatScrollViewer))
            );
        }

        /// <summary>
        /// コンストラクタ。タイマーインターバルの設定、イベントの登録を行う。
        /// </summary>
        public FlatScrollViewer() {
            this.timerHorizontalAutoScrollWait.Interval = System.TimeSpan.FromMilliseconds(delayAutoScroll);
            this.timerHorizontalAutoScrollWait.Tick += (s, e) => {
                // Stopping first makes each start fire only once; the scroll goes to whatever
                // target was stored last.
                this.timerHorizontalAutoScrollWait.Stop();
                base.ScrollToHorizontalOffset(this.posHorizontalAutoScroll);
            };
        }

		#region Overrides
		/// <summary>
		/// オーバーライドされたOnApplyTemplate。
		/// </summary>
		public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // Is applied
            if (this.horizontalScrollBar != null) {
                // Handlers are detached before being attached, so a reapplied template leaves one
                // of each. Removing with a new delegate instance works because delegates with the
                // same target and method compare equal.
                this.horizontalScrollBar.MouseWheel -= new MouseWheelEventHandler(this.OnHorizontalScrollBarMouseWheel);
            }
            this.PreviewMouseWheel -= new MouseWheelEventHandler(this.OnPreviewMouseWheel);
            this.horizontalScrollBar = this.GetTemplateChild(namePartHorizontalScrollBar) as FlatScrollBar;
            if (this.horizontalScrollBar != null) {
                this.horizontalScrollBar.MouseWheel += new MouseWheelEventHandler(this.OnHorizontalScrollBarMouseWheel);
            }
            this.PreviewMouseWheel += new MouseWheelEventHandler(this.OnPreviewMouseWheel);
        }
		#endregion // Overrides
		/// <summary>
		/// 横方向ドラッグスクロールプロパティが変更されたときの処理を行う。
		/// </summary>
		/// <param name="e">依存関係プロパティ変更時のパラメータ。</param>
		private void HorizontalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs e) {
            double src = (double)e.NewValue;
            // Example with HorizontalOffset 1000 and ViewportWidth 500: a drag at 1600 stores
            // 1100, so 1600 ends up on the right edge, and a drag at 900 stores 900 for the left
            // edge. A value from 1000 to 1500 stops the timer and drops any pending scroll.
            if (this.HorizontalOffset + this.ViewportWidth < src) {
                this.posHorizontalAutoScroll = src - this.ViewportWidth;
                // The timer starts only when idle, so steady dragging does not keep pushing the
                // wait back; only the target moves.
                if (false == this.timerHorizontalAutoScrollWait.IsEnabled) {
                    this.timerHorizontalAutoScrollWait.Start();
                }
            }
            else if (src < this.HorizontalOffset) {
                this.posHorizontalAutoScroll = src;
                if (false == this.timerHorizontalAutoScrollWait.IsEnabled) {
                    this.timerHorizontalAutoScrollWait.Start();
                }
            }
            else {
                this.timerHorizontalAutoScrollWait.Stop();
            }
        }

        /// <summary>
        /// 水平スクロールバー上でマウスホイールが操作された時の処理を行う。
        /// </summary>
        /// <param name="sender">送信元。</param>
        /// <param name="e">マウスホイールイベントのパラメータ。</param>
        private void OnHorizontalScrollBarMouseWheel(object sender, MouseWheelEventArgs e) {
            // Shift+wheel over the horizontal bar subtracts the delta from the current offset.
            // With offset 300 and a delta of 120, the new offset is 180, or 420 when the user
            // setting reverses the direction.
            if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) != 0) {
                int reverse = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? (-1) : (+1);
                base.ScrollToHorizontalOffset(this.ContentHorizontalOffset - e.Delta * reverse);
                e.Handled = true;
            }
        }

        /// <summary>
        /// マウスホイールイベントの処理を行う。
        /// </summary>
        /// <param name="sender">送信元。</param>
        /// <param name="e">マウスホイールイベントのパラメータ。</param>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // Wheel events outside the viewport area, such as over the scroll bars, are left alone
            // here, so the bar's own handler takes them.
            Point currentPosition = e.GetPosition(this);
            Rect clickEnableZone = new Rect(0, 0, this.ViewportWidth, this.ViewportHeight);
            if (false == clickEnableZone.Contains(currentPosition)) {
                return;
            }
            // Without Shift the event stays unhandled and scrolls vertically in the usual way.
            if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) != 0) {
                int reverse = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? (-1) : (+1);
                base.ScrollToHorizontalOffset(this.ContentHorizontalOffset - e.Delta * reverse);
                e.Handled = true;
            }
        }
    }
}
