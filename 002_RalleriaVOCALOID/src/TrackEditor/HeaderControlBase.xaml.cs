/*
 * Base class for a track header in the track editor. It hit-tests its panels to find whether a
 * point lies near the bottom edge of the track, volume or panpot area, or on the track-name
 * editor. It also opens the color popup, styles the selection frame and subscribes UpdateView to
 * the view model. Subclasses supply the actual visuals through the abstract properties, and all
 * position checks convert panel offsets to this control's space using the app DPI factor.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.Mixer;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public abstract class HeaderControlBase : UserControl
	{
		/// <summary>
		/// Tolerance around a bottom edge: a point 4.9 units above or below counts as near, and 5
		/// does not.
		/// </summary>
		protected const double rangeNearBottom = 5d;

		protected HeaderControlBase()
		{
		}

		/// <summary>
		/// Hands the track to the name editor, then detaches itself so this runs only on the first
		/// Loaded.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			TrackNameEditControl.SetTrack(Track);
			Loaded -= OnLoaded;
		}

		protected void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e == null || TrackNameEditControl == null)
			{
				return;
			}

			Point pt = e.GetPosition(this);
			// A double-click begins a rename only when the hit test under the pointer reaches this
			// header's own name editor.
			var control = FindTrackNameEditControl(pt);
			if (TrackNameEditControl.Equals(control))
			{
				EditTrackName();
			}
		}

		protected void OnTrackLabelMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			TrackColorSelectPopup.Track = Track;
			TrackColorSelectPopup.IsOpen = true;
			// Marking the event handled keeps the right-click from being processed again further
			// along the route.
			e.Handled = true;
		}

		protected void OnVolumeTextBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (sender is TextBox textbox)
			{
				// Selecting all is queued on the dispatcher so it runs after the text box has
				// handled the double-click.
				Dispatcher.InvokeAsync(() =>
				{
					Task.Delay(0);
					textbox.SelectAll();
				});
			}
		}

		public void SetTrackPanelBackground(Brush brush)
		{
			if (TrackPanel is not Border border)
			{
				return;
			}

			if (brush == null)
			{
				return;
			}

			border.Background = brush;
		}

		public void SetTrackSelectBackgroundFrame(bool selected)
		{
			if (TrackSelectBorder is not Border border)
			{
				return;
			}

			var margin = new Thickness();
			// A selected track gets a 2-unit frame on every side, and a deselected one gets no
			// frame.
			if (selected)
			{
				margin.Left = 2;
				margin.Top = 2;
				margin.Right = 2;
				margin.Bottom = 2;
			}
			else
			{
				margin.Left = 0;
				margin.Top = 0;
				margin.Right = 0;
				margin.Bottom = 0;
			}
			border.BorderThickness = margin;
		}

		/// <summary>
		/// The track area counts as near its bottom edge if either the track panel or the label is
		/// near its edge.
		/// </summary>
		public bool CheckTrackBottomEdge(Point pt)
			=> CheckPanelBottomEdge(pt, TrackPanel) || CheckTrackLabelBottomEdge(pt);

		public bool CheckVolumeBottomEdge(Point pt)
			=> CheckPanelBottomEdge(pt, VolumePanel);

		public bool CheckPanpotBottomEdge(Point pt)
			=> CheckPanelBottomEdge(pt, PanpotPanel);

		public bool CheckBottomEdge(Point pt)
			=> CheckTrackBottomEdge(pt) || CheckVolumeBottomEdge(pt) || CheckPanpotBottomEdge(pt);

		/// <summary>
		/// Subscribes only when DataContext is a TrackEditorViewModel. Call RemoveUpdateViewEvent
		/// with the same DataContext to undo it; each extra call adds one more subscription.
		/// </summary>
		public void AddUpdateViewEvent()
		{
			if (DataContext is not TrackEditorViewModel trackEditorVM)
			{
				return;
			}
			trackEditorVM.UpdateViewEvent += UpdateView;
		}

		public void RemoveUpdateViewEvent()
		{
			if (DataContext is not TrackEditorViewModel trackEditorVM)
			{
				return;
			}
			trackEditorVM.UpdateViewEvent -= UpdateView;
		}

		public void EditTrackName()
		{
			if (TrackNameEditControl == null)
			{
				return;
			}
			TrackNameEditControl.IsEnabled = true;
			// Focus is moved on a later dispatcher pass, after the editor has been enabled.
			Dispatcher.BeginInvoke(() => TrackNameEditControl.xTextBox.Focus());
		}

		private bool CheckTrackLabelBottomEdge(Point pt)
		{
			Point dpi = App.DpiScaleFactor;

			// The label's offset from this control is scaled by the DPI factor. For example, with
			// offset y 40 and height 20 the bottom is 60, so pt.Y 63 passes and 65 fails; x must
			// also lie inside the label's width.
			Vector origin = TrackLabel.PointToScreen(zeroPoint) - PointToScreen(zeroPoint);
			double x = origin.X * dpi.X;
			double y = origin.Y * dpi.Y;

			return Math.Abs(pt.Y - (y + TrackLabel.ActualHeight)) < rangeNearBottom && (x <= pt.X && pt.X < (x + TrackLabel.ActualWidth));
		}

		private bool CheckPanelBottomEdge(Point pt, Visual panel)
		{
			bool ret = false;

			if (DataContext is not TrackEditorViewModel)
			{
				return false;
			}

			Vector origin = panel.PointToScreen(zeroPoint) - PointToScreen(zeroPoint);
			Point dpi = App.DpiScaleFactor;
			origin.X = origin.X * dpi.X;
			origin.Y = origin.Y * dpi.Y;
			// Converts pt into the panel's own coordinates for the hit test.
			var localPt = new Point(pt.X - origin.X, pt.Y - origin.Y);

			Border hit = null;
			VisualTreeHelper.HitTest(
				panel,
				o =>
				{
					// Borders are tested without their children, and any other visual is skipped
					// while its children are still walked, so the first Border hit is the result.
					if (o.GetType() == typeof(Border))
					{
						return HitTestFilterBehavior.ContinueSkipChildren;
					}
					return HitTestFilterBehavior.ContinueSkipSelf;
				},
				r =>
				{
					hit = r.VisualHit as Border;
					if (hit != null)
					{
						return HitTestResultBehavior.Stop;
					}
					return HitTestResultBehavior.Continue;
				},
				new PointHitTestParameters(localPt)
			);

			if (hit != null)
			{
				Vector origin2 = hit.PointToScreen(zeroPoint) - PointToScreen(zeroPoint);
				double y = origin2.Y * dpi.Y;
				// The check uses the bottom of the Border that was hit, not the bottom of the
				// whole panel.
				ret = Math.Abs(pt.Y - (y + hit.ActualHeight)) < rangeNearBottom;
			}
			return ret;
		}

		private TrackNameEditControl FindTrackNameEditControl(Point pt)
		{
			if (DataContext is not TrackEditorViewModel)
			{
				return null;
			}

			Vector origin = TrackPanel.PointToScreen(zeroPoint) - PointToScreen(zeroPoint);
			Point dpi = App.DpiScaleFactor;
			origin.X = origin.X * dpi.X;
			origin.Y = origin.Y * dpi.Y;
			var localPt = new Point(pt.X - origin.X, pt.Y - origin.Y);

			TrackNameEditControl texteditHit = null;
			VisualTreeHelper.HitTest(
				TrackPanel,
				o =>
				{
					// Grids and Borders count as transparent containers whose children are
					// searched. Any other visual ends its branch, and a TrackNameEditControl
					// reached there is recorded.
					if (o.GetType() == typeof(Grid) ||
						o.GetType() == typeof(Border))
					{
						return HitTestFilterBehavior.ContinueSkipSelf;
					}
					else if (o.GetType() == typeof(TrackNameEditControl))
					{
						texteditHit = o as TrackNameEditControl;
					}
					return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
				},
				r =>
				{
					// The search stops at the first hit result; the control recorded by the filter
					// is what gets returned.
					return HitTestResultBehavior.Stop;
				},
				new PointHitTestParameters(localPt)
			);

			return texteditHit;
		}

		protected abstract Visual TrackPanel { get; }
		protected abstract Visual TrackSelectBorder { get; }
		protected abstract Visual VolumePanel { get; }
		protected abstract Visual PanpotPanel { get; }
		protected abstract Grid TrackLabel { get; }
		protected abstract TrackColorSelectPopup TrackColorSelectPopup { get; }
		public abstract TrackNameEditControl TrackNameEditControl { get; }
		public abstract TrackVolumeControl TrackVolumeControl { get; }
		public abstract TrackPanpotControl TrackPanpotControl { get; }
		public abstract LevelMeterView LevelMeterView { get; }

		public abstract void OnRefreshLevelMeter();
		protected abstract void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null);
		public abstract void UpdateHeader();

		/// <summary>
		/// Both lookups return null when there is no main window or its data context is of another
		/// type.
		/// </summary>
		protected MainViewModel MainVM => (App.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
		protected MixerViewModel MixerVM => (App.Current?.MainWindow as MainWindow)?.xMixerDiv?.DataContext as MixerViewModel;
		protected static readonly Point zeroPoint = new(0, 0);

		// public properties
		public static readonly DependencyProperty TrackNumberProperty =
			DependencyProperty.Register(nameof(TrackNumber), typeof(ulong), typeof(HeaderControlBase));
		public ulong TrackNumber
		{
			get { return (ulong)GetValue(TrackNumberProperty); }
			set { SetValue(TrackNumberProperty, value); }
		}

		public static readonly DependencyProperty TrackColorBrushProperty =
			DependencyProperty.Register(nameof(TrackColorBrush), typeof(Brush), typeof(HeaderControlBase));
		public Brush TrackColorBrush
		{
			get { return (Brush)GetValue(TrackColorBrushProperty); }
			set { SetValue(TrackColorBrushProperty, value); }
		}

		public WIVSMTrack Track { get; set; }
	}
}
