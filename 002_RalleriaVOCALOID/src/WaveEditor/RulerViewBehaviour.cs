/*
 * Drives mouse and key gestures on the wave editor's ruler as a small state machine split across
 * WPF behaviors. Every behavior reads and writes the same static Mode and drag state in the base
 * class, and each handler returns at once unless Mode is the state it serves, so only one behavior
 * acts on a given event. The idle behavior hit-tests a left press, captures the mouse and picks a
 * mode. The left-edge wait behavior turns the first move into a resize drag, or hands a plain
 * click over to a song position jump. The resize behavior draws a preview rectangle while dragging
 * and commits the new part region in a transaction on release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;
using Microsoft.Xaml.Behaviors;
using DrawingRect = System.Drawing.Rectangle;
namespace Ralleria.VOCALOID.WaveEditor;

/// <summary>
/// Holds the gesture state as static members, so one value is shared by every derived behavior and
/// by every ruler view it is attached to.
/// </summary>
public class RulerViewBehaviorBase : Behavior<WaveRulerView>
{
    #region Inner types

    /// <summary>
    /// States of one press-drag-release gesture; each Wait state means the button is down but no
    /// drag has started yet.
    /// </summary>
    protected enum BehaviorMode : int
    {
        Idle,
        StartEndMarkerJump,
        StartEndMarkerMoveWait,
        StartEndMarkerMove,
        PartResizeLeftWait,
        PartResizeLeft,
        PartResizeRightWait,
        PartResizeRight,
        SongPositionJump
    }

    #endregion


    #region Properties about ViewModel, AudioPlayer, etc.

    /// <summary>
    /// Each lookup in this chain yields null as soon as any link is missing, so callers must check
    /// the result.
    /// </summary>
    protected static MainWindow? MainWin => Application.Current?.MainWindow as MainWindow;

    protected static MainViewModel? MainVM => MainWin?.DataContext as MainViewModel;

    protected static WaveEditorViewModel? WaveEditorVM => MainVM?.WaveEditorVM;

    #endregion


    #region Common attached property for all modes

    /// <summary>
    /// Starts as Idle (the default enum value); a press moves it out of Idle and a release or lost
    /// capture must set it back, or every guarded handler stays inactive.
    /// </summary>
    protected static BehaviorMode Mode { get; set; }

    /// <summary>
    /// Press position in the ruler view's own coordinates, used later as the anchor of the resize
    /// preview.
    /// </summary>
    protected static Point MouseDownPoint { get; set; }

    protected static UIPart? TargetPart { get; set; }

    protected static bool IsPartEdgeLeft { get; set; }

    protected static bool IsPartEdgeRight { get; set; }

    protected static UIRepeatMarker? TargetMarker { get; set; }

    protected static bool IsStartMarker { get; set; }

    #endregion


    #region Behavior member

    protected override void OnAttached()
    {
        base.OnAttached();
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
    }

    #endregion
}


public class RulerViewIdleBehavior : RulerViewBehaviorBase
{
    #region Helpers

    /// <summary>
    /// With no audio player, loop editing is treated as allowed.
    /// </summary>
    private static bool CanEditLoop => App.AudioPlayer?.CanEditLoop ?? true;

    #endregion


    #region Behavior member

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.MouseWheel += OnMouseWheel;
        AssociatedObject.MouseMove += OnMouseMove;
        AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
        AssociatedObject.KeyDown += OnKeyDown;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.MouseWheel -= OnMouseWheel;
        AssociatedObject.MouseMove -= OnMouseMove;
        AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
        AssociatedObject.KeyDown -= OnKeyDown;
    }

    /// <summary>
    /// Ctrl+Shift with the wheel zooms and Shift alone scrolls; any other modifier leaves the event
    /// unhandled.
    /// </summary>
    private void OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (Mode != BehaviorMode.Idle)
        {
            return;
        }
        WaveEditorViewModel? waveEditorVM = WaveEditorVM;
        if (waveEditorVM is null)
        {
            return;
        }

        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
        {
            // Zoom
            ZoomScrollViewer? waveViewer = WaveEditorViewModel.WaveViewer;
            if (waveViewer is not null)
            {
                // Zoom center in content coordinates: with a scroll offset of 500 and the mouse at
                // X 120 in the viewer, the center is 620.
                waveEditorVM.HorizontalZoomCenter = waveViewer.HorizontalOffset + e.GetPosition(waveViewer).X;
                waveEditorVM.ShouldHoldViewCenterPositionOnZoom = true;
            }
            // One step per wheel notch, clamped to the zoom range, so a notch at either limit
            // leaves the zoom unchanged.
            waveEditorVM.SliderHorizontalZoom = e.Delta > 0 ?
                Math.Min(waveEditorVM.HorizontalZoomMaximum, waveEditorVM.SliderHorizontalZoom + Design.UI.Musical.horizontalZoomStep) :
                Math.Max(waveEditorVM.HorizontalZoomMinimum, waveEditorVM.SliderHorizontalZoom - Design.UI.Musical.horizontalZoomStep);
            e.Handled = true;
        }
        else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
        {
            // Scroll
            ChangeAutoScrollModeToTemporaryOff();
            ScrollViewer? rulerViewer = WaveEditorViewModel.RulerViewer;
            if (rulerViewer is not null)
            {
                ScrollViewer? waveViewer = WaveEditorViewModel.WaveViewer;
                if (waveViewer is not null)
                {
                    // With the reverse setting on, a Delta of 120 moves the offset right by 120
                    // instead of left.
                    int value = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;
                    // Ruler and wave viewers get the same shift so their horizontal positions stay
                    // aligned.
                    rulerViewer.ScrollToHorizontalOffset(rulerViewer.ContentHorizontalOffset - e.Delta * value);
                    waveViewer.ScrollToHorizontalOffset(waveViewer.ContentHorizontalOffset - e.Delta * value);
                }
            }
            e.Handled = true;
        }
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.Idle)
        {
            return;
        }

        // Hit test
        Point mousePosition = e.GetPosition(AssociatedObject);
        // Hit test result gives the marker, the part and whether the point is on its left or right
        // edge.
        WaveRulerView.FindObjectArgs foundObject = AssociatedObject.FindObject(mousePosition);

        // Update cursor
        if (CanEditLoop && foundObject.TargetMarker is not null)
        {
            AssociatedObject.Cursor = Cursors.Hand;
        }
        else if (foundObject.TargetPart is null)
        {
            AssociatedObject.Cursor = null;
        }
        else
        {
            if (foundObject.IsEdgeLeft || foundObject.IsEdgeRight)
            {
                // Alt on a right edge shows the time-stretch cursor, matching the first branch of
                // the left press handler.
                if (Keyboard.Modifiers == ModifierKeys.Alt && foundObject.IsEdgeRight && foundObject.TargetPart is not null)
                {
                    AssociatedObject.Cursor = VocCursors.TimeStretch;
                }
                else
                {
                    AssociatedObject.Cursor = Cursors.SizeWE;
                }
            }
            else
            {
                AssociatedObject.Cursor = null;
            }
        }
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (Mode != BehaviorMode.Idle)
        {
            return;
        }
        Sequence? seq = WaveEditorViewModel.Sequence;
        if (seq is null)
        {
            return;
        }
        // Capture makes the later move, release and capture-lost events reach this view while
        // dragging; if it fails the press is ignored and Mode stays Idle.
        if (!AssociatedObject.CaptureMouse())
        {
            return;
        }

        using (new SelectionNotifier(seq))
        {
            MouseDownPoint = e.GetPosition(AssociatedObject);
            WaveRulerView.FindObjectArgs foundObject = AssociatedObject.FindObject(MouseDownPoint);

            // Checked before the plain Alt branch, so Alt on a part's right edge resizes instead
            // of jumping the end marker.
            if (Keyboard.Modifiers == ModifierKeys.Alt && foundObject.IsEdgeRight && foundObject.TargetPart is not null)
            {
                // Modeをパート長さ変更に移行
                Mode = BehaviorMode.PartResizeRightWait;
                TargetPart = foundObject.TargetPart;
            }
            else if (CanEditLoop && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Modeをリピート開始位置のジャンプに移行
                IsStartMarker = true;
                Mode = BehaviorMode.StartEndMarkerJump;
            }
            else if (CanEditLoop && (Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                // Modeをリピート終了位置のジャンプに移行
                IsStartMarker = false;
                Mode = BehaviorMode.StartEndMarkerJump;
            }
            else if (CanEditLoop && foundObject.TargetMarker is not null)
            {
                // Modeをリピートマーカー移動に移行
                TargetMarker = foundObject.TargetMarker;
                IsStartMarker = foundObject.TargetMarker.IsStartMarker;
                Mode = BehaviorMode.StartEndMarkerMoveWait;
            }
            else if (foundObject.TargetPart is null)
            {
                TargetPart = null;
                IsPartEdgeLeft = false;
                IsPartEdgeRight = false;
                Mode = BehaviorMode.SongPositionJump;
            }
            else
            {
                TargetPart = foundObject.TargetPart;
                IsPartEdgeLeft = foundObject.IsEdgeLeft;
                IsPartEdgeRight = foundObject.IsEdgeRight;
                // Right edge wins when both edge flags are set.
                if (IsPartEdgeRight)
                {
                    Mode = BehaviorMode.PartResizeRightWait;
                }
                else if (IsPartEdgeLeft)
                {
                    Mode = BehaviorMode.PartResizeLeftWait;
                }
                else
                {
                    Mode = BehaviorMode.SongPositionJump;
                }
            }
        }
    }

    /// <summary>
    /// A right press always seeks, regardless of what lies under the mouse.
    /// </summary>
    private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (Mode != BehaviorMode.Idle)
        {
            return;
        }

        if (AssociatedObject.CaptureMouse())
        {
            Mode = BehaviorMode.SongPositionJump;
        }
    }

    /// <summary>
    /// Switches auto-scroll to TemporaryOff only while playing, not recording, and with auto-scroll
    /// On.
    /// </summary>
    private static void ChangeAutoScrollModeToTemporaryOff()
    {
        AudioPlayer? player;
        if (MainVM is { } vm && (player = App.AudioPlayer) is not null)
        {
            if (player.IsPlaying && !vm.IsRecording && vm.AutoScrollMode == AutoScrollMode.On)
            {
                vm.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // While dragging, every key is swallowed; Escape also releases capture, which raises
        // LostMouseCapture so the active drag behavior can return to Idle.
        if (AssociatedObject.IsMouseCaptured)
        {
            if (e.Key == Key.Escape)
            {
                AssociatedObject.ReleaseMouseCapture();
            }
            //スペースキーでメインウィンドウの再生/ストップのショートカットが発動しないように
            e.Handled = true;
        }
        else if (e.Key is Key.Left or Key.Up or Key.Right or Key.Down)
        {
            e.Handled = true;
        }
    }
    #endregion
}

/// <summary>
/// Handles the drag of a part's left edge after the wait behavior has set Mode to PartResizeLeft.
/// </summary>
public class RulerViewPartResizeLeftBehavior : RulerViewBehaviorBase
{
    #region Behavior member

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.MouseMove += OnMouseMove;
        AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
        AssociatedObject.LostMouseCapture += OnLostMouseCapture;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.MouseMove -= OnMouseMove;
        AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
        AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.PartResizeLeft)
        {
            return;
        }

        // Start resizing
        if (AssociatedObject.DataContext is not WaveEditorViewModel vm)
        {
            return;
        }

        Point position = e.GetPosition(AssociatedObject);
        // Preview only; the part itself is not changed until the button is released.
        AssociatedObject.UpdatePartResizeRectangle(position, MouseDownPoint, TargetPart, true);

        // オートスクロール
        vm.HorizontalDragScroll = position.X;
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Sets Mode to Idle before releasing capture, so the LostMouseCapture raised by the
        // release returns early and does not repeat the cleanup.
        void finish()
        {
            AssociatedObject.EndPartResizeRectangle();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        if (Mode != BehaviorMode.PartResizeLeft)
        {
            return;
        }

        // Commit resizing
        if (AssociatedObject.DataContext is not WaveEditorViewModel vm ||
            WaveEditorViewModel.VSMSequence is not WIVSMSequence vsmSeq ||
            WaveEditorViewModel.Sequence is not Sequence seq)
        {
            finish();
            return;
        }
        WIVSMAudioPart? oldVsmPart = TargetPart?.AudioPart;
        if (oldVsmPart is null)
        {
            finish();
            return;
        }

        Point position = e.GetPosition(AssociatedObject);
        // Converts the release X to a tick snapped to the nearest quantize step.
        VSMAbsTick newAbsBeginPos = vm.CalcViewPositionToTick(position.X, QuantizeStrategy.Nearest);

        // Make sure it's smaller than the part end time
        if (oldVsmPart.AbsEndTick.Value <= newAbsBeginPos)
        {
            newAbsBeginPos = oldVsmPart.AbsEndTick - WaveEditorViewModel.TickPerQuantize;
        }
        // Make sure it's not less than 0
        if (newAbsBeginPos < 0)
        {
            newAbsBeginPos = VSMAbsTick.Zero;
        }

        // Don't need to do anything if it's unchanged
        if (newAbsBeginPos == oldVsmPart.AbsBeginTick.Value)
        {
            finish();
            return;
        }

        // Calc time difference to adjust
        VSMAbsTick deltaAbsBeginPos = newAbsBeginPos - oldVsmPart.AbsBeginTick.Value;

        // Calc new region
        VSMAudioPartRegion newRegion = TargetPart!.AudioPart!.Region;
        // The region's begin moves by that same shift; the minimum-length check comes before the
        // zero check, so a too-short result takes the minimum-length position.
        newRegion.TickBegin += (int)deltaAbsBeginPos.Value;
        if (newRegion.TickEnd - newRegion.TickBegin < Design.Sequence.minPartTick)
        {
            // Fix start position if it's less than minimum
            newRegion.TickBegin = newRegion.TickEnd - Design.Sequence.minPartTick;
        }
        else if (newRegion.TickBegin < 0)
        {
            // Fix start position if it's less than 0
            newRegion.TickBegin = 0;
        }

        // Apply and record
        using (new SelectionNotifier(seq))
        using (Transaction tran = new(vsmSeq))
        {
            // The SetRegion result is stored in the transaction; on failure an error box is shown
            // and the gesture ends.
            tran.Result = oldVsmPart.SetRegion(newRegion);
            if (!tran.Result)
            {
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Resize_AudioPart_Error);
                finish();
                return;
            }
        }

        finish();
    }

    /// <summary>
    /// Losing capture mid-drag drops the preview and returns to Idle without changing the part.
    /// </summary>
    private void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.PartResizeLeft)
        {
            return;
        }
        AssociatedObject.EndPartResizeRectangle();
        Mode = BehaviorMode.Idle;
        AssociatedObject.Cursor = null;
    }

    #endregion
}

/// <summary>
/// Covers the moment between a press on a part's left edge and the first mouse move.
/// </summary>
public class RulerViewPartResizeLeftWaitBehavior : RulerViewBehaviorBase
{
    #region Behavior member

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.MouseMove += OnMouseMove;
        AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
        AssociatedObject.LostMouseCapture += OnLostMouseCapture;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.MouseMove -= OnMouseMove;
        AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
        AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
    }

    /// <summary>
    /// Any move starts the drag; there is no distance threshold, and nothing happens without an
    /// active audio track.
    /// </summary>
    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.PartResizeLeftWait)
        {
            return;
        }
        if(WaveEditorViewModel.ActiveTrack is not WIVSMAudioTrack aTrack)
        {
            return;
        }

        // ドラッグ開始位置がラバーバンド上の場合はドラッグ開始する。
        if (TargetPart?.AudioPart is not null)
        {
            // Seeds the preview rectangle with the part's current begin tick and duration.
            AssociatedObject.BeginPartResizeRectangle(aTrack, TargetPart.AudioPart.AbsBeginTick, TargetPart.AudioPart.DurationTick);
            AssociatedObject.Cursor = Cursors.SizeWE;
            Mode = BehaviorMode.PartResizeLeft;
        }
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (Mode != BehaviorMode.PartResizeLeftWait)
        {
            return;
        }

        // ドラッグしなかった場合はシークする
        if (TargetPart is not null)
        {
            // A release without a move turns the press into a song position jump.
            Mode = BehaviorMode.SongPositionJump;
        }
    }

    private void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.PartResizeLeftWait)
        {
            return;
        }
        Mode = BehaviorMode.Idle;
    }

    #endregion
}
