/*
 * Abstract base for track lane controls that scale their drawing with the track editor's
 * horizontal and vertical zoom. The two zoom properties are shared with TrackEditorViewModel
 * through AddOwner. Each change is written into one ScaleTransform, which subclasses assign to
 * their canvases. Subclasses implement UpdateView, which is attached to and detached from the view
 * model's UpdateViewEvent by AddUpdateViewEvent and RemoveUpdateViewEvent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public abstract class TrackControlLaneControlBase : UserControl
    {
		//--------------------------------------------------
		// 依存関係プロパティの定義
		//--------------------------------------------------
		public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
			TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(
				typeof(TrackControlLaneControlBase),
				new PropertyMetadata(0d, (d, e) => {
					if (d is TrackControlLaneControlBase pnl)
					{
						// Writes the new zoom straight into the shared transform, so every canvas
						// using it rescales horizontally without a redraw. The callback runs only
						// when the value changes, so the transform keeps its initial scale of 1
						// until the first change.
						pnl._scaleTransform.ScaleX = (double)e.NewValue;
					}
				}));
        public double ViewCanvasHorizontalZoom
        {
            get => (double)GetValue(ViewCanvasHorizontalZoomProperty);
            set => SetValue(ViewCanvasHorizontalZoomProperty, value);
        }

        public static readonly DependencyProperty ViewCanvasVerticalZoomProperty =
			TrackEditorViewModel.ViewCanvasVerticalZoomProperty.AddOwner(
				typeof(TrackControlLaneControlBase),
				new PropertyMetadata(0d, (d, e) => {
					if (d is TrackControlLaneControlBase pnl)
					{
						// Same as the horizontal case, but sets ScaleY.
						pnl._scaleTransform.ScaleY = (double)e.NewValue;
					}
				}));
		public double ViewCanvasVerticalZoom
        {
            get => (double)GetValue(ViewCanvasVerticalZoomProperty);
            set => SetValue(ViewCanvasVerticalZoomProperty, value);
        }

		/// <summary>
		/// Height the subclass draws its lane at. No zoom callback sets it, so subclasses compute
		/// and assign it themselves.
		/// </summary>
		public static readonly DependencyProperty DrawHeightProperty =
			DependencyProperty.Register("DrawHeight",
										typeof(double),
										typeof(TrackControlLaneControlBase));
        public double DrawHeight
        {
            get => (double)GetValue(DrawHeightProperty);
            set => SetValue(DrawHeightProperty, value);
        }

        //--------------------------------------------------
		// 実装すべきインスタンス変数
		//--------------------------------------------------

		/// <summary>
		/// フィールドプロパティの実装
		/// イベント通知による更新で利用する情報を定める
		/// </summary>
		public WIVSMTrack Track { get; set; }

		/// <summary>
		///  拡縮処理用ScaleTransform
		/// </summary>
		protected ScaleTransform _scaleTransform { get; set; } = new ScaleTransform(1, 1);

		//--------------------------------------------------
		// インスタンスメソッド
		//--------------------------------------------------

		/// <summary>
		/// 本コントロールクラスに対して、DataContext(TrackEditorViewModel)を介してイベントハンドラを追加する。
		/// </summary>
		public void AddUpdateViewEvent()
        {
            // Does nothing unless DataContext is a TrackEditorViewModel at the time of the call.
            // Each call adds another subscription, so calling it twice makes UpdateView run twice
            // per event.
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
			vm.UpdateViewEvent += UpdateView;
		}

		/// <summary>
		/// 本コントロールクラスに対して、DataContext(TrackEditorViewModel)を介してイベントハンドラを削除する。
		/// </summary>
		public void RemoveUpdateViewEvent()
        {
            // Unsubscribes from whichever view model is the DataContext now. If DataContext
            // changed after AddUpdateViewEvent, the handler stays attached to the earlier view
            // model.
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
			vm.UpdateViewEvent -= UpdateView;
		}
        //--------------------------------------------------
        // インスタンス仮想メソッド
        //--------------------------------------------------
		protected abstract void UpdateView(object sender,
										   UpdateViewTypeFlag typeFlags,
										   UpdateObserverNotifyEventArgs observer = default,
										   object addition = default);
    }
}
