/*
 * Holds the state shared by all track view behaviors: one static mode and static drag data such as
 * press points, target lane, part and break point. One behavior fills this data and another reads
 * it after the mode switches. Because everything is static, all instances see the same values, and
 * derived handlers check Mode before acting. The static accessors reach the view models through
 * the application's main window and yield null anywhere along the chain.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.WaveEditor;

namespace Ralleria.VOCALOID.TrackEditor;

public class TrackViewBehaviorBase : Behavior<TrackView>
{
	protected enum BehaviorMode
	{
		Idle,
		IsDoubleClick,
		ArrowDragWait,
		RectangleSelect,
		MidiPartInsertWait,
		MidiPartInsert,
		PartMoveWait,
		PartMove,
		PartResizeLeft,
		PartResizeRight,
		MidiPartDivide,
		AudioPartDivide,
		BreakPointInsertWait,
		TrackVolumeInsert,
		PanpotInsert,
		BreakPointLineInsertWait,
		TrackVolumeLineInsert,
		PanpotLineInsert,
		BreakPointMoveWait,
		TrackVolumeMove,
		PanpotMove,
		BreakPointIsDoubleClick,
		SongPositionJump
	}

	/// <summary>
	/// Static, so every attached behavior reads and writes one mode. Change it through Mode so that
	/// the idle flag on the main view model stays in step.
	/// </summary>
	private static BehaviorMode mode = BehaviorMode.Idle;

	protected static NomineeLaneBreakPoint targetNomineeBreakPoint;

	protected static VSMRelTick horizontalOffset;

	protected static int verticalOffset = 0;

	protected static Size SizeAsobi { get; } = new Size(2.0, 2.0);


	protected static Point PtDownTrackView { get; set; }

	protected static VSMAbsTick MouseDownPositionTrackView { get; set; }

	protected static Rect RectAsobiTrackView { get; set; }

	protected static Point PtDownTrackViewGuideCanvas { get; set; }

	protected static Point PtDownTrackControlCanvasGrid { get; set; }

	protected static bool IsPressedCtrlKey { get; set; }

	protected static bool OrgIsSelected { get; set; }

	protected static VSMRelTick MinInsertPartDuration { get; set; }

	protected static TrackControlLaneControlBase TargetTrackControl { get; set; }

	protected static ulong TargetTrackIndex { get; set; }

	protected static ulong TargetLastTrackIndex { get; set; }

	protected static Grid TargetTrackControlCanvasGrid { get; set; }

	protected static UIPartBase TargetUIPart { get; set; }

	protected static bool IsEdgeLeft { get; set; }

	protected static bool IsEdgeRight { get; set; }

	protected static LaneBreakPoint TargetBreakPoint { get; set; }

	protected static Cursor DefaultCursor { get; set; }

	/// <summary>
	/// This is null when there is no current application or its main window is not a MainWindow;
	/// the chained accessors below then also return null, so callers must check.
	/// </summary>
	protected static MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;

	protected static MainViewModel MainVM => ((FrameworkElement)MainWindow)?.DataContext as MainViewModel;

	protected static TrackEditorViewModel VM => MainVM?.TrackEditorVM;

	protected static MusicalEditorViewModel MusicalEditorVM => MainVM?.MusicalEditorVM;

	protected static WaveEditorViewModel WaveEditorVM => MainVM?.WaveEditorVM;

	protected BehaviorMode Mode
	{
		get
		{
			return mode;
		}
		set
		{
			mode = value;
			MainViewModel mainVM = MainVM;
			if (mainVM != null)
			{
				// This is written only when the main view model exists; before that, the mode
				// still changes but the flag is not updated.
				mainVM.EditorMode.IsIdleMouseOperation = mode == BehaviorMode.Idle;
			}
		}
	}

	public static bool IsIdleMode => mode == BehaviorMode.Idle;

	protected override void OnAttached()
	{
		base.OnAttached();
	}

	protected override void OnDetaching()
	{
		base.OnDetaching();
	}

	/// <summary>
	/// Raises a synthetic MouseMove on the track view so that the handlers for the current mode run
	/// again without any real pointer movement.
	/// </summary>
	protected void InvokeMouseMove()
	{
		MouseEventArgs mouseEventArgs = new MouseEventArgs(Mouse.PrimaryDevice, 0)
		{
			RoutedEvent = Mouse.MouseMoveEvent
		};
		AssociatedObject.RaiseEvent(mouseEventArgs);
	}
}
