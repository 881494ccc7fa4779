/*
 * Base class for the master track view's mouse behaviors, which together form one state machine.
 * Every derived behavior subscribes to the same view events, checks Mode, and acts only in its own
 * state before moving Mode on. Mode and the press-related fields are static, so all behavior
 * instances on every view share them. This is how one behavior passes the press position or target
 * to the next.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class MasterTrackViewBehaviorBase : Behavior<MasterTrackView>
	{
		protected enum BehaviorMode
		{
			Idle,
			IsDoubleClick,
			ArrowDragWait,
			RectangleSelect,
			BreakPointInsertWait,
			BreakPointInsert,
			BreakPointLineInsertWait,
			BreakPointLineInsert,
			BreakPointMoveWait,
			BreakPointMove,
			SongPositionJump,
		}

		#region static

		private static BehaviorMode mode = BehaviorMode.Idle;

		protected static NomineeMasterVolumeBreakPoint targetNomineeBreakPoint;
		protected static VSMRelTick horizontalOffset;
		protected static int verticalOffset;

		protected static Size SizeAsobi { get { return new Size(2, 2); } }

		protected static Point PtDownOnView { get; set; }
		protected static Rect RectAsobiOnView { get; set; }

		protected static Point PtDownOnViewCanvasGrid { get; set; }

		protected static bool IsPressedCtrlKey { get; set; }

		protected static bool OrgIsSelected { get; set; }

		protected static MasterVolumeBreakPoint TargetBreakPoint { get; set; }

		protected static Cursor DefaultCursor { get; set; }

		#endregion

		#region property

		protected MainViewModel MainVM
		{
			get { return (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel; }
		}

		protected TrackEditorViewModel VM { get; set; }

		/// <summary>
		/// Setting Mode keeps EditorMode.IsIdleMouseOperation true exactly while Mode is Idle. The
		/// flag is left alone when no MainViewModel is reachable.
		/// </summary>
		protected BehaviorMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
				var vm = MainVM;
				if(vm != null) {
					vm.EditorMode.IsIdleMouseOperation = (value == BehaviorMode.Idle);
				}
			}
		}

		#endregion

		#region event

		protected override void OnAttached()
		{
			base.OnAttached();
			// This is a direct cast, so a DataContext of another type throws here. A null
			// DataContext leaves VM null, which the drag handlers check before using it.
			VM = (TrackEditorViewModel)AssociatedObject.DataContext;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			VM = null;
		}

		#endregion

		/// <summary>
		/// Raises a synthetic MouseMove with timestamp 0 on the view, so the MouseMove handlers run
		/// without the pointer moving.
		/// </summary>
		protected void InvokeMouseMove()
		{
			var args = new MouseEventArgs(Mouse.PrimaryDevice, 0) {
				RoutedEvent = Mouse.MouseMoveEvent
			};

			AssociatedObject.RaiseEvent(args);
		}
	}
}
