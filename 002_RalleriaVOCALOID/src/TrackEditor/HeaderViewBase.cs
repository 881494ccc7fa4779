/*
 * Abstract UserControl base for header views that handles focus, context-menu cleanup, Escape and
 * bottom-edge hit testing. The constructor makes the control focusable and wires three handlers.
 * Mouse down takes keyboard focus. Opening the context menu clears the main view model's temporary
 * mode and quantize settings. Escape raises HideToolGroupList. Subclasses supply UpdateView, which
 * AddUpdateViewEvent and RemoveUpdateViewEvent attach to and detach from the view model's
 * UpdateViewEvent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Math = System.Math;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public abstract class HeaderViewBase : System.Windows.Controls.UserControl
    {
        #region Private Property

        /// <summary>
        /// Tolerance, in the units CheckPanelBottomEdge compares, within which a point counts as
        /// being on a row's bottom edge.
        /// </summary>
        private const double rangeNearBottom = 5;

        #endregion

        #region Abstract Method

        /// <summary>
        /// Receives the view model's update notifications once AddUpdateViewEvent has subscribed
        /// it.
        /// </summary>
        protected abstract void UpdateView(object? sender, UpdateViewTypeFlag typeFlags, VSM.UpdateObserverNotifyEventArgs? observer = null, object? addition = null);

        #endregion

        #region Event Handler

        /// <summary>
        /// Raised when Escape is pressed while a TrackEditorViewModel is the DataContext.
        /// </summary>
        public event HeaderViewHideToolGroupListEvent? HideToolGroupList;

        #endregion

        #region Constructor

        protected HeaderViewBase()
        {
            // Focusable must be true for Focus() in OnMouseDown to succeed and for KeyDown to
            // reach this control.
            this.Focusable = true;

            this.ContextMenuOpening += OnContextMenuOpening;
            this.MouseDown += OnMouseDown;
            this.KeyDown += OnKeyDown;
        }

        #endregion

        #region User Method

        /// <summary>
        /// 段の下端がヘッダ内かチェックする
        /// </summary>
        /// <param name="pt">判定するヘッダ左端からの距離</param>
        /// <param name="panel">段のチェック対象パネル</param>
        /// <returns>true=ヘッダ下端付近に存在する、false=存在しない</returns>
        protected bool CheckPanelBottomEdge(Point pt, System.Windows.Media.Visual panel)
        {
            // A null panel or a missing view model is reported as not near the bottom edge.
            if (panel == null)
            {
                return false;
            }

            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return false;
            }

            bool result = false;

            // Offset of the panel from this control's origin, taken as the difference of their
            // screen positions.
            Point pos = (Point)(panel.PointToScreen(new Point()) - this.PointToScreen(new Point()));

            // The offset is multiplied by the DPI factor before being subtracted from pt, so the
            // point passed to the hit test is panel-relative.
            Point dpiFactor = App.DpiScaleFactor;
            pos.X *= dpiFactor.X;
            pos.Y *= dpiFactor.Y;

            Point ptMouse = new Point(pt.X - pos.X, pt.Y - pos.Y);

            System.Windows.Controls.Border? hit = null;
            // The filter lets non-Border elements pass through to their children and tests each
            // Border without its children. The result callback stops at the first Border hit, so
            // hit ends up as the Border under the point or null.
            System.Windows.Media.VisualTreeHelper.HitTest(panel, o =>
            {
                if (o.GetType() == typeof(System.Windows.Controls.Border))
                {
                    return HitTestFilterBehavior.ContinueSkipChildren;
                }
                else
                {
                    return HitTestFilterBehavior.ContinueSkipSelf;
                }
            },
            r =>
            {
                hit = r.VisualHit as System.Windows.Controls.Border;
                if (hit != null)
                {
                    return HitTestResultBehavior.Stop;
                }
                else
                {
                    return HitTestResultBehavior.Continue;
                }
            }, new PointHitTestParameters(ptMouse));

            if (hit != null)
            {
                Point pt2 = (Point)(hit.PointToScreen(new Point()) - this.PointToScreen(new Point()));
                double y = pt2.Y * dpiFactor.Y;
                // Example: a Border whose top is at 40 and whose height is 30 has its bottom at
                // 70; pt.Y of 73 is 3 away and returns true, while 76 is 6 away and returns false.
                result = Math.Abs(pt.Y - (y + hit.ActualHeight)) < rangeNearBottom;
            }

            return result;
        }

        #endregion

        #region Event

        private void OnContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // ウィンドウをクリックして直接トラックビューにフォーカスが移動したときはModeなどの一時的な設定が消えないため、ここで消しておく。
            MainWindow? mainWindow = Application.Current?.MainWindow as MainWindow;
            MainViewModel? mainVM = mainWindow?.DataContext as MainViewModel;
            mainVM?.EditorMode?.ClearTemporarySettings();
            mainVM?.ClearTemporaryQuantizeSettings();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled only when focus was actually taken, so otherwise it
            // keeps routing.
            if (this.Focus())
            {
                e.Handled = true;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is acted on only while the DataContext is a TrackEditorViewModel.
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            if (e.Key == Key.Escape)
            {
                this.HideToolGroupList?.Invoke();
            }
        }

        #endregion

        #region Interface implementation

        // 楽譜から来た更新通知を自分でも受ける
        public void AddUpdateViewEvent()
        {
            // Each call adds another subscription, so each Add should be paired with exactly one
            // Remove to avoid duplicate UpdateView calls.
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            vm.UpdateViewEvent += UpdateView;
        }

        /// <summary>
        /// Removes one subscription; it does nothing if the DataContext is no longer a
        /// TrackEditorViewModel.
        /// </summary>
        public void RemoveUpdateViewEvent()
        {
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            vm.UpdateViewEvent -= UpdateView;
        }

        #endregion
    }
}
